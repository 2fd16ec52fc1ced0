namespace Raldalio.Client.Admin;

/// <summary>The admin activity kind values its users name.</summary>
public enum AdminActivityKind
{
    Access,
    Configuration,
    All,
}

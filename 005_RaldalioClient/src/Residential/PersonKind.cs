namespace Raldalio.Client.Residential;

/// <summary>The person kind values its users name.</summary>
public enum PersonKind
{
    Resident,
    Staff,
    Contractor,
}

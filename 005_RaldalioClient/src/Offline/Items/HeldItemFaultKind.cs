namespace Raldalio.Client.Offline.Items;

/// <summary>The held item fault kind values its users name.</summary>
public enum HeldItemFaultKind
{
    NotNow,
    NewerFormat,
    NeverOpens,
    NotThisBuild = NewerFormat,
}

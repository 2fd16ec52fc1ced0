namespace Raldalio.Application.DTOs.PlatformAdmin;

/// <summary>Which client company a person says they are acting for.</summary>
public enum OrganisationKind
{
    /// <summary>
    /// None is the default, meaning no company has been named.
    /// </summary>
    None,
    Customer,
    ValraNix
}

/// <summary>
/// Only Switched changes anything; every other status leaves the modules as they were.
/// </summary>
public enum ModuleSwitchStatus
{
    Switched,
    NothingToChange,
    NotFound,
    ValraNix,
    NotSetUp,
    Refused,
    OlderVersionsOpen,
    Unreachable
}

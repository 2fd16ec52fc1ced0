namespace Raldalio.Core.Offline;

/// <summary>
/// Unknown is 0, so an unset value reads as not known rather than On or Off.
/// </summary>
public enum DiskProtection
{
    Unknown = 0,
    On = 1,
    Off = 2,
    Suspended = 3,

    /// <summary>BitLocker is still encrypting the disk.</summary>
    Encrypting = 4,
}

namespace Raldalio.Core.Roster;

/// <summary>
/// The alignment state behind a clock outcome.
/// Everything flagged for a clock outcome carries this value,
/// and <see cref="DeviceOnly"/> is the default for any
/// future flag that forgets to say.
/// </summary>
public enum ClockVerifiedBy : byte
{
    /// <summary>Booted on and unmoved since — own time is theirs.</summary>
    BootCounter = 1,
    /// <summary>Offline: the value a sign-in or refresh carried.</summary>
    Anchor = 2,
    /// <summary>Online: a GPS-loaded device's receipt — position AND time, both satellite-sourced.</summary>
    GpsTime = 3,
    /// <summary>Off-line stamping on a disk left off past the boot-counter allowance — their own time, not to be read as right.</summary>
    DeviceOnly = 4,
    /// <summary>Online: the receipt the network-clock anchor supplied.</summary>
    Receipt = 5,
    ServerClock = 6,
}

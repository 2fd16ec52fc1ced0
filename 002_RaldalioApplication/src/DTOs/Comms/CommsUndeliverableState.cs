namespace Raldalio.Application.DTOs.Comms;

/// <summary>
/// Where a bounce that has come in stands. Stored as a number, so the order
/// is the one stored.
/// </summary>
public enum CommsUndeliverableState : byte
{
    /// <summary>
    /// The stored number is the state, so reordering these members changes what the saved rows
    /// mean.
    /// </summary>
    ToFix = 0,
    Sorted = 1,
    Cleared = 2,
}

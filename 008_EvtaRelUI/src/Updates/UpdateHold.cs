namespace EvtaRel.UI.Updates;

/// <summary>
/// Whether this computer has something an install would put at risk,
/// how much of it, and until when the hold lasts.
/// </summary>
public sealed record UpdateHold(
    UpdateHoldReason Reason,
    int Count,
    DateTime? UntilUtc)
{
    /// <summary>No hold.</summary>
    public static UpdateHold None { get; } = new(UpdateHoldReason.None, 0, null);

    /// <summary>True when something here would be put at risk.</summary>
    public bool Holds => Reason != UpdateHoldReason.None;
}

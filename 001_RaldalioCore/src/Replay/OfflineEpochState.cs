namespace Raldalio.Core.Replay;

/// <summary>
/// A reset of this device's offline record, and the reason given for it.
/// </summary>
public sealed record OfflineEpochState(string EpochId, string? Reason);

/// <summary>
/// The reasons a sign-in may give for parking this device's held offline work.
/// </summary>
public static class OfflineEpochReasons
{
    /// <summary>
    /// The reason given when clicks or edits the person queued while away were written to
    /// different rows than they thought. That work is parked before the edits are applied.
    /// </summary>
    public const string HeldWorkChanged = "held-work-changed";

    /// <summary>
    /// The longest a reason may be, in characters.
    /// </summary>
    public const int MaxLength = 32;

    /// <summary>
    /// Whether a reason parks held work: any reason that is not empty does.
    /// </summary>
    public static bool HoldsHeldWork(string? reason) => !string.IsNullOrWhiteSpace(reason);
}

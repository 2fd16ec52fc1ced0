namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// One bucket submitted by a device: how often a screen was opened and how often it was sent.
/// </summary>
public sealed record FeedbackOpenEntry(string Screen, int Opened, int Sent);

/// <summary>
/// One anonymous batch as it arrives. Deliberately carries no account, case, company or
/// device identity - only what the on-device aggregation already reduced the day to.
/// </summary>
public sealed record FeedbackOpenBatch(
    Guid BatchId,
    DateTime FromUtc,
    DateTime ToUtc,
    string App,
    string? AppVersion,
    IReadOnlyList<FeedbackOpenEntry> Screens);

/// <summary>
/// One screen's window totals across every ingested batch.
/// </summary>
public sealed record FeedbackOpenRow(
    string Screen,
    int Opened,
    int Sent,
    double SentPercent);

/// <summary>
/// The read-back of the open/send funnel: the per-screen window totals plus how many batches
/// make them up.
/// </summary>
public sealed record FeedbackOpenReading(
    int Days,
    bool Ready,
    IReadOnlyList<FeedbackOpenRow> Screens,
    int Batches,
    DateTime? NewestUtc)
{
    /// <summary>
    /// A reading with Ready false, no rows, zero batches and a null newest time, so callers always
    /// get a non-null, empty Screens list rather than null when there is nothing to show yet.
    /// </summary>
    public static FeedbackOpenReading NotReady(int days) =>
        new(days, false, Array.Empty<FeedbackOpenRow>(), 0, null);
}

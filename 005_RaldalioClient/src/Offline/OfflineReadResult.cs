/*
 * Defines read outcomes and a typed result for records, where a found result always holds a value
 * and the other outcomes may carry a reason.
 */
namespace Raldalio.Client.Offline;

public enum OfflineReadOutcome
{
    Found = 1,
    Absent,
    Failed,
    /// <summary>Files were present and one was not the record it claimed to be.</summary>
    Forgery,
    /// <summary>
    /// The aliases share values, so Loaded equals Found, and CouldNotRead, Unreadable and Damaged
    /// all equal Failed.
    /// </summary>
    Loaded = Found,
    CouldNotRead = Failed,
    Unreadable = Failed,
    Damaged = Failed,
}

public sealed record OfflineRecordRead<T>(
    OfflineReadOutcome Outcome,
    T? Value,
    string? Why)
    where T : class
{
    public static OfflineRecordRead<T> Of(T value) =>
        new(OfflineReadOutcome.Found, value ?? throw new ArgumentNullException(nameof(value)), null);

    /// <summary>
    /// An absent result with a reason, unlike the shared Absent, which has none; Found is false for
    /// both.
    /// </summary>
    public static OfflineRecordRead<T> NoneThatOpens(string why) =>
        new(OfflineReadOutcome.Absent, null, why);

    public static OfflineRecordRead<T> Failed(string why) =>
        new(OfflineReadOutcome.Failed, null, why);

    public static OfflineRecordRead<T> Absent { get; } = new(OfflineReadOutcome.Absent, null, null);

    public bool Found => Outcome == OfflineReadOutcome.Found;
}

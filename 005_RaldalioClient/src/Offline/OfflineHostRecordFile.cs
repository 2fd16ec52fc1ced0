namespace Raldalio.Client.Offline;

/// <summary>
/// A host-local record the client keeps between sessions: where it lives in
/// the account's tree, its kind, its schema.
/// </summary>
public sealed record OfflineHostRecordFile(string Path, string Kind, int Schema)
{
    /// <summary>The profile-and-server meta file.</summary>
    public static OfflineHostRecordFile Meta { get; } = new("offline/meta.bin", "copy.meta", 1);

    /// <summary>The offline copy's enrolment file, kind offline.enrolment.</summary>
    public static OfflineHostRecordFile Enrolment { get; } = new("offline/enrolment.bin", "offline.enrolment", 1);

    /// <summary>The file holding this account's record of which records this device has pinned.</summary>
    public static OfflineHostRecordFile Picks { get; } = new("offline/picks.bin", "offline.picks", 1);

    /// <summary>The file holding the recently used records.</summary>
    public static OfflineHostRecordFile Recent { get; } = new("offline/recent.bin", "offline.recent", 1);
}

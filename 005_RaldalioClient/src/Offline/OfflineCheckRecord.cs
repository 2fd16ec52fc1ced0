namespace Raldalio.Client.Offline;

/// <summary>
/// The last device check's answer as this computer keeps it: the floors it set and the server's
/// time, so a sitting can apply them while the service cannot be reached.
/// </summary>
/// <param name="CopyReaderFloor">The oldest client whose schema still reads the copy.</param>
/// <param name="CopyFormat">The format version the copy is built on.</param>
/// <param name="MinimumVersion">The version floor below which the device refuses work.</param>
/// <param name="ServerUtc">The server's time when it answered, in UTC.</param>
public sealed record OfflineCheckRecord(string CopyReaderFloor, int CopyFormat, string MinimumVersion, DateTime ServerUtc)
{
    /// <summary>The file the check is kept in, kind offline.check.</summary>
    public static OfflineHostRecordFile File { get; } = new("offline/check.bin", "offline.check", 1);

    /// <summary>Hard stop: past it the device refuses to open the copy.</summary>
    public DateTime? UsableUntilCapUtc { get; init; }
}

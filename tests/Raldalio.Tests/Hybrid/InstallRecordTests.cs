/*
 * Checks the install record kept as a JSON file across app starts. What one instance records, a
 * fresh instance reads; a held-work wait is tied to the version it began in; a legacy file is
 * carried to the new path and removed; and an unreadable file starts fresh. Each Open builds a new
 * instance over the same two paths, standing in for a restart.
 */
using EvtaRel.Hybrid;
using Microsoft.Extensions.Logging.Abstractions;

namespace Raldalio.Tests.Hybrid;

public class InstallRecordTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("install-record").FullName;
    /// <summary>
    /// The current file sits in a "new" subfolder and the legacy one at the folder root, so the two
    /// paths never collide.
    /// </summary>
    private string FilePath => Path.Combine(_folder, "new", "install-record.json");
    private string LegacyPath => Path.Combine(_folder, "install-record.json");

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private InstallRecord Open() => new(NullLogger.Instance, FilePath, LegacyPath);

    [Fact]
    public void What_one_start_records_the_next_start_reads()
    {
        Open().RecordNotesSeen("2.1.0");
        // Each start records one value, and the second start must not wipe out what the first
        // recorded.
        Open().RecordSignedIn("2.2.0");

        var next = Open();
        Assert.Equal("2.1.0", next.NotesSeenForVersion);
        Assert.Equal("2.2.0", next.LastSeenVersion);
    }

    [Fact]
    public void A_held_work_wait_holds_only_under_the_version_it_began_in()
    {
        var since = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        Open().RecordHeldWorkWait(since, "2.1.0");

        Assert.Equal(since, Open().HeldWorkWaitSince("2.1.0"));
        // Asked under a different version, the stored wait reads as null.
        Assert.Null(Open().HeldWorkWaitSince("2.2.0"));

        // Recording a null wait clears it.
        Open().RecordHeldWorkWait(null, "2.1.0");
        Assert.Null(Open().HeldWorkWaitSince("2.1.0"));
    }

    [Fact]
    public void A_newer_legacy_record_is_carried_across_and_removed()
    {
        // Only the legacy file exists, holding LastSeenVersion 1.9.0.
        File.WriteAllText(LegacyPath, """{"LastSeenVersion":"1.9.0"}""");

        Open().CarryAcross();

        Assert.False(File.Exists(LegacyPath));
        Assert.Equal("1.9.0", Open().LastSeenVersion);
    }

    [Fact]
    public void An_unreadable_record_starts_fresh()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        // The current file holds invalid JSON.
        File.WriteAllText(FilePath, "{ not json");

        var record = Open();
        Assert.Null(record.LastSeenVersion);
        // Recording over the unreadable file writes a valid one that the next start reads.
        record.RecordSignedIn("2.0.0");
        Assert.Equal("2.0.0", Open().LastSeenVersion);
    }
}

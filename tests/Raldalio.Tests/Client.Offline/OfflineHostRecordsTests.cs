/*
 * Checks the per-account record file kept on this computer, using in-memory files and keys that
 * every call in a test shares. UpdateAsync starts from the stored record, or a fresh one when none
 * exists, applies the change and writes the result sealed under the account. Successive updates
 * therefore build on each other, and another account cannot open the record. A change returning
 * null, or a disk that refuses writes, makes UpdateAsync return null and store nothing.
 */
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Copy;

namespace Raldalio.Tests.Client.Offline;

/// <summary>The copy's meta record as this computer keeps it: sealed under the account, changed in place.</summary>
public class OfflineHostRecordsTests
{
    private static readonly OfflineAccount Account = new(Guid.NewGuid(), Guid.NewGuid());
    private readonly MemoryOfflineFiles _files = new();
    private readonly MemoryOfflineLocalKeys _keys = new();

    [Fact]
    public async Task The_first_update_makes_the_record_and_a_read_gives_it_back()
    {
        var meta = new CopyMetaStore(_files, _keys, new CopyStoreOptions("1.0.0"));
        // The two updates touch different fields, so the read proves the second update started
        // from the first one's result.
        await meta.UpdateAsync(Account, m => m with { CommittedGeneration = 4 });
        await meta.UpdateAsync(Account, m => m with { PinKeyId = "pin" });

        var read = await meta.ReadAsync(Account);
        Assert.True(read.Found);
        Assert.Equal(4, read.Value!.CommittedGeneration);
        Assert.Equal("pin", read.Value.PinKeyId);
    }

    [Fact]
    public async Task A_record_is_not_opened_under_another_account()
    {
        var meta = new CopyMetaStore(_files, _keys, new CopyStoreOptions("1.0.0"));
        await meta.UpdateAsync(Account, m => m with { CommittedGeneration = 4 });
        Assert.False((await meta.ReadAsync(new OfflineAccount(Guid.NewGuid(), Guid.NewGuid()))).Found);
    }

    [Fact]
    public async Task A_change_that_keeps_nothing_writes_nothing()
    {
        Assert.Null(await OfflineHostRecords.UpdateAsync<CopyMeta>(_files, _keys, Account, OfflineHostRecordFile.Meta, "1.0.0", _ => null));
        // Absent, rather than any failed outcome, shows that no file was written at all.
        Assert.Equal(OfflineReadOutcome.Absent, (await OfflineHostRecords.ReadAsync<CopyMeta>(_files, _keys, Account, OfflineHostRecordFile.Meta)).Outcome);
    }

    [Fact]
    public async Task Writes_refused_by_the_disk_keep_nothing()
    {
        _files.RefuseWrites = true;
        Assert.Null(await OfflineHostRecords.UpdateAsync<CopyMeta>(_files, _keys, Account, OfflineHostRecordFile.Meta, "1.0.0", _ => new CopyMeta()));
    }
}

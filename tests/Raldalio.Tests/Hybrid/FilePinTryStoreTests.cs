/*
 * Checks the file store for PIN try counts: a count written by one store instance is read back by
 * a new one, and a damaged record reads as already at the erase count.
 */
using EvtaRel.Hybrid.OfflineSignIn;
using EvtaRel.UI.Services.OfflineSignIn;

namespace Raldalio.Tests.Hybrid;

public class FilePinTryStoreTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("pin-tries").FullName;
    private readonly VaultAccount _account = new(Guid.NewGuid(), Guid.NewGuid());

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void A_count_survives_a_restart_and_an_unwritten_account_is_fresh()
    {
        // An account that has never been written reads as None.
        Assert.Equal(PinTryRecord.None, new FilePinTryStore(_root).Read(_account));
        // The record moves on from None to a state of 3 tries.
        var record = PinTryRecord.None.Next(new PinTryState(3, null));
        Assert.True(new FilePinTryStore(_root).Write(_account, record));
        Assert.Equal(record, new FilePinTryStore(_root).Read(_account));
    }

    [Fact]
    public void A_record_that_cannot_be_read_counts_as_erased()
    {
        var store = new FilePinTryStore(_root);
        store.Write(_account, PinTryRecord.None.Next(new PinTryState(1, null)));
        foreach (var file in Directory.GetFiles(Path.Combine(_root, FilePinTryStore.FolderName)))
            File.WriteAllBytes(file, [9, 9, 9]);
        // A damaged file reads as at least the erase count of the pauses-then-erase policy, so
        // overwriting the file never gives back fresh tries.
        Assert.True(store.Read(_account).State.ConsecutiveWrong >= PinTryPolicy.PausesThenEraseAtTen.EraseAt);
    }
}

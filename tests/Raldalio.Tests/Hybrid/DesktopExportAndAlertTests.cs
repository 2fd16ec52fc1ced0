/*
 * Tests two desktop pieces. PcAlertFileStore keeps one alert listener in a sealed file and raises
 * Changed. ShellFileOpener refuses to open a downloaded file that would run as a program.
 * FlippedStore keeps the base's file handling but swaps the sealing for byte inversion.
 */
using EvtaRel.Hybrid;
using EvtaRel.UI.Services;

namespace Raldalio.Tests.Hybrid;

public class DesktopExportAndAlertTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("desktop").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    // The base's file rules, under a sealing that runs on any machine (the desktop's is Windows data protection).
    private sealed class FlippedStore(string path) : PcAlertFileStore(path)
    {
        protected override byte[] Seal(byte[] plain) => plain.Select(b => (byte)~b).ToArray();
        /// <summary>
        /// Inverting every byte twice gives the bytes back, so unsealing is sealing again.
        /// </summary>
        protected override byte[] Unseal(byte[] sealedBytes) => Seal(sealedBytes);
    }

    [Fact]
    public void A_kept_listener_is_read_back_sealed_and_a_tampered_file_is_no_record()
    {
        var path = Path.Combine(_root, "alerts", "pc-alert.bin");
        var store = new FlippedStore(path);
        var changes = 0;
        store.Changed += () => changes++;
        var kept = new StoredPcAlert(Guid.NewGuid(), "secret", Guid.NewGuid(), "Front desk");

        store.Save(kept);
        Assert.Equal(kept, new FlippedStore(path).Load());
        Assert.DoesNotContain("secret", File.ReadAllText(path));

        // Three arbitrary bytes do not unseal into a record, so Load answers null rather than
        // throwing.
        File.WriteAllBytes(path, [1, 2, 3]);
        Assert.Null(store.Load());
        store.Clear();
        Assert.False(File.Exists(path));
        // Changed fires for the save and the clear, and not for either load.
        Assert.Equal(2, changes);
    }

    [Fact]
    public async Task A_downloaded_file_that_would_run_as_a_program_is_not_opened()
    {
        await Assert.ThrowsAsync<NotSupportedException>(() => new ShellFileOpener().OpenAsync("setup.exe", "application/octet-stream", [1]));
    }
}

using EvtaRel.Hybrid;
using EvtaRel.UI.Services;

namespace Raldalio.Tests.Hybrid;

public class DesktopExportAndAlertTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("desktop").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void A_saved_pdf_keeps_an_earlier_file_unless_asked_to_replace_it()
    {
        Assert.Equal(Path.Combine(_root, "Ana_Plan.pdf"), PdfSavePlace.PathFor(_root, "Ana_Plan.pdf", replace: false));
        File.WriteAllText(Path.Combine(_root, "Ana_Plan.pdf"), "");
        Assert.Equal(Path.Combine(_root, "Ana_Plan (2).pdf"), PdfSavePlace.PathFor(_root, "Ana_Plan.pdf", replace: false));
        Assert.Equal(Path.Combine(_root, "Ana_Plan.pdf"), PdfSavePlace.PathFor(_root, "Ana_Plan.pdf", replace: true));
        Assert.Equal(Path.Combine(_root, "a_b.pdf"), PdfSavePlace.PathFor(_root, "a/b.pdf", replace: false));
    }

    // The base's file rules, under a sealing that runs on any machine (the desktop's is Windows data protection).
    private sealed class FlippedStore(string path) : PcAlertFileStore(path)
    {
        protected override byte[] Seal(byte[] plain) => plain.Select(b => (byte)~b).ToArray();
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

        File.WriteAllBytes(path, [1, 2, 3]);
        Assert.Null(store.Load());
        store.Clear();
        Assert.False(File.Exists(path));
        Assert.Equal(2, changes);
    }
}

using System.Text.Json;

namespace EvtaRel.UI.Services;

/// <summary>
/// StoredPcAlert — what's kept for the listener: its id, the secret it proves itself with, and the account and the name a body made it under.
/// </summary>
public sealed record StoredPcAlert(Guid ListenerId, string Secret, Guid AccountId, string Name);

/// <summary>
/// NoPcAlertStore — where there's nothing to keep them in: nothing's kept, so a page's own life's the alert's.
/// </summary>
public sealed class NoPcAlertStore : IPcAlertStore
{
    public bool IsAvailable => false;
    /// <summary>
    /// The add and remove do nothing, so handlers are never kept and never fired.
    /// </summary>
    public event Action? Changed { add { } remove { } }
    public StoredPcAlert? Load() => null;
    public void Save(StoredPcAlert kept) { }
    public void Clear() { }
}

/// <summary>
/// PcAlertFileStore — what's kept in a file of its own, sealed on writing and unsealed on reading by whatever derives from it.
/// </summary>
public abstract class PcAlertFileStore : IPcAlertStore
{
    private readonly string _path;

    protected PcAlertFileStore(string path) => _path = path;

    public bool IsAvailable => true;

    /// <summary>Seal wrap plaintext so only this kept can have what was</summary>
    protected abstract byte[] Seal(byte[] plain);

    /// <summary>Unseal reads back what Seal wrote</summary>
    protected abstract byte[] Unseal(byte[] sealedBytes);

    public event Action? Changed;

    public StoredPcAlert? Load()
    {
        try
        {
            // A missing file is no record; any read or unseal failure falls to the catch and also
            // gives null.
            return File.Exists(_path) ? Read(Unseal(File.ReadAllBytes(_path))) : null;
        }
        catch
        {
            // unreadable (somebody's hand in it, a changed key) regarded as what's no record.
            return null;
        }
    }

    public void Save(StoredPcAlert kept)
    {
        // The directory is created first since WriteAllBytes fails on a missing folder; a path
        // with no directory part makes GetDirectoryName return null.
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        // Save is not guarded: a seal or write failure reaches the caller, and Changed doesn't
        // fire.
        File.WriteAllBytes(_path, Seal(JsonSerializer.SerializeToUtf8Bytes(kept)));
        Changed?.Invoke();
    }

    public void Clear()
    {
        // unreachable alike regarded as gone (Load reads what it can't as what's no record).
        try { if (File.Exists(_path)) File.Delete(_path); } catch { }
        Changed?.Invoke();
    }

    /// <summary>Read regarded from a kept listener reading — wrong-shaped read as keeping what's none</summary>
    public static StoredPcAlert? Read(byte[] plain)
    {
        try
        {
            var kept = JsonSerializer.Deserialize<StoredPcAlert>(plain);
            // A record needs a non-empty secret and a non-empty ListenerId; JSON "null" or a
            // missing secret gives null. Only JsonException is caught here.
            return kept is { Secret: { Length: > 0 } } && kept.ListenerId != Guid.Empty ? kept : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}

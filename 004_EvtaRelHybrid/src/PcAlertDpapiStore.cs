using System.Security.Cryptography;
using EvtaRel.UI.Services;

namespace EvtaRel.Hybrid;

/// <summary>
/// The desktop's kept alert listener: the file beside the program's other data, sealed with the
/// Windows data protection of the current user, so only this user on this computer reads it back.
/// </summary>
public sealed class PcAlertDpapiStore(string path) : PcAlertFileStore(path)
{
    public PcAlertDpapiStore() : this(Path.Combine(LocalDataFolder.Root, "alerts", "pc-alert.bin")) { }

    private static readonly byte[] Entropy = System.Text.Encoding.UTF8.GetBytes("EvtaRel.PcAlert.v1");

    protected override byte[] Seal(byte[] plain) => ProtectedData.Protect(plain, Entropy, DataProtectionScope.CurrentUser);

    protected override byte[] Unseal(byte[] sealedBytes) => ProtectedData.Unprotect(sealedBytes, Entropy, DataProtectionScope.CurrentUser);
}

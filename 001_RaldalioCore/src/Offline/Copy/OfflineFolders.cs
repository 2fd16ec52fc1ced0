using System.Security.Cryptography;
using System.Text;

namespace Raldalio.Core.Offline.Copy;

/// <summary>
/// Where a device's copies live: one folder per account, under an app-owned root the caller names.
/// </summary>
public static class OfflineFolders
{
    public const string MachineFile = "machine.json";
    public const string Quarantine = "quarantine/";
    public const string Index = "index.bin";

    /// <summary>
    /// The account's folder name: the tenant id (N format), a dash, and the first 16 lower-case hex of
    /// the SHA-256 of the account folder line, a newline and the account id (D format). Opaque metadata.
    /// </summary>
    public static string AccountFolder(Guid tenantId, Guid accountId)
    {
        if (tenantId == Guid.Empty)
        {
            throw new ArgumentException("An account folder names its tenant.", nameof(tenantId));
        }
        if (accountId == Guid.Empty)
        {
            throw new ArgumentException("An account folder names its account.", nameof(accountId));
        }
        // The fixed leading line ties this hash to the folder purpose; the "1" in it is part of
        // the hashed text, so changing it would rename every folder.
        var digest = SHA256.HashData(Encoding.ASCII.GetBytes(
            $"Raldalio account folder 1\n{accountId:D}"));
        // The first 8 bytes give 16 hex characters, so the account id never appears in the folder
        // name, while the tenant id stays readable.
        return $"{tenantId:N}-{Convert.ToHexStringLower(digest.AsSpan(0, 8))}";
    }
}

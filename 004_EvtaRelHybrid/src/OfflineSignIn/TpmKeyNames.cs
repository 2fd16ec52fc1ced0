using System.Security.Cryptography;
using System.Text;

using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// Names the keys this vault persists.
/// </summary>
internal static class TpmKeyNames
{
    /// <summary>
    /// The prefix of the release build's keys.
    /// </summary>
    public const string ReleasePrefix = "EvtaRel.Offline.";

    /// <summary>
    /// The prefix of the debug build's keys, kept apart from the release build's.
    /// </summary>
    public const string DebugPrefix = "EvtaRel.Debug.";

    /// <summary>
    /// The release build's prefix.
    /// </summary>
    public const string Prefix = ReleasePrefix;

    /// <summary>
    /// The name of the device key under <paramref name="prefix"/>.
    /// </summary>
    public static string Device(string prefix) => prefix + "Device.v1";

    /// <summary>
    /// The name of an account's pin key under <paramref name="prefix"/>.
    /// </summary>
    public static string Pin(string prefix, VaultAccount account)
        => prefix + "Pin.v1." + Label(account);

    /// <summary>
    /// A fixed-width label for an account: the SHA-256 hash of its tenant and account
    /// identifiers. The label is hashed rather than truncated.
    /// </summary>
    public static string Label(VaultAccount account)
    {
        // The source's fixed leading text does not depend on the prefix passed in, so debug and
        // release keys for the same account get the same label. The N format writes each GUID as
        // 32 hex digits without dashes, so the text is fixed for a given account.
        string source = $"EvtaRel.Offline.Enrolment.v1|{account.TenantId:N}|{account.AccountId:N}";
        byte[] digest = SHA256.HashData(Encoding.UTF8.GetBytes(source));

        // 32 lowercase hex characters from the first 16 bytes of the digest.
        return Convert.ToHexString(digest, 0, 16).ToLowerInvariant();
    }
}

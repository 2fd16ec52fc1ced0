using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.Hybrid.OfflineSignIn;

/// <summary>
/// Names the <c>NTSTATUS</c> and <c>HRESULT</c> codes this vault gives a meaning to,
/// and maps them to the vault's own errors.
/// </summary>
internal static class TpmErrors
{
    public const int NteBadProvider = unchecked((int) 0x80090013);
    public const int NteBadKeyset = unchecked((int) 0x80090016);
    public const int NteNoKey = unchecked((int) 0x8009000D);
    public const int NteExists = unchecked((int) 0x8009000F);
    public const int NteNotFound = unchecked((int) 0x80090011);
    public const int NteProviderDllFail = unchecked((int) 0x8009001D);
    public const int NteProvDllNotFound = unchecked((int) 0x8009001E);
    public const int NteSilentContext = unchecked((int) 0x80090022);
    public const int NteInvalidParameter = unchecked((int) 0x80090027);
    public const int NteNotSupported = unchecked((int) 0x80090029);
    public const int NteUiRequired = unchecked((int) 0x8009002E);
    public const int NteDeviceNotReady = unchecked((int) 0x80090030);
    public const int NteAuthenticationIgnored = unchecked((int) 0x80090031);
    public const int NteIncorrectPassword = unchecked((int) 0x80090033);
    public const int NteDeviceNotFound = unchecked((int) 0x80090035);
    public const int NtePerm = unchecked((int) 0x80090010);
    public const int NteUserCancelled = unchecked((int) 0x80090036);
    public const int ErrorCancelled = unchecked((int) 0x800704C7);
    public const int ScardWrongChv = unchecked((int) 0x8010006B);
    public const int ScardChvBlocked = unchecked((int) 0x8010006C);
    public const int ScardCancelledByUser = unchecked((int) 0x8010006E);
    public const int PcpDeviceNotReady = unchecked((int) 0x80290401);
    public const int PcpAuthenticationFailed = unchecked((int) 0x80290408);
    public const int PcpAuthenticationIgnored = unchecked((int) 0x80290409);
    public const int PcpWrongParent = unchecked((int) 0x8029040E);
    public const int PcpLockedOut = unchecked((int) 0x8029041B);
    public const int PcpUnsupportedPssSalt = unchecked((int) 0x40290423);
    public const int TpmAuthFail = unchecked((int) 0x80280001);
    public const int TpmDeactivated = unchecked((int) 0x80280006);
    public const int TpmDisabled = unchecked((int) 0x80280007);
    public const int TpmAuth2Fail = unchecked((int) 0x8028001D);
    public const int TpmDefendLockRunning = unchecked((int) 0x80280803);
    public const int Tpm20AuthFail = unchecked((int) 0x8028008E);
    public const int Tpm20Integrity = unchecked((int) 0x8028009F);
    public const int Tpm20BadAuth = unchecked((int) 0x802800A2);
    public const int Tpm20Lockout = unchecked((int) 0x80280921);
    public const int Tpm20Retry = unchecked((int) 0x80280922);
    public const int Tpm20Value = unchecked((int) 0x80280084);
    public const int Tpm20Size = unchecked((int) 0x80280095);
    public const int NteBadData = unchecked((int) 0x80090005);
    public const int TbsServiceNotRunning = unchecked((int) 0x80284008);
    public const int TbsTpmNotFound = unchecked((int) 0x8028400F);
    public const int TbsServiceDisabled = unchecked((int) 0x80284010);

    /// <summary>
    /// The facility prefix: any status whose upper 20 bits equal this value is a TPM services code.
    /// </summary>
    private const int TpmServicesFacility = unchecked((int) 0x80280000);

    /// <summary>
    /// Maps a status to the vault's own error.
    /// </summary>
    public static VaultError Map(int status)
        => Normalise(status) switch
        {
            0 => VaultError.None,

            NteIncorrectPassword or ScardWrongChv or TpmAuthFail or TpmAuth2Fail or Tpm20AuthFail
                or Tpm20BadAuth or PcpAuthenticationFailed => VaultError.BadCredential,
            NteAuthenticationIgnored or ScardChvBlocked or TpmDefendLockRunning or Tpm20Lockout
                or PcpAuthenticationIgnored or PcpLockedOut => VaultError.CredentialLocked,
            NteBadProvider or NteProviderDllFail or NteProvDllNotFound or NteDeviceNotReady
                or NteDeviceNotFound or TpmDeactivated or TpmDisabled or TbsServiceNotRunning
                or TbsTpmNotFound or TbsServiceDisabled or PcpDeviceNotReady => VaultError.NoTpm,
            NteNoKey or NteBadKeyset or Tpm20Integrity or PcpWrongParent => VaultError.KeyLost,

            PcpUnsupportedPssSalt => VaultError.Unsupported,

            _ => VaultError.Unavailable,
        };

    /// <summary>
    /// The mapping for a decryption: material of the wrong shape is reported as
    /// <c>Corruption</c>; everything else goes through <see cref="Map"/>.
    /// </summary>
    public static VaultError MapDecrypt(int status)
        => IsNotDecrypted(status) ? VaultError.Corruption : Map(status);

    /// <summary>
    /// Whether a decryption failed because its material is not of the expected shape.
    /// </summary>
    public static bool IsNotDecrypted(int status)
        => status == NteBadData || Normalise(status) is Tpm20Value or Tpm20Size;

    /// <summary>
    /// Whether a status says that no such key exists.
    /// </summary>
    public static bool IsAbsent(int status)
        => status is NteNoKey or NteNotFound or NteBadKeyset;

    /// <summary>
    /// Whether a status says that the key's stored material cannot be loaded.
    /// </summary>
    public static bool IsUnloadable(int status)
    {
        int normalised = Normalise(status);

        return normalised is Tpm20Integrity or PcpWrongParent;
    }

    /// <summary>
    /// Reduces a status in the TPM services facility to a comparable code. Codes with
    /// bit 0x80 set keep only their low byte without bit 0x40. Every other status is
    /// returned unchanged.
    /// </summary>
    public static int Normalise(int status)
    {
        // Masking with 0xFFFFF000 keeps the top 20 bits; for example 0x80280921 keeps 0x80280000,
        // which matches the facility.
        if ((status & unchecked((int) 0xFFFFF000)) != TpmServicesFacility)
        {
            return status;
        }

        int tpmCode = status & 0xFFF;

        // Only codes with bit 0x80 set carry the 0x40 bit that is dropped below; all other codes
        // already compare as they are.
        if ((tpmCode & 0x80) == 0)
        {
            return status;
        }

        // Masking with 0xBF clears bit 0x40 and the upper nibble. For example 0x802800E2 gives
        // 0xE2 & 0xBF = 0xA2, which is Tpm20BadAuth.
        return TpmServicesFacility | (tpmCode & 0xBF);
    }
}

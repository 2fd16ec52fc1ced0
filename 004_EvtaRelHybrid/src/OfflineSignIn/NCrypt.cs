using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace EvtaRel.Hybrid.OfflineSignIn;

// The ncrypt.dll calls used to create, open, use and delete keys in the platform and Hello key
// storage providers.
internal static class NCrypt
{
    // Values that would otherwise be magic strings across the file.
    public const string PlatformProvider = "Microsoft Platform Crypto Provider";
    public const string HelloProvider = "Microsoft Passport Key Storage Provider";
    public const string RsaAlgorithm = "RSA";
    public const string RsaPublicBlob = "RSAPUBLICBLOB";
    public const string RsaPrivateBlob = "RSAPRIVATEBLOB";
    public const string LengthProperty = "Length";
    public const string KeyUsageProperty = "Key Usage";
    public const string ExportPolicyProperty = "Export Policy";
    public const string PinProperty = "SmartCardPin";
    public const string PlatformTypeProperty = "PCP_PLATFORM_TYPE";
    public const string PasswordRequiredProperty = "PCP_PASSWORD_REQUIRED";
    public const string WindowHandleProperty = "HWND Handle";
    public const string UseContextProperty = "Use Context";
    public const string HelloCacheTypeProperty = "NgcCacheType";
    /// <summary>
    /// The property name used by Hello key storage before Windows 10 1703; kept next to the current
    /// name so callers can try both.
    /// </summary>
    public const string HelloCacheTypePropertyBefore1703 = "NgcCacheTypeProperty";
    public const string GestureRequiredProperty = "PinCacheIsGestureRequired";
    public const int HelloAskEveryTime = 0x00000001;

    /// <summary>No flags: the call's default behaviour.</summary>
    public const int NoFlags = 0;

    /// <summary>
    /// With this flag set, a call that would need to show UI, such as a PIN prompt, returns an
    /// error instead.
    /// </summary>
    public const int SilentFlag = 0x00000040; // NCRYPT_SILENT_FLAG: no UI, call fails instead
    public const int OverwriteKeyFlag = 0x00000080; // NCRYPT_OVERWRITE_KEY_FLAG
    public const int PadPkcs1Flag = 0x00000002; // BCRYPT_PAD_PKCS1
    public const int PadOaepFlag = 0x00000004; // NCRYPT_PAD_OAEP_FLAG
    public const int PadPssFlag  = 0x00000008; // BCRYPT_PAD_PSS
    public const int AllowDecryptFlag = 0x00000001; // NCRYPT_ALLOW_DECRYPT_FLAG
    public const int AllowSigningFlag = 0x00000002; // NCRYPT_ALLOW_SIGNING_FLAG

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern int NCryptOpenStorageProvider(out NCryptHandle provider, string providerName, int flags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern int NCryptOpenKey(NCryptHandle provider, out NCryptHandle key, string keyName, int legacyKeySpec, int flags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern int NCryptCreatePersistedKey(
        NCryptHandle provider,
        out NCryptHandle key,
        string algorithmId,
        string keyName,
        int legacyKeySpec,
        int flags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern int NCryptSetProperty(NCryptHandle handle, string property, byte[] input, int inputLength, int flags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern int NCryptGetProperty(
        NCryptHandle handle,
        string property,
        byte[] output,
        int outputLength,
        out int resultLength,
        int flags);

    [DllImport("ncrypt.dll", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern int NCryptFinalizeKey(NCryptHandle key, int flags);

    [DllImport("ncrypt.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern int NCryptExportKey(
        NCryptHandle key,
        nint exportKey,
        string blobType,
        nint parameterList,
        byte[] output,
        int outputLength,
        out int resultLength,
        int flags);

    /// <summary>
    /// The output buffer may be null, so a first call can ask for the needed size through
    /// resultLength before a second call that fills it.
    /// </summary>
    [DllImport("ncrypt.dll", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern int NCryptDecrypt(
        NCryptHandle key,
        [In] byte[] input,
        int inputLength,
        ref OaepPaddingInfo padding,
        [Out] byte[]? output,
        int outputLength,
        out int resultLength,
        int flags);

    /// <summary>
    /// Two overloads exist because the padding struct passed by reference has to match the PSS or
    /// PKCS1 flag given in flags.
    /// </summary>
    [DllImport("ncrypt.dll", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern int NCryptSignHash(
        NCryptHandle key,
        ref PssPaddingInfo padding,
        [In] byte[] hash,
        int hashLength,
        [Out] byte[]? signature,
        int signatureLength,
        out int resultLength,
        int flags);

    [DllImport("ncrypt.dll", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    public static extern int NCryptSignHash(
        NCryptHandle key,
        ref Pkcs1PaddingInfo padding,
        [In] byte[] hash,
        int hashLength,
        [Out] byte[]? signature,
        int signatureLength,
        out int resultLength,
        int flags);

    [DllImport("ncrypt.dll", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    private static extern int NCryptDeleteKey(nint key, int flags);

    [DllImport("ncrypt.dll", ExactSpelling = true)]
    [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
    internal static extern int NCryptFreeObject(nint handle);

    // Delete rather than disposing the handle, since the latter would leave the persisted key behind.
    // Only invalidates on success, so a genuine failure still releases the handle like normal cleanup.
    public static int DeleteKey(NCryptHandle key, int flags)
    {
        // DangerousAddRef keeps the handle from being released by another thread while the raw
        // value is passed to NCryptDeleteKey.
        bool addedRef = false;
        try
        {
            key.DangerousAddRef(ref addedRef);
            // On success NCryptDeleteKey frees the handle itself, so the raw value is passed here
            // rather than the SafeHandle.
            int result = NCryptDeleteKey(key.DangerousGetHandle(), flags);
            if (result == 0)
            {
                // The native handle is already freed after a successful delete; marking it invalid
                // stops ReleaseHandle from calling NCryptFreeObject on it a second time.
                key.SetHandleAsInvalid();
            }
            return result;
        }
        finally
        {
            // DangerousRelease is paired only with an AddRef that succeeded; releasing without one
            // would unbalance the handle's reference count.
            if (addedRef)
            {
                key.DangerousRelease();
            }
        }
    }

    // sizeof(DWORD), in place of a magic number at every call site.
    public static int SetDword(NCryptHandle handle, string property, int value, int flags)
        => NCryptSetProperty(handle, property, BitConverter.GetBytes(value), 4, flags);

    // String property values are UTF-16 including the terminating NUL.
    public static int SetString(NCryptHandle handle, string property, string value, int flags)
    {
        // Appending the NUL before encoding puts the two-byte terminator into the length passed to
        // ncrypt.
        byte[] bytes = System.Text.Encoding.Unicode.GetBytes(value + '\0');
        return NCryptSetProperty(handle, property, bytes, bytes.Length, flags);
    }

    // HWND properties are a raw pointer, pointer-sized rather than DWORD.
    public static int SetWindow(NCryptHandle handle, string property, nint window, int flags)
    {
        // The byte count follows the process bitness: 8 bytes in a 64-bit process and 4 in a
        // 32-bit one, matching the pointer width of the handle.
        byte[] bytes = nint.Size == 8 ? BitConverter.GetBytes(window.ToInt64()) : BitConverter.GetBytes(window.ToInt32());
        return NCryptSetProperty(handle, property, bytes, bytes.Length, flags);
    }

    // The SHA256 hash algorithm id as a Unicode string for the padding structs, marshalled once
    // rather than per call site. Never freed: one short algorithm id, for the life of the process.
    public static readonly nint Sha256 = Marshal.StringToHGlobalUni("SHA256");

    [StructLayout(LayoutKind.Sequential)]
    public struct OaepPaddingInfo
    {
        public nint AlgorithmId;  // hash algorithm id, UTF-16
        /// <summary>
        /// A null label with length 0 means no OAEP label is used.
        /// </summary>
        public nint Label;        // NULL and length 0: none
        public int LabelLength;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Pkcs1PaddingInfo
    {
        public nint AlgorithmId; // hash algorithm id, UTF-16
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct PssPaddingInfo
    {
        public nint AlgorithmId;   // hash algorithm id, UTF-16
        /// <summary>
        /// The salt length is given in bytes.
        /// </summary>
        public int SaltLength;
    }
}

using Microsoft.Win32.SafeHandles;

namespace EvtaRel.Hybrid.OfflineSignIn;

// Frees an NCRYPT_KEY_HANDLE or NCRYPT_PROV_HANDLE through NCryptFreeObject.
internal sealed class NCryptHandle : SafeHandleZeroOrMinusOneIsInvalid
{
    public NCryptHandle() : base(true) { }

    /// <summary>
    /// Returns true only when NCryptFreeObject reports success (0).
    /// </summary>
    protected override bool ReleaseHandle() => NCrypt.NCryptFreeObject(handle) == 0;
}

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>The version of the computer's security chip. The desktop head reads V12/V20.</summary>
public enum TpmVersion
{
    Unknown,
    None,
    Tpm12,
    Tpm20,
    V12 = Tpm12,
    V20 = Tpm20,
}

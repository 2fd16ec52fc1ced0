namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>What the PIN prompt is asked for.</summary>
public enum PinPromptKind
{
    Choose,
    CreateNewPin,
    Unlock,
    Sign,
}

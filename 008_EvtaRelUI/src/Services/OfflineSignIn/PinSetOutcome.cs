namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// What setting a PIN did. The PIN itself never leaves <see cref="OfflinePin.SetAsync"/> — this
/// carries only the result, and on success the public half of the PIN key.
/// </summary>
public sealed record PinSetOutcome(
    PinSetKind Kind,
    string Sentence,
    byte[]? PublicKey = null,
    PinRefusal Refusal = PinRefusal.None,
    VaultError Error = VaultError.None);

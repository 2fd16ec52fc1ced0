/*
 * Describes one PIN prompt: its kind, texts, an optional check, and accept wording that defaults
 * to "Continue".
 */
namespace EvtaRel.UI.Services.OfflineSignIn;

public sealed record PinPromptRequest(
    PinPromptKind     Kind,
    string            Title,
    string            Lead,
    string?           Note    = null,
    string?           Warning = null,
    PinCheck?         Check   = null,
    string            Accept  = "Continue");

/*
 * When a reason is asked for: on open or on save.
 */
namespace EvtaRel.UI.Profile;

public enum ReasonPrompt
{
    Open,
    Save,
}

/*
 * Badge tones. Attention is another name for Warning.
 */
namespace EvtaRel.UI.Profile;

public enum BadgeTone
{
    Neutral,
    Warning,
    Error,
    Success,
    Attention = Warning,
}

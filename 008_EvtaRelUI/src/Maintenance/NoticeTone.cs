/*
 * Four tones a notice can take: info, warning, error or success.
 */
namespace EvtaRel.UI.Maintenance;

public enum NoticeTone
{
    Info,
    Warning,
    Error,
    Success,
}

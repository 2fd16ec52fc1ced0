/*
 * Export kinds in single and plural pairs, plus history and sheet.
 */
namespace EvtaRel.UI.Profile;

public enum RecordExportKind
{
    Note,
    Notes,
    Form,
    Forms,
    Claim,
    Claims,
    History,
    Sheet,
}

/*
 * Three kinds of held work: assessment, note or changes.
 */
namespace EvtaRel.UI.Services.Connectivity;

public enum HeldWorkKind
{
    Assessment,
    Note,
    Changes,
}

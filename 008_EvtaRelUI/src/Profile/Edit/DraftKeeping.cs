/*
 * How a draft is kept, from nothing at all to kept elsewhere.
 */
namespace EvtaRel.UI.Profile.Edit;

public enum DraftKeeping
{
    Nothing,
    Kept,
    NotKept,
    OnlyWhileOpen,
    PartlyKept,
    KeptElsewhere,
}

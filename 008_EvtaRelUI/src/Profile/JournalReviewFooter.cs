/*
 * Which footer a journal review shows, across six cases ending with Other.
 */
namespace EvtaRel.UI.Profile;

public enum JournalReviewFooter
{
    Decide,
    Outcome,
    Returned,
    Approved,
    Held,
    Other,
}

/*
 * Five record access states, from full to lapsed.
 */
namespace EvtaRel.UI.Profile;

public enum RecordAccessState
{
    Full,
    Restricted,
    Reason,
    Ending,
    Lapsed,
}

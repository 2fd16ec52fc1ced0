/*
 * Phases of a section lock request, from asking to approved.
 */
namespace EvtaRel.UI.Profile;

public enum SectionLockPhase
{
    Ask,
    Waiting,
    WaitingOther,
    Declined,
    Approved,
}

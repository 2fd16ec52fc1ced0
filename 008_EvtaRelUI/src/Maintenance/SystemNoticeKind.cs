/*
 * Seven kinds of system notice, from back up to locked.
 */
namespace EvtaRel.UI.Maintenance;

public enum SystemNoticeKind
{
    BackUp,
    SoftAhead,
    SoftNow,
    HardAhead,
    Updating,
    Countdown,
    Locked,
}

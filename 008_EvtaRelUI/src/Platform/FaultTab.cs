/*
 * Eight tabs of the fault view, from now to feedback.
 */
namespace EvtaRel.UI.Platform;

public enum FaultTab
{
    Now,
    Failures,
    Issues,
    Speed,
    Stalls,
    Writes,
    UnreadClaims,
    Feedback,
}

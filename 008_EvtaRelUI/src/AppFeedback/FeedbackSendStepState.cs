/*
 * State of one feedback send step: waiting, working, done or failed.
 */
namespace EvtaRel.UI.AppFeedback;

public enum FeedbackSendStepState
{
    Waiting,
    Working,
    Done,
    Failed,
}

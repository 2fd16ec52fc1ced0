/*
 * Lists the actions that can be taken on a thread, from sending and saving to ending leave early.
 * Values count up from zero in the order written, so inserting a member shifts the value of every
 * later one.
 */
namespace EvtaRel.UI.Forms;

public enum ThreadAct
{
    Send,
    Save,
    Discard,
    ReplyAndSend,
    TakeQuizAgain,
    Withdraw,
    Approve,
    SendBack,
    Ask,
    HandOn,
    Decline,
    Reply,
    HandBack,
    ApproveCancellation,
    KeepAfterCancellation,
    MarkDone,
    RaiseLinked,
    RequestCancellation,
    AddAction,
    Acknowledge,
    SendBackWithActions,
    GiveOut,
    MoreActions,
    SendLinkAgain,
    CancelLink,
    EndLeaveEarly,
    ApproveEndEarly,
    DeclineEndEarly,
    WithdrawEndEarly,
}

namespace EvtaRel.UI.Forms;

/// <summary>
/// The words of a form action pop-up: its title, what its Save control says, its note field
/// and its optional person field.
/// </summary>
public sealed record FormActShape(
    string Title,
    /// <summary>What the Save control says on the pop-up.</summary>
    string Go,
    /// <summary>What the note field is called.</summary>
    string NoteLabel,
    string NotePlaceholder,
    bool NoteRequired,
    /// <summary>The person field's label, where the action carries one.</summary>
    string? PersonLabel,
    bool PersonRequired,
    bool Danger)
{
    /// <summary>
    /// The pop-up for an action. Any action not listed here is the one that adds an action.
    /// </summary>
    public static FormActShape Of(ThreadAct act) => act switch
    {
        ThreadAct.Approve => new(
            Title: "Approve with actions", Go: "Approve", NoteLabel: "Note", NotePlaceholder: "Optional.",
            NoteRequired: false, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.SendBack => new(
            Title: "Send it back", Go: "Send back", NoteLabel: "What needs changing", NotePlaceholder: "What is wrong with it, and what to do instead.",
            NoteRequired: true, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.Ask => new(
            Title: "Ask someone", Go: "Ask", NoteLabel: "Your question", NotePlaceholder: "What you need to know.",
            NoteRequired: true, PersonLabel: "Ask", PersonRequired: true, Danger: false),

        ThreadAct.HandOn => new(
            Title: "Hand it on", Go: "Hand on", NoteLabel: "Note to them", NotePlaceholder: "Why it is theirs now. Optional.",
            NoteRequired: false, PersonLabel: "To", PersonRequired: true, Danger: false),

        ThreadAct.Decline => new(
            Title: "Decline", Go: "Decline", NoteLabel: "Why it is declined", NotePlaceholder: "What is wrong with it. It is the only thing they are sent.",
            NoteRequired: true, PersonLabel: null, PersonRequired: false, Danger: true),

        ThreadAct.Reply => new(
            Title: "Reply", Go: "Send the reply", NoteLabel: "Your reply", NotePlaceholder: "",
            NoteRequired: true, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.ReplyAndSend => new(
            Title: "Reply and send on", Go: "Send it on", NoteLabel: "Your reply", NotePlaceholder: "What you changed, or the answer to the question. Optional.",
            NoteRequired: false, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.Withdraw => new(
            Title: "Withdraw this form", Go: "Withdraw", NoteLabel: "Why", NotePlaceholder: "Optional.",
            NoteRequired: false, PersonLabel: null, PersonRequired: false, Danger: true),

        ThreadAct.RequestCancellation => new(
            Title: "Ask to cancel this form", Go: "Ask to cancel", NoteLabel: "Why it should be cancelled", NotePlaceholder: "What changed since it closed.",
            NoteRequired: true, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.KeepAfterCancellation => new(
            Title: "Decline the cancellation", Go: "Decline", NoteLabel: "Why it stands", NotePlaceholder: "The person who asked reads this.",
            NoteRequired: true, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.EndLeaveEarly => new(
            Title: "End this leave early", Go: "Ask to end early", NoteLabel: "Why the leave should end early", NotePlaceholder: "What has changed.",
            NoteRequired: true, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.DeclineEndEarly => new(
            Title: "Decline ending it early", Go: "Decline", NoteLabel: "Why the leave stands", NotePlaceholder: "The person who asked reads this.",
            NoteRequired: true, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.RaiseLinked => new(
            Title: "Raise a linked form", Go: "Start it", NoteLabel: "", NotePlaceholder: "",
            NoteRequired: false, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.SendBackWithActions => new(
            Title: "Send back with actions", Go: "Send back", NoteLabel: "Note to the review", NotePlaceholder: "What you want before you sign off. Optional.",
            NoteRequired: false, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.GiveOut => new(
            Title: "Give out the actions", Go: "Give out", NoteLabel: "Note", NotePlaceholder: "Optional.",
            NoteRequired: false, PersonLabel: null, PersonRequired: false, Danger: false),

        ThreadAct.MoreActions => new(
            Title: "More actions", Go: "Give them out", NoteLabel: "Note", NotePlaceholder: "Optional.",
            NoteRequired: false, PersonLabel: null, PersonRequired: false, Danger: false),

        _ => new(
            Title: "Add an action", Go: "Add the action", NoteLabel: "What needs doing", NotePlaceholder: "One thing somebody will do.",
            NoteRequired: true, PersonLabel: "Who does it", PersonRequired: false, Danger: false),
    };
}

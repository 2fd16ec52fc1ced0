/*
 * Shows one setup-fee line from a claim-generation run in a drawer, with its amount, workings and
 * client, and a footer where the user can leave the line out of the run, mark it as no fee due
 * with a written reason, or put it back. The component saves nothing itself. It raises OnLeaveOut,
 * OnNotDue or OnPutBack with the line, and the parent reports the outcome back through IsLeftOut,
 * NotDueNote, Busy and Refusal. Its own state is a small reason editor: _writing opens it, _draft
 * holds the text, and _shown ties that draft to one service line so that switching lines discards
 * it.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

public class GenerationSetupFeeDetail : ComponentBase {
    /// <summary>
    /// True while the no-fee-due reason editor is open. It only changes the footer when the line is
    /// neither marked as no fee due nor left out, because those two states take the first branch of
    /// DecideFoot.
    /// </summary>
    bool _writing;
    /// <summary>
    /// The ServiceLineId whose draft is held here. It is null until the first OnParametersSet, so
    /// the first line always resets the editor.
    /// </summary>
    int? _shown;

    /// <summary>
    /// Sequence numbers are fixed literals, and DecideFoot continues from 59 so that no number
    /// repeats inside the drawer. The drawer is always passed Open as true, and closing is left to
    /// the parent through OnClose.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder) {
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(3, "Wide", 1);
        builder.AddComponentParameter(4, "Kicker", "Setup fee");
        builder.AddComponentParameter(5, "Title", Line.ClientName);
        builder.AddComponentParameter(6, "Subtitle", Line.DocumentCode);
        builder.AddComponentParameter(7, "Busy", Busy);
        // The close button is asked for only when there is no footer, so a footer with buttons
        // replaces it.
        builder.AddComponentParameter(8, "ShowClose", !HasFoot);
        // Foot is null when nothing is marked or left out and the caller allows neither action, so
        // the drawer gets no footer.
        builder.AddComponentParameter(9, "Foot", HasFoot ? DecideFoot : null);
        // This is passed as a delegate so the drawer reads the current draft when it checks, not
        // the value captured at render time.
        builder.AddComponentParameter(10, "DirtyWhen", new Func<bool>(() => HoldsTyping));
        builder.AddComponentParameter(11, "TrackAs", "No setup fee due");
        builder.AddComponentParameter(12, "DirtyLine", "Why no setup fee is due is not saved.");

        builder.AddAttribute(13, "HeadExtra", (RenderFragment)(head => {
            head.OpenElement(14, "span");
            head.AddAttribute(15, "class", "pr-title-row");
            head.OpenComponent<DsChip>(16);
            head.AddComponentParameter(17, "Label", Line.ServiceLine);
            head.CloseComponent();
            // No fee due wins over left out, so at most one status chip shows. DecideFoot uses the
            // same order.
            if (IsNotDue) {
                head.OpenComponent<DsChip>(18);
                head.AddComponentParameter(19, "Label", "No fee due");
                head.AddComponentParameter(20, "Tone", "info");
                head.CloseComponent();
            } else if (IsLeftOut) {
                head.OpenComponent<DsChip>(21);
                head.AddComponentParameter(22, "Label", "Left out of this run");
                head.AddComponentParameter(23, "Tone", "info");
                head.CloseComponent();
            }
            head.CloseElement();
            head.AddMarkupContent(24, "\r\n        ");
            head.OpenComponent<DsRecordId>(25);
            head.AddComponentParameter(26, "Kind", "Service line");
            head.AddComponentParameter(27, "Id", Line.ServiceLineId);
            head.CloseComponent();
        }));

        builder.AddAttribute(28, "HeadActions", (RenderFragment)(actions => {
            actions.OpenElement(29, "span");
            actions.AddAttribute(30, "class", "gcd-amount");
            actions.OpenElement(31, "span");
            actions.AddAttribute(32, "class", "pr-big");
            actions.AddContent(33, FundingText.Cents(Line.Amount));
            actions.CloseElement();
            actions.AddMarkupContent(34, "\r\n            ");
            actions.AddMarkupContent(35, "<span class=\"fp-k\">once, from the funding</span>");
            actions.CloseElement();
        }));

        builder.AddAttribute(36, "ChildContent", (RenderFragment)(body => {
            body.OpenComponent<RecordOpen>(37);
            body.AddComponentParameter(38, "Kind", "Client");
            body.AddComponentParameter(39, "Id", Line.ClientId);
            body.CloseComponent();
            body.AddMarkupContent(40, "\r\n        ");
            body.OpenElement(41, "section");
            body.AddAttribute(42, "class", "gcd-sec");
            body.OpenComponent<DsCardHead>(43);
            body.AddComponentParameter(44, "Title", "Setup fee");
            body.AddComponentParameter(45, "Level", 0);
            body.AddComponentParameter(46, "Size", "body");
            body.AddComponentParameter(47, "Rule", true);
            body.AddComponentParameter(48, "Tight", true);
            body.CloseComponent();
            body.AddMarkupContent(49, "\r\n            ");
            body.OpenElement(50, "span");
            body.AddAttribute(51, "class", "fp-k");
            body.AddContent(52, Line.Workings);
            body.CloseElement();
            body.AddMarkupContent(53, "\r\n            ");
            body.OpenElement(54, "span");
            body.AddAttribute(55, "class", "fp-k");
            // This explains the offer and names the client whose funding the fee would come from.
            body.AddMarkupContent(56, "\r\n                No setup fee has been claimed on this line, so the run offers it. Created, it comes off\r\n                ");
            body.AddContent(57, Line.ClientName);
            body.AddMarkupContent(58, "'s funding, marked as paid, with no GST.\r\n            ");
            body.CloseElement();
            body.CloseElement();
        }));

        builder.CloseComponent();
    }

    /// <summary>
    /// This is required. Every render and OnParametersSet dereference it, so the parent must always
    /// supply it.
    /// </summary>
    [Parameter, EditorRequired] public GenerationLineDto Line { get; set; } = null!;

    // You cannot both charge and not charge one line, so the caller says what is worth offering.
    [Parameter] public bool CanLeaveOut { get; set; }
    [Parameter] public bool CanMarkNotDue { get; set; }

    // A line already out of this run, and who left it out.
    [Parameter] public bool IsLeftOut { get; set; }
    /// <summary>
    /// This fills the footer sentences, for example "Marked by you".
    /// </summary>
    [Parameter] public string ChosenBy { get; set; } = "you";

    // A non-empty value is what makes the line read as no fee due here.
    [Parameter] public string? NotDueNote { get; set; }

    [Parameter] public bool Busy { get; set; }
    /// <summary>
    /// Any non-empty text shows an inline error at the bottom of the footer, whichever branch is
    /// shown.
    /// </summary>
    [Parameter] public string? Refusal { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }

    [Parameter] public EventCallback<GenerationLineDto> OnLeaveOut { get; set; }
    /// <summary>
    /// The note sent here is always trimmed. See SaveNotDue.
    /// </summary>
    [Parameter] public EventCallback<(GenerationLineDto Line, string Note)> OnNotDue { get; set; }
    [Parameter] public EventCallback<GenerationLineDto> OnPutBack { get; set; }

    /// <summary>
    /// Whitespace alone does not count as typing. A draft of "   " gives false, so the drawer does
    /// not treat it as unsaved.
    /// </summary>
    bool HoldsTyping => _writing && _draft.Trim().Length > 0;

    protected override void OnParametersSet() {
        if (_shown == Line.ServiceLineId) return;

        _shown = Line.ServiceLineId;
        _writing = false;
        _draft = string.Empty;
    }

    /// <summary>
    /// An empty string counts the same as null, so a note only marks the line once it has text.
    /// </summary>
    bool IsNotDue => !string.IsNullOrEmpty(NotDueNote);
    /// <summary>
    /// A footer is needed to show a status or to offer an action.
    /// </summary>
    bool HasFoot  => IsNotDue || IsLeftOut || CanLeaveOut || CanMarkNotDue;

    const string LeaveOutLead =
        "Leaving it out charges nothing now and records nothing on the funding. The next setup fee run " +
        "offers it again.";

    /// <summary>
    /// This footer has three branches. A marked or left-out line shows its status and a put-back
    /// button. Otherwise the action buttons show, or the reason editor once _writing is set.
    /// </summary>
    RenderFragment DecideFoot => builder => {
        builder.OpenElement(59, "div");
        builder.AddAttribute(60, "class", "dfoot");
        if (IsNotDue || IsLeftOut) {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "gcd-marked");
            builder.OpenElement(63, "span");
            builder.AddAttribute(64, "class", "gcd-marked-body");
            builder.OpenElement(65, "span");
            builder.AddAttribute(66, "class", "gcd-note");
            // For a line that is only left out, NotDueNote is usually null, so the fixed text
            // shows.
            builder.AddContent(67, NotDueNote ?? "Left out of this run");
            builder.CloseElement();
            builder.AddMarkupContent(68, "\r\n                        ");
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "fp-k");
            builder.AddContent(71, IsNotDue
                ? $"Marked by {ChosenBy} · saved on the funding record, so no later run offers it"
                : $"Left out by {ChosenBy} · happens when you create the claims");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(72, "\r\n                    ");
            builder.OpenElement(73, "button");
            builder.AddAttribute(74, "type", "button");
            builder.AddAttribute(75, "class", "fp-btn");
            builder.AddAttribute(76, "disabled", Busy);
            // This is disabled while Busy. It hands the line to the parent, which decides how to
            // undo whichever state applies.
            builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnPutBack.InvokeAsync(Line)));
            builder.AddContent(78, "Put it back in this run");
            builder.CloseElement();
            builder.CloseElement();
        } else if (!_writing) {
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "fp-decide");
            if (CanLeaveOut) {
                builder.OpenElement(81, "button");
                builder.AddAttribute(82, "type", "button");
                builder.AddAttribute(83, "class", "fp-btn");
                // This raises the event at once, with no confirmation or reason step.
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnLeaveOut.InvokeAsync(Line)));
                builder.AddContent(85, "Leave out of this run");
                builder.CloseElement();
            }
            if (CanMarkNotDue) {
                builder.OpenElement(86, "button");
                builder.AddAttribute(87, "type", "button");
                builder.AddAttribute(88, "class", "fp-btn");
                // This only opens the editor locally with an empty draft. No event reaches the
                // parent until the reason is saved.
                builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, StartNotDue));
                builder.AddContent(90, "No fee due");
                builder.CloseElement();
            }
            builder.CloseElement();
            if (CanLeaveOut) {
                builder.OpenElement(91, "span");
                builder.AddAttribute(92, "class", "fp-k");
                builder.AddContent(93, LeaveOutLead);
                builder.CloseElement();
            }
        } else {
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "gcd-mark");
            builder.AddMarkupContent(96, "<span class=\"gcd-mark-h\">No fee due</span>\r\n                    ");
            builder.OpenElement(97, "span");
            builder.AddAttribute(98, "class", "fp-k");
            builder.AddContent(99, NotDueLead);
            builder.CloseElement();
            builder.AddMarkupContent(100, "\r\n                    ");
            builder.OpenElement(101, "textarea");
            builder.AddAttribute(102, "class", "gcd-text");
            builder.AddAttribute(103, "rows", "3");
            builder.AddAttribute(104, "placeholder", "Why no setup fee is due");
            builder.AddAttribute(105, "aria-label", "Why no setup fee is due");
            builder.AddAttribute(106, "maxlength", 500);
            builder.AddAttribute(107, "value", BindConverter.FormatValue(_draft));
            // The binder writes every keystroke into _draft. That re-renders the component, so
            // CanSave, the hint and DsGrammar follow the typing.
            builder.AddAttribute(108, "oninput", EventCallback.Factory.CreateBinder(this, value => _draft = value, _draft));
            // This tells the diff that the browser owns the textarea's value, so a re-render does
            // not overwrite what is being typed.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(109, "\r\n                    ");
            builder.OpenComponent<DsGrammar>(110);
            builder.AddComponentParameter(111, "Value", _draft);
            builder.AddComponentParameter(112, "Label", "Why no setup fee is due");
            builder.CloseComponent();
            builder.AddMarkupContent(113, "\r\n                    ");
            builder.OpenElement(114, "div");
            builder.AddAttribute(115, "class", "fp-decide");
            // The save button is left out entirely, not just disabled, until
            // SetupFeeRules.NoteProblem accepts the draft.
            if (CanSave) {
                builder.OpenElement(116, "button");
                builder.AddAttribute(117, "type", "button");
                builder.AddAttribute(118, "class", "fp-btn");
                builder.AddAttribute(119, "data-primary", "1");
                builder.AddAttribute(120, "disabled", Busy);
                builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveNotDue));
                builder.AddContent(122, "Mark as no fee due");
                builder.CloseElement();
            }
            builder.OpenElement(123, "button");
            builder.AddAttribute(124, "type", "button");
            builder.AddAttribute(125, "class", "fp-btn");
            builder.AddAttribute(126, "disabled", Busy);
            builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelNotDue));
            builder.AddContent(128, "Cancel");
            builder.CloseElement();
            builder.AddMarkupContent(129, "\r\n                        <span class=\"pgap\"></span>");
            // The hint shows whenever the rule rejects the draft. Its wording gives a minimum
            // length, whatever the rule's actual check is.
            if (!CanSave) {
                builder.OpenElement(130, "span");
                builder.AddAttribute(131, "class", "fp-k");
                builder.AddContent(132, "A reason of at least ");
                builder.AddContent(133, 12);
                builder.AddContent(134, " characters");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        // The parent's refusal appears below the footer's other content in every branch.
        if (!string.IsNullOrEmpty(Refusal)) {
            builder.OpenComponent<DsStateInlineError>(135);
            builder.AddComponentParameter(136, "Title", "That did not go through");
            builder.AddComponentParameter(137, "Message", Refusal);
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// This checks the untrimmed draft. SaveNotDue trims it only when sending.
    /// </summary>
    bool CanSave => SetupFeeRules.NoteProblem(_draft) is null;

    /// <summary>
    /// This is rebuilt on each render so it always names the current line's client.
    /// </summary>
    string NotDueLead =>
        $"Records on {Line.ClientName}'s funding record that no setup fee is due, with your reason. No claim is created " +
        "and no later run offers it. The fee itself is not changed, so an agreement still prints it. It is saved when " +
        "you mark it, whether or not you create the claims, and can be undone here or on the line's Rates.";

    /// <summary>
    /// The reason being typed. It is cleared when the editor opens, is cancelled, is saved, or the
    /// line changes.
    /// </summary>
    string _draft = string.Empty;

    /// <summary>
    /// Opening the editor always starts from an empty reason, even if text was left from earlier.
    /// </summary>
    void StartNotDue() { _writing = true; _draft = string.Empty; }

    /// <summary>
    /// Cancel discards the draft without telling the parent.
    /// </summary>
    void CancelNotDue() { _writing = false; _draft = string.Empty; }

    /// <summary>
    /// This repeats the button's conditions, so a stale click while Busy, or with a draft that is
    /// no longer valid, does nothing.
    /// </summary>
    async Task SaveNotDue() {
        if (!CanSave || Busy) return;

        // This awaits the parent's handler, so the lines after it run once that task completes.
        await OnNotDue.InvokeAsync((Line, _draft.Trim()));

        // NotDueNote is read as it stands after the callback. If the parent has not supplied a
        // note, for example because it set Refusal instead, the editor stays open with the text so
        // the user can try again.
        if (!IsNotDue) return;

        _writing = false;
        _draft = string.Empty;
    }
}

/*
 * Renders the attendance panel for one shift inside a drawer. It loads the shift's attendance ask,
 * works out from a server-adjusted clock which step applies, and shows the fields for that step,
 * or one of three tell sub-forms: running late, cannot come, or taking back a check-in. Answers
 * are held in private fields and in one CheckOutForm. SendAsync checks them through
 * AttendanceFlow, builds a request and sends it; on success it clears every answer, reads the
 * shift detail again and passes it to OnChanged. When a failed send can be retried, the built
 * request is kept and sent unchanged on the next press. Focus moves in OnAfterRenderAsync,
 * scrolling to a missing answer goes through a JS module, and unsent typing is reported to the
 * editor registry.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Globalization;

namespace EvtaRel.UI.Appointments.Detail;

public partial class VisitCheckForm : ComponentBase, IDisposable
{
    /// <summary>
    /// The same sentence closes both CheckInFields and CheckOutFields. CheckOutFields returns
    /// before reaching it in the documents-first case, so it is not shown there.
    /// </summary>
    private const string ComputerWords =
        "From a computer no location is read. The time recorded is when Raldalio receives it.";

    /// <summary>
    /// Eight hex characters from a GUID in "N" format, which has no hyphens, so two open panels get
    /// different ids. The id labels the section through aria-labelledby and prefixes every id built
    /// by Section, for example "avd-chk-1a2b3c4d-km".
    /// </summary>
    private readonly string _headId = "avd-chk-" + Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// The heading has tabindex -1, so it can take focus from script. OnAfterRenderAsync focuses it
    /// whenever no _go button has been captured.
    /// </summary>
    private ElementReference _head;
    /// <summary>
    /// Captured from the send button in the ask state, or from the Back button in the closed state.
    /// Once it has a Context it is focused in preference to the heading.
    /// </summary>
    private ElementReference _go;
    /// <summary>
    /// Maps a field key such as "reason", "km", "missedWho" or a routine key to the message shown
    /// under that control. It is replaced with a new dictionary each time, never edited in place,
    /// so Invalid and Problem always read a complete set.
    /// </summary>
    private IReadOnlyDictionary<string, string> _problems = new Dictionary<string, string>();
    /// <summary>
    /// Stays null until LoadAsync succeeds. While it is null and no failure or refusal is held, the
    /// spinner shows. It also switches Now and StepTitle between their fallback and server-based
    /// forms.
    /// </summary>
    private ApptAttendanceAskDto? _ask;
    /// <summary>
    /// Device UTC time at the moment the ask arrived. Now adds the time elapsed since then to the
    /// server time carried by the ask.
    /// </summary>
    private DateTime _readAtUtc;
    /// <summary>
    /// Set only by a failed load. The failed state offers Back and Try again, and Try again reruns
    /// LoadAsync, which clears this field first.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// The API's refusal text for this shift. It is shown with only a Back button, because nothing
    /// can be sent.
    /// </summary>
    private string? _closed;
    /// <summary>
    /// The message from the last failed send. It is cleared when a new send starts and when a tell
    /// sub-form opens.
    /// </summary>
    private string? _sendFailure;
    /// <summary>
    /// The explanation for a late check-in. It is checked under the key "lateNote" by
    /// CheckInProblems and cleared after a successful send or on Back.
    /// </summary>
    private string? _lateNote;
    /// <summary>
    /// Raw string from the time input, passed as typed to AttendanceFlow.LeftAt, which returns
    /// either a time or a problem.
    /// </summary>
    private string? _leftAt;
    /// <summary>
    /// The problem LeftAt reported for the left-at time. It is shown under the time input and
    /// blocks a send even when _problems is empty.
    /// </summary>
    private string? _leftProblem;
    // What was going to be sent when it could not be: sending it again stores
    // it once, however many times it is sent.
    private ApptAttendanceRequest? _unsent;
    // Inline cannot-come and running-late from a visit card: asks, states, and
    // sends within this drawer, with no navigation to the roster timeline.
    private AttendanceKind? _tell;
    /// <summary>
    /// Minutes chosen in the running-late select. It is null until a value is chosen, and again if
    /// the chosen text does not parse.
    /// </summary>
    private int? _eta;
    /// <summary>
    /// Free text for whichever tell sub-form is open. It is required only for cannot-come, as the
    /// aria-required value and label show.
    /// </summary>
    private string? _tellNote;
    /// <summary>
    /// True only while a request is being awaited. SendAsync, BackAsync and StartTell all return at
    /// once while it is set, which is why the buttons carry aria-disabled instead of disabled.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// A one-shot request for the next OnAfterRenderAsync to move focus. It is cleared as soon as
    /// that method reads it.
    /// </summary>
    private bool _focus;
    /// <summary>
    /// The registration returned by Editors.Track, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;
    /// <summary>
    /// Set after a send is refused for missing answers. From then on, hints that were quiet status
    /// text are drawn as problems. Only a successful send resets it.
    /// </summary>
    private bool _tried;
    /// <summary>
    /// Imported on the first GoToMissingAsync call and reused afterwards. Dispose releases it
    /// without waiting.
    /// </summary>
    private IJSObjectReference? _js;

    /// <summary>
    /// Built by hand with RenderTreeBuilder, so every sequence number must stay a fixed literal
    /// that rises through the method and is never reused. The renderer diffs by these numbers. The
    /// states are tried in order: load failure, refusal, loading, then the ask itself.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", "avd-sec avd-form");
        b.AddAttribute(2, "aria-labelledby", _headId);
        // Escape anywhere inside the section acts as Back through KeyAsync. Because propagation is
        // stopped at this element, the key press does not reach handlers on ancestor elements.
        b.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        b.AddEventStopPropagationAttribute(4, "onkeydown", true);
        b.OpenElement(5, "h3");
        b.AddAttribute(6, "class", "avd-sh");
        b.AddAttribute(7, "id", _headId);
        b.AddAttribute(8, "tabindex", "-1");
        b.AddElementReferenceCapture(9, value => _head = value);
        b.AddContent(10, Title);
        b.CloseElement();
        // The failure check comes first. LoadAsync clears both messages before trying again, so at
        // most one of them comes from the latest load.
        if (_failure is { } failure)
        {
            b.OpenElement(11, "div");
            b.AddAttribute(12, "class", "avd-problem");
            b.AddAttribute(13, "role", "alert");
            b.AddContent(14, failure);
            b.CloseElement();
            b.AddMarkupContent(15, "\n        ");
            b.OpenElement(16, "div");
            b.AddAttribute(17, "class", "avd-facts");
            b.OpenElement(18, "button");
            b.AddAttribute(19, "type", "button");
            b.AddAttribute(20, "class", "dcancel");
            b.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
            b.AddContent(22, "Back");
            b.CloseElement();
            b.AddMarkupContent(23, "\n            ");
            b.OpenElement(24, "button");
            b.AddAttribute(25, "type", "button");
            b.AddAttribute(26, "class", "dsave");
            // Try again calls LoadAsync directly, and the event callback re-renders when it
            // completes, moving to the ask, refused or failed state.
            b.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            b.AddContent(28, "Try again");
            b.CloseElement();
            b.CloseElement();
        }
        else if (_closed is { } closed)
        {
            b.OpenElement(29, "span");
            b.AddAttribute(30, "class", "avd-k");
            b.AddAttribute(31, "role", "status");
            b.AddContent(32, closed);
            b.CloseElement();
            b.AddMarkupContent(33, "\n        ");
            b.OpenElement(34, "div");
            b.AddAttribute(35, "class", "avd-facts");
            b.OpenElement(36, "button");
            b.AddAttribute(37, "type", "button");
            b.AddAttribute(38, "class", "dcancel");
            b.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
            // Capturing Back here means the focus requested by LoadAsync on a refusal lands on the
            // only button the worker can use.
            b.AddElementReferenceCapture(40, value => _go = value);
            b.AddContent(41, "Back");
            b.CloseElement();
            b.CloseElement();
        }
        else if (_ask is not { } ask)
        {
            // Also reached on the first render, before OnInitializedAsync has finished loading.
            b.OpenComponent<DsStateLoading>(42);
            b.AddComponentParameter(43, "Variant", "spinner");
            b.AddComponentParameter(44, "Label", "Loading your shift…");
            b.CloseComponent();
        }
        else
        {
            // Read once per render so that the step and every fragment that takes a time parameter
            // agree on the same instant.
            var now = Now;
            var step = AttendanceFlow.StepOf(ask, now);
            b.OpenElement(45, "div");
            b.AddAttribute(46, "class", "avd-fm");
            if (_tell is { } tell)
            {
                // An open tell sub-form replaces both the step fields and the OtherWays links
                // until it is sent or Back is pressed.
                b.AddContent(47, TellForm(ask, tell));
            }
            else
            {
                // DocumentsFirst shares CheckOutFields with CheckOut and is told apart by the step
                // argument. Any step not listed, such as AwaitingBrowser, shows only the status
                // line.
                b.AddContent(48, step switch
                {
                    AttendanceStep.BeforeWindow => TooEarly(ask, now),
                    AttendanceStep.CheckIn => CheckInFields(ask, now),
                    AttendanceStep.CheckOut or AttendanceStep.DocumentsFirst => CheckOutFields(ask, now, step),
                    AttendanceStep.TellWhenLeft => LeftFields(ask),
                    _ => StatusOnly(ask, now),
                });
                // The alternative actions are offered only outside a tell sub-form, so opening one
                // cannot stack a second.
                b.AddContent(49, OtherWays(ask, now));
            }
            // A retryable failure sets both _unsent and _sendFailure. This banner takes
            // precedence, and it falls back to a fixed sentence when no message was kept.
            if (_unsent is not null)
            {
                b.OpenElement(50, "div");
                b.AddAttribute(51, "class", "avd-problem");
                b.AddAttribute(52, "role", "alert");
                b.AddContent(53, "Not sent yet. ");
                b.AddContent(54, _sendFailure ?? "Raldalio could not be reached.");
                b.AddContent(55, " Send it again: it is stored once, however many times it is sent.");
                b.CloseElement();
            }
            else if (_sendFailure is { } sendFailure)
            {
                b.OpenElement(56, "div");
                b.AddAttribute(57, "class", "avd-problem");
                b.AddAttribute(58, "role", "alert");
                b.AddContent(59, sendFailure);
                b.CloseElement();
            }
            b.CloseElement();
            // Shown only on a plain CheckOut step, with no tell form open and nothing unsent.
            // CheckOutProblems is rerun on the current form at each render, and StillToAnswer
            // returns null once nothing is missing, which hides the line.
            if (_tell is null && _unsent is null && step == AttendanceStep.CheckOut
                && AttendanceFlow.StillToAnswer(AttendanceFlow.CheckOutProblems(ask, _form, now)) is { } still)
            {
                // Before the first refused press the summary is a quiet status. After it, the
                // summary becomes a problem box.
                if (_tried)
                {
                    b.OpenElement(60, "div");
                    b.AddAttribute(61, "class", "avd-problem");
                    b.AddContent(62, still);
                    b.CloseElement();
                }
                else
                {
                    b.OpenElement(63, "span");
                    b.AddAttribute(64, "class", "avd-k");
                    b.AddAttribute(65, "role", "status");
                    b.AddContent(66, still);
                    b.CloseElement();
                }
            }
            b.OpenElement(67, "div");
            b.AddAttribute(68, "class", "avd-facts");
            b.OpenElement(69, "button");
            b.AddAttribute(70, "type", "button");
            b.AddAttribute(71, "class", "dcancel");
            // aria-disabled leaves the button focusable and clickable. The handlers themselves
            // ignore presses while _busy is set.
            b.AddAttribute(72, "aria-disabled", Busy);
            b.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
            b.AddContent(74, "Back");
            b.CloseElement();
            // Tell sub-forms take their label from TellGo, and steps take theirs from Go. A null
            // label means no send button at all, as for BeforeWindow, DocumentsFirst or a
            // status-only step.
            var go = _tell is { } asked ? TellGo(ask, asked) : Go(step);
            if (go is not null)
            {
                b.OpenElement(75, "button");
                b.AddAttribute(76, "type", "button");
                b.AddAttribute(77, "class", "dsave");
                b.AddAttribute(78, "aria-disabled", Busy);
                // The lambda captures the step of this render, so SendAsync acts on the step the
                // worker saw even if the clock has since moved on.
                b.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendAsync(step)));
                b.AddElementReferenceCapture(80, value => _go = value);
                // The busy label wins, then "Send again" while a request is kept. Otherwise the
                // mode's own label shows.
                b.AddContent(81, _busy ? "Sending…" : _unsent is not null ? "Send again" : go);
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Example: a shift starting at 09:00 viewed at 08:20 passes the start and now to MinutesEarly
    /// and formats the result with Minutes. The opening time comes from the ask's own
    /// CheckInOpensAt, not from the start.
    /// </summary>
    private static RenderFragment TooEarly(ApptAttendanceAskDto ask, DateTime now) => b =>
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "avd-k");
        b.AddAttribute(2, "data-w", "1");
        b.AddAttribute(3, "role", "status");
        b.AddContent(4, "You are ");
        b.AddContent(5, AttendanceFlow.Minutes(AttendanceFlow.MinutesEarly(ask.Start, now)));
        b.AddContent(6, " early. Check-in opens at ");
        b.AddContent(7, RosterView.Clock(ask.CheckInOpensAt));
        b.AddContent(8, ".");
        b.CloseElement();
    };

    /// <summary>
    /// Used for every step that offers no fields. The text comes wholly from
    /// AttendanceFlow.StatusLine.
    /// </summary>
    private static RenderFragment StatusOnly(ApptAttendanceAskDto ask, DateTime now) => b =>
    {
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "avd-k");
        b.AddAttribute(2, "role", "status");
        b.AddContent(3, AttendanceFlow.StatusLine(ask, now));
        b.CloseElement();
    };

    /// <summary>
    /// Warns first when the worker is still checked in to another shift, and asks for a late note
    /// only when LateNoteNeeded holds at this instant. The note's problem is looked up under
    /// "lateNote", the key CheckInProblems is expected to use.
    /// </summary>
    private RenderFragment CheckInFields(ApptAttendanceAskDto ask, DateTime now) => b =>
    {
        if (ask.StillCheckedIn is { } other)
        {
            b.OpenElement(0, "span");
            b.AddAttribute(1, "class", "avd-k");
            b.AddAttribute(2, "data-w", "1");
            b.AddContent(3, "You are still checked in to another shift, ");
            b.AddContent(4, DetailWords.Day(other.Start));
            b.AddContent(5, " ");
            b.AddContent(6, RosterView.Span(other.Start, other.End));
            b.AddContent(7, ". Check out of it on its own shift.");
            b.CloseElement();
        }
        if (AttendanceFlow.LateNoteNeeded(ask, now))
        {
            b.OpenElement(8, "label");
            b.AddAttribute(9, "class", "avd-fl");
            b.AddMarkupContent(10, "<span class=\"avd-k\">You are late. Say why</span>\n                            ");
            b.OpenElement(11, "textarea");
            b.AddAttribute(12, "class", "avd-fin avd-ta");
            b.AddAttribute(13, "maxlength", "2000");
            b.AddAttribute(14, "aria-required", "true");
            // Invalid returns "true" or null, and a null value leaves the attribute out of the
            // rendered markup entirely.
            b.AddAttribute(15, "aria-invalid", Invalid("lateNote"));
            b.AddAttribute(16, "placeholder", "For example, the bus was 10 minutes behind.");
            b.AddAttribute(17, "value", _lateNote);
            // The binder on oninput stores each keystroke, so HoldsTyping and the grammar
            // component see the text as it is typed, not only on blur.
            b.AddAttribute(18, "oninput", EventCallback.Factory.CreateBinder(this, __value => _lateNote = __value, _lateNote));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(19, "\n                        ");
            // DsGrammar is given the same text and the same label as the field above it.
            b.OpenComponent<DsGrammar>(20);
            b.AddComponentParameter(21, "Value", _lateNote);
            b.AddComponentParameter(22, "Label", "You are late. Say why");
            b.CloseComponent();
            b.AddContent(23, Problem("lateNote"));
        }
        b.OpenElement(24, "span");
        b.AddAttribute(25, "class", "avd-k");
        b.AddContent(26, ComputerWords);
        b.CloseElement();
    };

    // Check-out: the state of the shift, the notes still to write, and the
    // questions that must be answered before the worker checks out.
    private RenderFragment CheckOutFields(ApptAttendanceAskDto ask, DateTime now, AttendanceStep step) => b =>
    {
        // In the documents-first case only the status line and the documents panel render, and the
        // method returns before any question.
        var documentsFirst = step == AttendanceStep.DocumentsFirst;
        var early = AttendanceFlow.EarlyNeeded(ask, now);
        // Early and late are exclusive: late is only evaluated when early does not apply, so at
        // most one of the two sections appears.
        var late = !early && AttendanceFlow.LateNeeded(ask, now);
        b.OpenElement(0, "span");
        b.AddAttribute(1, "class", "avd-k");
        b.AddAttribute(2, "role", "status");
        b.AddContent(3, AttendanceFlow.StatusLine(ask, now));
        // Example: checked in at 08:00 and now 10:05 appends " · 2 h 5 min so far". With no InAt,
        // nothing is appended.
        b.AddContent(4, ask.InAt is { } inAt ? " · " + Elapsed(inAt, now) + " so far" : "");
        b.CloseElement();
        if (ask.Documentation != AttendanceDocumentation.NotAsked)
        {
            // Only documents not yet met are listed. If all are met, the panel is skipped even
            // though documentation was asked for.
            var open = ask.Documents.Where(x => !x.Met).ToList();
            if (open.Count > 0)
            {
                b.OpenElement(5, "div");
                b.AddAttribute(6, "class", "avd-fc");
                b.OpenElement(7, "b");
                b.AddContent(8, documentsFirst ? "Your note or journal entry is needed" : "Your note or journal entry");
                b.CloseElement();
                b.AddMarkupContent(9, "\n                            ");
                b.OpenElement(10, "span");
                b.AddAttribute(11, "class", "avd-k");
                // A null value omits data-w, so the warning style applies only when the note must
                // come before check-out.
                b.AddAttribute(12, "data-w", documentsFirst ? "1" : null);
                b.AddContent(13, documentsFirst
                    ? "Write it for this shift before you check out, then come back here."
                    : "You can check out first and write it straight after.");
                b.CloseElement();
                foreach (var need in open)
                {
                    // A document the worker cannot write shows its reason and states that
                    // check-out will not wait for it.
                    if (!need.Writable)
                    {
                        b.OpenElement(14, "span");
                        b.AddAttribute(15, "class", "avd-k");
                        b.AddContent(16, need.ClientName);
                        b.AddContent(17, ": ");
                        b.AddContent(18, need.NotWritableWhy);
                        b.AddContent(19, " Check-out does not wait for it.");
                        b.CloseElement();
                    }
                    else
                    {
                        b.OpenElement(20, "button");
                        b.AddAttribute(21, "type", "button");
                        b.AddAttribute(22, "class", "avd-link");
                        // Pressing the link leaves this drawer for the client's page, built by
                        // DocumentRoute. Nothing typed here is sent first.
                        b.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(
                            this, () => Nav.NavigateTo(DocumentRoute(need))));
                        b.AddContent(24, AttendanceFlow.DocumentLine(need));
                        b.CloseElement();
                        if (need.InsteadWhy is { } instead)
                        {
                            b.OpenElement(25, "span");
                            b.AddAttribute(26, "class", "avd-k");
                            b.AddContent(27, instead);
                            b.CloseElement();
                        }
                    }
                }
                b.CloseElement();
            }
        }
        if (documentsFirst)
        {
            return;
        }
        if (early)
        {
            b.OpenElement(28, "div");
            b.AddAttribute(29, "class", "avd-fc");
            // Each section's id comes from Section, so GoToMissingAsync can scroll to it by the
            // same short name.
            b.AddAttribute(30, "id", Section("early"));
            b.AddMarkupContent(31, "<b>Early check-out</b>\n                            ");
            b.OpenElement(32, "span");
            b.AddAttribute(33, "class", "avd-k");
            b.AddContent(34, "You are checking out before the end of your shift at ");
            b.AddContent(35, RosterView.Clock(ask.End));
            b.AddContent(36, ". Choose a reason and say what happened. Let your manager know too.");
            b.CloseElement();
            b.AddMarkupContent(37, "\n                            ");
            b.OpenElement(38, "label");
            b.AddAttribute(39, "class", "avd-inl");
            b.AddMarkupContent(40, "<span class=\"avd-k\">Reason</span>\n                                ");
            b.OpenElement(41, "select");
            b.AddAttribute(42, "class", "avd-fin avd-grow");
            b.AddAttribute(43, "aria-required", "true");
            b.AddAttribute(44, "aria-invalid", Invalid("reason"));
            // An empty value selects the placeholder option, whose value attribute is present but
            // empty.
            b.AddAttribute(45, "value", _form.Reason ?? "");
            // Text maps the placeholder's empty string to null, so choosing it again clears the
            // reason.
            b.AddAttribute(46, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _form.Reason = Text(e)));
            b.OpenElement(47, "option");
            b.AddAttribute(48, "value");
            b.AddContent(49, "Choose a reason");
            b.CloseElement();
            foreach (var reason in ask.EarlyReasons)
            {
                b.OpenElement(50, "option");
                b.AddAttribute(51, "value", reason);
                b.AddContent(52, AttendanceFlow.ReasonWords(reason));
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(53, "\n                            ");
            b.AddContent(54, Problem("reason"));
            // The pay warning depends on the reason chosen and appears as soon as StaffLeft
            // accepts it.
            if (AttendanceFlow.StaffLeft(_form.Reason))
            {
                b.OpenElement(55, "span");
                b.AddAttribute(56, "class", "avd-k");
                b.AddContent(57, "You are paid up to when you check out. The rest of the shift is not paid.");
                b.CloseElement();
            }
            b.OpenElement(58, "label");
            b.AddAttribute(59, "class", "avd-fl");
            b.OpenElement(60, "span");
            b.AddAttribute(61, "class", "avd-k");
            // The note's label follows the chosen reason, and the grammar component below is given
            // the same label.
            b.AddContent(62, AttendanceFlow.EarlyNoteLabel(_form.Reason));
            b.CloseElement();
            b.AddMarkupContent(63, "\n                                ");
            b.OpenElement(64, "textarea");
            b.AddAttribute(65, "class", "avd-fin avd-ta");
            b.AddAttribute(66, "maxlength", "2000");
            b.AddAttribute(67, "aria-required", "true");
            b.AddAttribute(68, "aria-invalid", Invalid("note"));
            b.AddAttribute(69, "value", _form.Note);
            b.AddAttribute(70, "oninput", EventCallback.Factory.CreateBinder(this, __value => _form.Note = __value, _form.Note));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(71, "\n                            ");
            b.OpenComponent<DsGrammar>(72);
            b.AddComponentParameter(73, "Value", _form.Note);
            b.AddComponentParameter(74, "Label", AttendanceFlow.EarlyNoteLabel(_form.Reason));
            b.CloseComponent();
            b.AddMarkupContent(75, "\n                            ");
            b.AddContent(76, Problem("note"));
            b.CloseElement();
        }
        else if (late)
        {
            // Unlike the early section, the note here is optional: it has no aria-required and no
            // problem key.
            b.OpenElement(77, "div");
            b.AddAttribute(78, "class", "avd-fc");
            b.AddAttribute(79, "id", Section("late"));
            b.AddMarkupContent(80, "<b>Late check-out</b>\n                            ");
            b.OpenElement(81, "span");
            b.AddAttribute(82, "class", "avd-k");
            b.AddContent(83, "You are checking out a while after the end of your shift at ");
            b.AddContent(84, RosterView.Clock(ask.End));
            b.AddContent(85, ". Choose a reason so your manager knows why.");
            b.CloseElement();
            b.AddMarkupContent(86, "\n                            ");
            b.OpenElement(87, "label");
            b.AddAttribute(88, "class", "avd-inl");
            b.AddMarkupContent(89, "<span class=\"avd-k\">Reason</span>\n                                ");
            b.OpenElement(90, "select");
            b.AddAttribute(91, "class", "avd-fin avd-grow");
            b.AddAttribute(92, "aria-required", "true");
            b.AddAttribute(93, "aria-invalid", Invalid("lateReason"));
            b.AddAttribute(94, "value", _form.LateReason ?? "");
            b.AddAttribute(95, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _form.LateReason = Text(e)));
            b.OpenElement(96, "option");
            b.AddAttribute(97, "value");
            b.AddContent(98, "Choose a reason");
            b.CloseElement();
            foreach (var reason in ask.LateReasons)
            {
                b.OpenElement(99, "option");
                b.AddAttribute(100, "value", reason);
                b.AddContent(101, AttendanceFlow.ReasonWords(reason));
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(102, "\n                            ");
            b.AddContent(103, Problem("lateReason"));
            b.AddMarkupContent(104, "\n                            ");
            b.OpenElement(105, "label");
            b.AddAttribute(106, "class", "avd-fl");
            b.AddMarkupContent(107, "<span class=\"avd-k\">Note (optional)</span>\n                                ");
            b.OpenElement(108, "textarea");
            b.AddAttribute(109, "class", "avd-fin avd-ta");
            b.AddAttribute(110, "maxlength", "2000");
            b.AddAttribute(111, "value", _form.Note);
            b.AddAttribute(112, "oninput", EventCallback.Factory.CreateBinder(this, __value => _form.Note = __value, _form.Note));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(113, "\n                            ");
            b.OpenComponent<DsGrammar>(114);
            b.AddComponentParameter(115, "Value", _form.Note);
            b.AddComponentParameter(116, "Label", "Note");
            b.CloseComponent();
            b.CloseElement();
        }
        // Both fragments are added on every check-out render and draw nothing when their question
        // does not apply.
        b.AddContent(117, MissedIn(ask));
        b.AddContent(118, Routines(ask));
        if (ask.ExtraKmOffered)
        {
            b.OpenElement(119, "div");
            b.AddAttribute(120, "class", "avd-fc");
            b.AddAttribute(121, "id", Section("km"));
            b.AddMarkupContent(122, "<b>Extra km</b>\n                            ");
            b.OpenComponent<DsInputCheckbox>(123);
            b.AddComponentParameter(124, "Label", "I drove extra km for the client");
            b.AddComponentParameter(125, "Checked", _form.VehicleUsed);
            b.AddComponentParameter(126, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => _form.VehicleUsed = v));
            b.CloseComponent();
            // Unticking hides the km fields, but whatever was typed stays in _form until a
            // successful send or Back replaces it.
            if (_form.VehicleUsed)
            {
                b.OpenElement(127, "label");
                b.AddAttribute(128, "class", "avd-inl");
                b.AddMarkupContent(129, "<span class=\"avd-k\">Extra km</span>\n                                    ");
                b.OpenElement(130, "input");
                b.AddAttribute(131, "class", "avd-fin");
                b.AddAttribute(132, "inputmode", "decimal");
                b.AddAttribute(133, "maxlength", "8");
                b.AddAttribute(134, "placeholder", "For example, 12.5");
                b.AddAttribute(135, "aria-required", "true");
                b.AddAttribute(136, "aria-invalid", Invalid("km"));
                // The distance stays a string here, limited to eight characters. Turning it into a
                // number is left to AttendanceFlow.
                b.AddAttribute(137, "value", _form.ExtraKm);
                b.AddAttribute(138, "oninput", EventCallback.Factory.CreateBinder(this, __value => _form.ExtraKm = __value, _form.ExtraKm));
                b.SetUpdatesAttributeName("value");
                b.CloseElement();
                b.CloseElement();
                b.AddContent(139, Problem("km"));
                b.OpenElement(140, "label");
                b.AddAttribute(141, "class", "avd-fl");
                b.OpenElement(142, "span");
                b.AddAttribute(143, "class", "avd-k");
                // Whether the km note is required comes from the ask. The label, aria-required and
                // the problem key all follow KmNoteRequired.
                b.AddContent(144, ask.KmNoteRequired
                    ? "What the extra km were for"
                    : "What the extra km were for (optional)");
                b.CloseElement();
                b.AddMarkupContent(145, "\n                                    ");
                b.OpenElement(146, "textarea");
                b.AddAttribute(147, "class", "avd-fin avd-ta");
                b.AddAttribute(148, "maxlength", "500");
                b.AddAttribute(149, "aria-required", ask.KmNoteRequired ? "true" : null);
                b.AddAttribute(150, "aria-invalid", Invalid("kmNote"));
                b.AddAttribute(151, "value", _form.KmNote);
                b.AddAttribute(152, "oninput", EventCallback.Factory.CreateBinder(this, __value => _form.KmNote = __value, _form.KmNote));
                b.SetUpdatesAttributeName("value");
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(153, "\n                                ");
                b.OpenComponent<DsGrammar>(154);
                b.AddComponentParameter(155, "Value", _form.KmNote);
                b.AddComponentParameter(156, "Label", "What the extra km were for");
                b.CloseComponent();
                b.AddContent(157, Problem("kmNote"));
            }
            b.CloseElement();
        }
        if (ask.AskHopCard)
        {
            b.OpenComponent<DsInputCheckbox>(158);
            b.AddComponentParameter(159, "Label", "I used a HOP card");
            b.AddComponentParameter(160, "Checked", _form.HopCard);
            b.AddComponentParameter(161, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => _form.HopCard = v));
            b.CloseComponent();
        }
        if (ask.AskMedicationConfirmed)
        {
            b.OpenComponent<DsInputCheckbox>(162);
            b.AddComponentParameter(163, "Label", "The client took their supervised medication correctly");
            b.AddComponentParameter(164, "Checked", _form.MedicationConfirmed);
            b.AddComponentParameter(165, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => _form.MedicationConfirmed = v));
            b.CloseComponent();
            // Rechecked at each render against the current form, so the note appears and
            // disappears as the checkbox changes.
            if (AttendanceFlow.MedicationNoteNeeded(ask, _form))
            {
                b.OpenElement(166, "label");
                b.AddAttribute(167, "class", "avd-fl");
                b.AddAttribute(168, "id", Section("medication"));
                b.AddMarkupContent(169, "<span class=\"avd-k\">Why the medication was not taken</span>\n                                ");
                b.OpenElement(170, "textarea");
                b.AddAttribute(171, "class", "avd-fin avd-ta");
                b.AddAttribute(172, "maxlength", "2000");
                b.AddAttribute(173, "aria-required", "true");
                b.AddAttribute(174, "aria-invalid", Invalid("medicationNote"));
                b.AddAttribute(175, "value", _form.MedicationNote);
                b.AddAttribute(176, "oninput", EventCallback.Factory.CreateBinder(this, __value => _form.MedicationNote = __value, _form.MedicationNote));
                b.SetUpdatesAttributeName("value");
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(177, "\n                            ");
                b.AddMarkupContent(178, "<span class=\"avd-k\">It goes to the client's notes, and your manager reads it.</span>\n                            ");
                b.OpenComponent<DsGrammar>(179);
                b.AddComponentParameter(180, "Value", _form.MedicationNote);
                b.AddComponentParameter(181, "Label", "Why the medication was not taken");
                b.CloseComponent();
                b.AddContent(182, Problem("medicationNote"));
            }
        }
        b.OpenElement(183, "span");
        b.AddAttribute(184, "class", "avd-k");
        b.AddContent(185, ComputerWords);
        b.CloseElement();
    };

    // Check-out has closed: the worker says when they left instead.
    private RenderFragment LeftFields(ApptAttendanceAskDto ask) => b =>
    {
        // The fixed wording says a team leader checks the time given. The rest of this fragment
        // only gathers the time, a note and any missed check-in answers.
        b.AddMarkupContent(0, "<span class=\"avd-k\" data-w=\"1\" role=\"status\">Check-out has closed. Tell us when you left. Your team leader checks it.</span>\n                    ");
        b.OpenElement(1, "label");
        b.AddAttribute(2, "class", "avd-inl");
        b.AddMarkupContent(3, "<span class=\"avd-k\">I left at</span>\n                        ");
        b.OpenElement(4, "input");
        b.AddAttribute(5, "type", "time");
        b.AddAttribute(6, "class", "avd-fin");
        b.AddAttribute(7, "aria-required", "true");
        // This control is marked from _leftProblem, not from _problems, because LeftAt reports its
        // problem separately.
        b.AddAttribute(8, "aria-invalid", _leftProblem is null ? null : "true");
        b.AddAttribute(9, "value", _leftAt);
        // A plain change handler, not a binder. It stores the string as given and does not clear
        // earlier problems.
        b.AddAttribute(10, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _leftAt = e.Value?.ToString()));
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(11, "\n                    ");
        b.OpenElement(12, "span");
        b.AddAttribute(13, "class", "avd-k");
        b.AddContent(14, "On ");
        b.AddContent(15, DetailWords.Day(ask.Start));
        b.AddContent(16, ", or after midnight for a shift that ran over.");
        b.CloseElement();
        if (_leftProblem is { } problem)
        {
            b.OpenElement(17, "div");
            b.AddAttribute(18, "class", "avd-problem");
            b.AddAttribute(19, "role", "alert");
            b.AddContent(20, problem);
            b.CloseElement();
        }
        b.OpenElement(21, "label");
        b.AddAttribute(22, "class", "avd-fl");
        b.AddMarkupContent(23, "<span class=\"avd-k\">Anything to add (optional)</span>\n                        ");
        b.OpenElement(24, "textarea");
        b.AddAttribute(25, "class", "avd-fin avd-ta");
        b.AddAttribute(26, "maxlength", "2000");
        b.AddAttribute(27, "value", _form.Note);
        b.AddAttribute(28, "oninput", EventCallback.Factory.CreateBinder(this, __value => _form.Note = __value, _form.Note));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(29, "\n                    ");
        b.OpenComponent<DsGrammar>(30);
        b.AddComponentParameter(31, "Value", _form.Note);
        b.AddComponentParameter(32, "Label", "Anything to add");
        b.CloseComponent();
        // The missed check-in questions are asked here too. SendAsync validates them for this step
        // through AddMissedInProblems.
        b.AddContent(33, MissedIn(ask));
    };

    /// <summary>
    /// Sends the step the worker saw: a check-in, a check-out, the time they left, or the tell
    /// sub-form that is open. What is missing is marked and nothing goes; what could not be sent
    /// is kept, with its event id, to be sent again.
    /// </summary>
    private async Task SendAsync(AttendanceStep step)
    {
        // Presses are ignored while a send is running, before the ask has loaded, or without a
        // shift detail.
        if (_busy || _ask is not { } ask || Detail is null) return;
        var now = Now;
        var key = Detail.Card.Key;
        // A kept request skips both validation and rebuilding, so whatever was built before the
        // failure is exactly what goes again, even if the fields have changed since.
        var request = _unsent;
        if (request is null)
        {
            // Problems from each AttendanceFlow call are copied into one dictionary, and a later
            // key overwrites an earlier one.
            var problems = new Dictionary<string, string>(StringComparer.Ordinal);
            ApptAttendanceAnswers? payload = null;
            // Defaults to CheckIn. The tell and check-out branches overwrite it before the request
            // is built.
            var kind = AttendanceKind.CheckIn;
            // Cleared on each fresh attempt, so a time problem from an earlier try cannot block a
            // different step.
            _leftProblem = null;
            if (_tell is { } tell)
            {
                kind = tell;
                foreach (var p in AttendanceFlow.TellProblems(tell, _eta, _tellNote)) problems[p.Key] = p.Value;
                // Taking back a check-in needs one that can be withdrawn. When there is none the
                // payload is null, and the send button is also hidden by TellGo.
                payload = tell == AttendanceKind.WithdrawAttendance
                    ? AttendanceFlow.WithdrawableCheckIn(ask) is { } checkIn ? AttendanceFlow.WithdrawAnswers(checkIn) : null
                    : AttendanceFlow.TellAnswers(tell, _eta, _tellNote, now);
            }
            else if (step == AttendanceStep.CheckIn)
            {
                foreach (var p in AttendanceFlow.CheckInProblems(ask, _lateNote, now)) problems[p.Key] = p.Value;
                payload = AttendanceFlow.CheckInAnswers(ask, _lateNote, now);
            }
            else if (step is AttendanceStep.CheckOut or AttendanceStep.DocumentsFirst)
            {
                kind = AttendanceKind.CheckOut;
                foreach (var p in AttendanceFlow.CheckOutProblems(ask, _form, now)) problems[p.Key] = p.Value;
                payload = AttendanceFlow.CheckOutAnswers(ask, _form, now);
            }
            else if (step == AttendanceStep.TellWhenLeft)
            {
                kind = AttendanceKind.CheckOut;
                // LeftAt works from the shift's start, the check-in time if any, the typed text
                // and now, and returns either a time or a problem.
                var (at, problem) = AttendanceFlow.LeftAt(Detail.Card.Start, ask.InAt, _leftAt, now);
                _leftProblem = problem;
                AttendanceFlow.AddMissedInProblems(ask, _form.MissedIn, problems);
                // Whitespace-only notes are sent as null, and other notes are trimmed.
                payload = AttendanceFlow.WithMissedIn(ask, _form.MissedIn, new ApptAttendanceAnswers
                {
                    LeftAt = at,
                    Note = string.IsNullOrWhiteSpace(_form.Note) ? null : _form.Note.Trim(),
                });
            }
            else return;
            // Assigned even when empty, so marks from an earlier refused press disappear once the
            // answers are complete.
            _problems = problems;
            if (problems.Count > 0 || _leftProblem is not null)
            {
                // Marking the press as tried changes the hints to problems before scrolling to the
                // first section that FirstMissingSection names.
                _tried = true;
                await GoToMissingAsync(AttendanceFlow.FirstMissingSection(ask, problems));
                return;
            }
            // The request is built once here and reused unchanged by any retry.
            request = AttendanceFlow.ComputerTap(kind, key, payload);
        }

        // The render requested here shows "Sending…" before the await, since the handler's own
        // re-render comes only after it completes.
        _busy = true;
        _sendFailure = null;
        StateHasChanged();
        // Api.RecordAttendanceAsync is passed to AttendanceFlow.SendAsync, which returns an
        // outcome holding either Result, or Failure together with Again.
        var outcome = await AttendanceFlow.SendAsync<ApptAttendanceRequest, ApptAttendanceResultDto>(Api.RecordAttendanceAsync, request);
        _busy = false;
        if (outcome.Result is { } result)
        {
            // Success clears every answer, the tell form and the kept request, so the panel starts
            // clean for the shift's new state.
            _unsent = null;
            _tell = null;
            _eta = null;
            _tellNote = _lateNote = _leftAt = null;
            _tried = false;
            _form = new AttendanceFlow.CheckOutForm();
            _problems = new Dictionary<string, string>();
            // The new state is shown through OnChanged after the detail is read again.
            await LandedAsync(result);
            return;
        }
        // A failure worth trying again keeps the request, so its event id stays the same.
        var failure = outcome.Failure!;
        // A refusal message from AttendanceFlow is preferred, and the exception's user message is
        // the fallback.
        _sendFailure = AttendanceFlow.RefusalWords(failure) ?? failure.ToUserMessage();
        // When a retry is not worthwhile, the request is dropped, and the next press validates and
        // builds a new one from the fields.
        _unsent = outcome.Again ? request : null;
        // Focus returns to the send button, or to the heading if no button was captured.
        _focus = true;
    }

    /// <summary>
    /// Uses the visit key from the result, or the card's key when the result carries none. Any
    /// exception while reading again passes on the detail already held, so OnChanged is always
    /// raised.
    /// </summary>
    private async Task LandedAsync(ApptAttendanceResultDto result)
    {
        // The detail is read again; if that fails, the one held is passed on.
        var key = string.IsNullOrEmpty(result.Visit.Key) ? Detail.Card.Key : result.Visit.Key;
        ApptShiftDetailDto updated;
        try
        {
            updated = await Api.GetApptShiftAsync(key);
        }
        catch (Exception)
        {
            updated = Detail;
        }
        await OnChanged.InvokeAsync(updated);
    }

    /// <summary>
    /// Ignored while sending. Outside a tell form, Back clears the late note and the check-out
    /// answers before OnBack lets the parent close or move.
    /// </summary>
    private Task BackAsync()
    {
        if (_busy)
        {
            return Task.CompletedTask;
        }
        // Inside a tell sub-form, Back returns to the check buttons rather than
        // closing the drawer, so a navigation does not discard a question that
        // was never sent.
        if (_tell is { } asked && _unsent is null)
        {
            _tell = null;
            _eta = null;
            _tellNote = null;
            _problems = new Dictionary<string, string>();
            _focus = true;
            return Task.CompletedTask;
        }
        _lateNote = null;
        _form = new AttendanceFlow.CheckOutForm();
        return OnBack.InvokeAsync();
    }

    private Task KeyAsync(KeyboardEventArgs e) => e.Key == "Escape" ? BackAsync() : Task.CompletedTask;

    /// <summary>
    /// Example: "" becomes null and "12" stays "12". Whitespace is not trimmed.
    /// </summary>
    private static string? Text(ChangeEventArgs e)
    {
        var value = e.Value?.ToString();
        return value is { Length: > 0 } ? value : null;
    }

    private string? Invalid(string key) => _problems.ContainsKey(key) ? "true" : null;

    // Shown under the control it is about, in reading order.
    private RenderFragment? Problem(string key)
    {
        if (!_problems.TryGetValue(key, out var words))
        {
            return null;
        }
        return b =>
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "avd-problem");
            b.AddAttribute(2, "role", "alert");
            b.AddContent(3, words);
            b.CloseElement();
            b.AddMarkupContent(4, "\n");
        };
    }

    /// <summary>
    /// Minutes are truncated and negatives become 0. Example: 125 minutes gives "2 h 5 min", and 59
    /// gives "59 min".
    /// </summary>
    private static string Elapsed(DateTime inAt, DateTime now)
    {
        var total = Math.Max(0, (int)(now - inAt).TotalMinutes);
        if (total >= 60)
        {
            return (total / 60).ToString(CultureInfo.InvariantCulture) + " h "
                + (total % 60).ToString(CultureInfo.InvariantCulture) + " min";
        }
        return total.ToString(CultureInfo.InvariantCulture) + " min";
    }

    /// <summary>
    /// Refused while sending or while a request is kept, so a pending retry cannot be replaced by a
    /// different answer.
    /// </summary>
    private void StartTell(AttendanceKind kind)
    {
        if (_busy || _unsent is not null)
        {
            return;
        }
        _tell = kind;
        _eta = null;
        _tellNote = null;
        _sendFailure = null;
        _problems = new Dictionary<string, string>();
        _focus = true;
    }

    // What the send button says in each tell sub-form.
    private static string? TellGo(ApptAttendanceAskDto ask, AttendanceKind tell) => tell switch
    {
        AttendanceKind.Late => "Send",
        AttendanceKind.CannotComeToWork => "I cannot come",
        AttendanceKind.WithdrawAttendance => AttendanceFlow.WithdrawableCheckIn(ask) is null
            ? null
            : "Take back my check-in",
        _ => null,
    };

    /// <summary>
    /// Each link appears only when AttendanceFlow offers it at this instant. If none apply, nothing
    /// renders, not even the wrapper.
    /// </summary>
    private RenderFragment OtherWays(ApptAttendanceAskDto ask, DateTime now) => b =>
    {
        var running = AttendanceFlow.OffersRunningLate(ask, now);
        var cannot = AttendanceFlow.OffersLateAndCannot(ask, now);
        var checkIn = AttendanceFlow.WithdrawableCheckIn(ask) is not null;
        if (!running && !cannot && !checkIn)
        {
            return;
        }
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "avd-inl");
        if (running)
        {
            b.OpenElement(2, "button");
            b.AddAttribute(3, "type", "button");
            b.AddAttribute(4, "class", "avd-link");
            b.AddAttribute(5, "aria-disabled", Busy);
            b.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, () => StartTell(AttendanceKind.Late)));
            b.AddMarkupContent(7, "I am running late…");
            b.CloseElement();
        }
        if (cannot)
        {
            b.OpenElement(8, "button");
            b.AddAttribute(9, "type", "button");
            b.AddAttribute(10, "class", "avd-link");
            b.AddAttribute(11, "aria-disabled", Busy);
            b.AddAttribute(12, "onclick", EventCallback.Factory.Create(
                this, () => StartTell(AttendanceKind.CannotComeToWork)));
            b.AddMarkupContent(13, "I cannot come…");
            b.CloseElement();
        }
        if (checkIn)
        {
            b.OpenElement(14, "button");
            b.AddAttribute(15, "type", "button");
            b.AddAttribute(16, "class", "avd-link");
            b.AddAttribute(17, "aria-disabled", Busy);
            b.AddAttribute(18, "onclick", EventCallback.Factory.Create(
                this, () => StartTell(AttendanceKind.WithdrawAttendance)));
            b.AddMarkupContent(19, "I checked in to the wrong shift…");
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>
    /// Withdraw shows only a statement and returns, so it has no note field. Running late asks for
    /// an ETA, and cannot come shows fixed sentences. The shared note is checked under the key
    /// "reason".
    /// </summary>
    private RenderFragment TellForm(ApptAttendanceAskDto ask, AttendanceKind tell) => b =>
    {
        if (tell == AttendanceKind.WithdrawAttendance)
        {
            if (AttendanceFlow.WithdrawableCheckIn(ask) is { } withdrawable)
            {
                b.OpenElement(0, "span");
                b.AddAttribute(1, "class", "avd-k");
                b.AddAttribute(2, "data-w", "1");
                b.AddAttribute(3, "role", "status");
                b.AddContent(4, AttendanceFlow.WithdrawWords(withdrawable));
                b.CloseElement();
            }
            else
            {
                b.AddMarkupContent(20, "<span class=\"avd-k\" role=\"status\">There is no check-in on this shift to take back.</span>");
            }
            return;
        }
        else if (tell == AttendanceKind.Late)
        {
            b.OpenElement(0, "label");
            b.AddAttribute(1, "class", "avd-inl");
            b.AddMarkupContent(2, "<span class=\"avd-k\">How late will you be?</span>\n                ");
            b.OpenElement(3, "select");
            b.AddAttribute(4, "class", "avd-fin avd-grow");
            b.AddAttribute(5, "aria-required", "true");
            b.AddAttribute(6, "aria-invalid", Invalid("eta"));
            // Written with the invariant culture so it matches the option values built the same
            // way below.
            b.AddAttribute(7, "value", _eta?.ToString(CultureInfo.InvariantCulture) ?? "");
            b.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickEta));
            b.OpenElement(9, "option");
            b.AddAttribute(10, "value");
            b.AddContent(11, "Choose");
            b.CloseElement();
            foreach (var minutes in AttendanceFlow.EtaChoices)
            {
                b.OpenElement(12, "option");
                b.AddAttribute(13, "value", minutes.ToString(CultureInfo.InvariantCulture));
                b.AddContent(14, AttendanceFlow.EtaWords(minutes));
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
            b.AddContent(15, Problem("eta"));
            if (_eta is { } asked)
            {
                b.OpenElement(16, "span");
                b.AddAttribute(17, "class", "avd-k");
                b.AddContent(18, "You expect to arrive at ");
                // Example: viewed at 08:50 with 15 chosen, this shows 09:05. It uses Now at render
                // time, so the time moves on as the panel re-renders.
                b.AddContent(19, RosterView.Clock(Now.AddMinutes(asked)));
                b.AddContent(20, ".");
                b.CloseElement();
            }
        }
        else
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "avd-fc");
            b.OpenElement(2, "b");
            // The first sentence is the heading and the rest follow as plain lines.
            b.AddContent(3, AttendanceFlow.CannotComeWords[0]);
            b.CloseElement();
            foreach (var sentence in AttendanceFlow.CannotComeWords.Skip(1))
            {
                b.OpenElement(4, "span");
                b.AddAttribute(5, "class", "avd-k");
                b.AddContent(6, sentence);
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.OpenElement(21, "label");
        b.AddAttribute(22, "class", "avd-fl");
        b.OpenElement(23, "span");
        b.AddAttribute(24, "class", "avd-k");
        b.AddContent(25, tell == AttendanceKind.CannotComeToWork
            ? "Why you cannot come"
            : "Anything to add (optional)");
        b.CloseElement();
        b.AddMarkupContent(26, "\n            ");
        b.OpenElement(27, "textarea");
        b.AddAttribute(28, "class", "avd-fin avd-ta");
        b.AddAttribute(29, "maxlength", "2000");
        b.AddAttribute(30, "aria-required", tell == AttendanceKind.CannotComeToWork ? "true" : null);
        b.AddAttribute(31, "aria-invalid", Invalid("reason"));
        b.AddAttribute(32, "value", _tellNote);
        b.AddAttribute(33, "oninput", EventCallback.Factory.CreateBinder(this, __value => _tellNote = __value, _tellNote));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(34, "\n        ");
        b.OpenComponent<DsGrammar>(35);
        b.AddComponentParameter(36, "Value", _tellNote);
        b.AddComponentParameter(37, "Label", tell == AttendanceKind.CannotComeToWork
            ? "Why you cannot come"
            : "Anything to add");
        b.CloseComponent();
        b.AddContent(38, Problem("reason"));
        b.OpenElement(39, "span");
        b.AddAttribute(40, "class", "avd-k");
        b.AddContent(41, AttendanceFlow.TellWords(ask, tell));
        b.CloseElement();
    };

    /// <summary>
    /// Parsed with the invariant culture to match the option values. Text that does not parse,
    /// including the placeholder, sets null, and any pick clears the shown problems.
    /// </summary>
    private void PickEta(ChangeEventArgs e)
    {
        _eta = int.TryParse(Text(e), NumberStyles.Integer, CultureInfo.InvariantCulture, out var minutes)
            ? minutes
            : null;
        _problems = new Dictionary<string, string>();
    }

    // One panel per routine, with what to do beside it and why it must be
    // answered before the worker checks out.
    private RenderFragment Routines(ApptAttendanceAskDto ask) => b =>
    {
        if (ask.Routines.Count == 0)
        {
            return;
        }
        var clients = ask.Routines.Select(r => r.ClientId).Distinct().Count();
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "avd-fc");
        b.AddMarkupContent(2, "<b>Routines</b>\n            ");
        b.AddMarkupContent(3, "<span class=\"avd-k\">Say whether each routine was done this shift. If one was not done, choose why.</span>");
        foreach (var routine in AttendanceFlow.RoutinesAsked(ask))
        {
            var key = AttendanceFlow.RoutineKey(routine);
            // The answer object is changed directly by the select and text handlers below.
            var answer = _form.Routines.Of(routine);
            // Choosing Other as the reason makes the note required and changes its label to "Say
            // why".
            var asksReason = answer.Reason == RoutineNotDoneReason.Other;
            var done = answer.Outcome == RoutineOutcome.Done;
            var missing = AttendanceFlow.RoutineMissing(routine, answer);
            b.OpenElement(4, "div");
            b.AddAttribute(5, "class", "avd-fc");
            b.AddAttribute(6, "id", Section(key));
            b.AddAttribute(7, "data-done", done ? "1" : null);
            // The marker the sentence names lands after a rejected press,
            // not before: a first-time visitor has touched nothing yet.
            b.AddAttribute(8, "data-miss", missing && _tried ? "1" : null);
            b.OpenElement(9, "b");
            b.AddContent(10, clients > 1 ? routine.ClientName + ": " + routine.Name : routine.Name);
            b.CloseElement();
            // A done routine says so; a missing answer says what is still needed.
            if (done)
            {
                b.AddMarkupContent(11, "<span class=\"avd-k\">Done</span>");
            }
            else if (missing)
            {
                b.OpenElement(12, "span");
                b.AddAttribute(13, "class", "avd-k");
                // Before a refused press the hint uses the warning marker; after it, the error
                // marker.
                b.AddAttribute(14, "data-w", _tried ? null : "1");
                b.AddAttribute(15, "data-e", _tried ? "1" : null);
                b.AddContent(16, answer.Outcome is null ? "To answer" : "Reason needed");
                b.CloseElement();
            }
            b.OpenElement(17, "span");
            b.AddAttribute(18, "class", "avd-k");
            b.AddContent(19, string.IsNullOrEmpty(routine.PriorityWords)
                ? null : routine.PriorityWords + " · ");
            b.AddContent(20, routine.WindowWords);
            b.AddContent(21, routine.Required ? null : " · optional");
            b.CloseElement();
            if (routine.SupportNeed is { } support)
            {
                b.OpenElement(22, "span");
                b.AddAttribute(23, "class", "avd-k");
                b.AddContent(24, "For the support need: ");
                b.AddContent(25, support);
                b.CloseElement();
            }
            if (routine.Instructions is { } instructions)
            {
                b.OpenElement(26, "span");
                b.AddAttribute(27, "class", "avd-k");
                b.AddContent(28, instructions);
                b.CloseElement();
            }
            if (routine.Safeguards is { } safeguards)
            {
                b.OpenElement(29, "span");
                b.AddAttribute(30, "class", "avd-k");
                b.AddAttribute(31, "data-w", "1");
                b.AddContent(32, "Safeguards: ");
                b.AddContent(33, safeguards);
                b.CloseElement();
            }
            b.OpenElement(34, "label");
            b.AddAttribute(35, "class", "avd-inl");
            b.AddMarkupContent(36, "<span class=\"avd-k\">Done?</span>\n                        ");
            b.OpenElement(37, "select");
            b.AddAttribute(38, "class", "avd-fin avd-grow");
            b.AddAttribute(39, "aria-required", routine.Required ? "true" : null);
            b.AddAttribute(40, "aria-invalid", Invalid(key));
            b.AddAttribute(41, "value", answer.Outcome is { } chosen ? ((int)chosen).ToString(CultureInfo.InvariantCulture) : "");
            b.AddAttribute(42, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => PickMissed(() =>
            {
                // Only a value that parses and names a defined RoutineOutcome is kept. Anything
                // else, including the placeholder, clears the outcome.
                answer.Outcome = int.TryParse(Text(e), out var raw)
                    && Enum.IsDefined(typeof(RoutineOutcome), (byte)raw)
                    ? (RoutineOutcome)(byte)raw : null;
            })));
            b.OpenElement(43, "option");
            b.AddAttribute(44, "value");
            b.AddContent(45, "Choose done or not done");
            b.CloseElement();
            b.AddMarkupContent(46, "\n                            ");
            b.OpenElement(47, "option");
            b.AddAttribute(48, "value", ((int)RoutineOutcome.Done).ToString(CultureInfo.InvariantCulture));
            b.AddContent(49, "Done");
            b.CloseElement();
            b.AddMarkupContent(50, "\n                            ");
            b.OpenElement(51, "option");
            b.AddAttribute(52, "value", ((int)RoutineOutcome.NotDone).ToString(CultureInfo.InvariantCulture));
            b.AddContent(53, "Not done");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            // The reason select and note appear only for NotDone, so a routine marked Done never
            // asks for them.
            if (answer.Outcome == RoutineOutcome.NotDone)
            {
                b.OpenElement(54, "label");
                b.AddAttribute(55, "class", "avd-inl");
                b.AddMarkupContent(56, "<span class=\"avd-k\">Why it was not done</span>\n                            ");
                b.OpenElement(57, "select");
                b.AddAttribute(58, "class", "avd-fin avd-grow");
                b.AddAttribute(59, "aria-required", "true");
                b.AddAttribute(60, "aria-invalid", Invalid(key));
                b.AddAttribute(61, "value", answer.Reason is { } why ? ((int)why).ToString(CultureInfo.InvariantCulture) : "");
                b.AddAttribute(62, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => PickMissed(() =>
                {
                    answer.Reason = int.TryParse(Text(e), out var raw)
                        && Enum.IsDefined(typeof(RoutineNotDoneReason), (byte)raw)
                        ? (RoutineNotDoneReason)(byte)raw : null;
                })));
                b.OpenElement(63, "option");
                b.AddAttribute(64, "value");
                b.AddContent(65, "Choose a reason");
                b.CloseElement();
                // The ask supplies each reason's value and words, so the options come from the
                // server.
                foreach (var value in ask.RoutineReasons)
                {
                    b.OpenElement(66, "option");
                    b.AddAttribute(67, "value", ((int)value.Value).ToString(CultureInfo.InvariantCulture));
                    b.AddContent(68, value.Words);
                    b.CloseElement();
                }
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(69, "\n                        ");
                b.OpenElement(70, "label");
                b.AddAttribute(71, "class", "avd-fl");
                b.OpenElement(72, "span");
                b.AddAttribute(73, "class", "avd-k");
                b.AddContent(74, asksReason ? "Say why" : "Anything to add (optional)");
                b.CloseElement();
                b.AddMarkupContent(75, "\n                            ");
                b.OpenElement(76, "textarea");
                b.AddAttribute(77, "class", "avd-fin avd-ta");
                b.AddAttribute(78, "maxlength", "2000");
                b.AddAttribute(79, "aria-required", asksReason ? "true" : null);
                b.AddAttribute(80, "value", answer.Note);
                b.AddAttribute(81, "oninput", EventCallback.Factory.CreateBinder(this, value => answer.Note = value, answer.Note));
                b.SetUpdatesAttributeName("value");
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(82, "\n                        ");
                b.OpenComponent<DsGrammar>(83);
                b.AddComponentParameter(84, "Value", answer.Note);
                b.AddComponentParameter(85, "Label", asksReason ? "Say why" : "Anything to add");
                b.CloseComponent();
            }
            // One problem slot per routine, keyed by RoutineKey like the section id and
            // aria-invalid.
            b.AddContent(86, Problem(key));
            b.CloseElement();
        }
        // Routines already done by someone else are named here.
        foreach (var routine in ask.Routines.Where(x => x.DoneBy is not null))
        {
            b.OpenElement(87, "span");
            b.AddAttribute(88, "class", "avd-k");
            b.AddContent(89, routine.Name);
            b.AddContent(90, ": already done by ");
            b.AddContent(91, routine.DoneBy);
            b.AddContent(92, ".");
            b.CloseElement();
        }
        b.CloseElement();
    };

    // The missed check-in questions, shown only when this shift needs them.
    private RenderFragment MissedIn(ApptAttendanceAskDto ask) => b =>
    {
        // MissedIn holds the reason, whether someone was told, who was told, and a note.
        // MissedInOther makes the note required.
        if (!AttendanceFlow.MissedInNeeded(ask))
        {
            return;
        }
        var missed = _form.MissedIn;
        var other = AttendanceFlow.MissedInOther(missed);
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "avd-fc");
        b.AddAttribute(2, "id", Section("missed"));
        b.AddMarkupContent(3, "<b>You did not check in</b>\n            ");
        b.AddMarkupContent(4, "<span class=\"avd-k\">Say why, and whether you told your manager or the office. Your team leader reads it.</span>\n            ");
        b.OpenElement(5, "label");
        b.AddAttribute(6, "class", "avd-inl");
        b.AddMarkupContent(7, "<span class=\"avd-k\">Why you did not check in</span>\n                ");
        b.OpenElement(8, "select");
        b.AddAttribute(9, "class", "avd-fin avd-grow");
        b.AddAttribute(10, "aria-required", "true");
        b.AddAttribute(11, "aria-invalid", Invalid("missedReason"));
        b.AddAttribute(12, "value", missed.Reason ?? "");
        b.AddAttribute(13, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => PickMissed(() => missed.Reason = Text(e))));
        b.OpenElement(14, "option");
        b.AddAttribute(15, "value");
        b.AddContent(16, "Choose a reason");
        b.CloseElement();
        foreach (var reason in ask.MissedInReasons)
        {
            b.OpenElement(17, "option");
            b.AddAttribute(18, "value", reason);
            b.AddContent(19, AttendanceFlow.ReasonWords(reason));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(20, "\n            ");
        b.AddContent(21, Problem("missedReason"));
        b.AddMarkupContent(22, "\n            ");
        b.OpenElement(23, "label");
        b.AddAttribute(24, "class", "avd-inl");
        b.AddMarkupContent(25, "<span class=\"avd-k\">Did you tell your manager or the office?</span>\n                ");
        b.OpenElement(26, "select");
        b.AddAttribute(27, "class", "avd-fin avd-grow");
        b.AddAttribute(28, "aria-required", "true");
        b.AddAttribute(29, "aria-invalid", Invalid("missedTold"));
        // The tri-state Told maps to "yes", "no" or the empty placeholder value.
        b.AddAttribute(30, "value", missed.Told is { } told ? (told ? "yes" : "no") : "");
        b.AddAttribute(31, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            e => PickMissed(() => missed.Told = Told(Text(e)))));
        b.OpenElement(32, "option");
        b.AddAttribute(33, "value");
        b.AddContent(34, "Choose yes or no");
        b.CloseElement();
        b.AddMarkupContent(35, "\n                    ");
        b.OpenElement(36, "option");
        b.AddAttribute(37, "value", "yes");
        b.AddContent(38, "Yes");
        b.CloseElement();
        b.AddMarkupContent(39, "\n                    ");
        b.OpenElement(40, "option");
        b.AddAttribute(41, "value", "no");
        b.AddContent(42, "No");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(43, "\n            ");
        b.AddContent(44, Problem("missedTold"));
        // The question of who was spoken to appears only after Yes. A name typed before switching
        // to No stays in MissedIn.Who.
        if (missed.Told == true)
        {
            b.OpenElement(45, "label");
            b.AddAttribute(46, "class", "avd-inl");
            b.AddMarkupContent(47, "<span class=\"avd-k\">Who did you speak to?</span>\n                    ");
            b.OpenElement(48, "input");
            b.AddAttribute(49, "class", "avd-fin avd-grow");
            b.AddAttribute(50, "maxlength", "200");
            b.AddAttribute(51, "placeholder", "Their name, or the office");
            b.AddAttribute(52, "aria-required", "true");
            b.AddAttribute(53, "aria-invalid", Invalid("missedWho"));
            b.AddAttribute(54, "value", missed.Who);
            b.AddAttribute(55, "oninput", EventCallback.Factory.CreateBinder(this, __value => missed.Who = __value, missed.Who));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.AddContent(56, Problem("missedWho"));
        }
        b.OpenElement(57, "label");
        b.AddAttribute(58, "class", "avd-fl");
        b.OpenElement(59, "span");
        b.AddAttribute(60, "class", "avd-k");
        b.AddContent(61, other ? "What happened" : "Anything to add (optional)");
        b.CloseElement();
        b.AddMarkupContent(62, "\n                ");
        b.OpenElement(63, "textarea");
        b.AddAttribute(64, "class", "avd-fin avd-ta");
        b.AddAttribute(65, "maxlength", "2000");
        b.AddAttribute(66, "aria-required", other ? "true" : null);
        b.AddAttribute(67, "aria-invalid", Invalid("missedNote"));
        b.AddAttribute(68, "value", missed.Note);
        b.AddAttribute(69, "oninput", EventCallback.Factory.CreateBinder(this, __value => missed.Note = __value, missed.Note));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(70, "\n            ");
        b.OpenComponent<DsGrammar>(71);
        b.AddComponentParameter(72, "Value", missed.Note);
        b.AddComponentParameter(73, "Label", other ? "What happened" : "Anything to add");
        b.CloseComponent();
        b.AddMarkupContent(74, "\n            ");
        b.AddContent(75, Problem("missedNote"));
        b.CloseElement();
    };

    // Any changed answer clears the problems shown, so the check starts again.
    private void PickMissed(Action pick)
    {
        // Used by the routine selects as well as the missed check-in ones. It clears every shown
        // problem, not only the one for the changed field, and leaves _tried as it is.
        pick();
        _problems = new Dictionary<string, string>();
    }

    /// <summary>
    /// Any text other than "yes" or "no", including null from the placeholder, gives null.
    /// </summary>
    private static bool? Told(string? value) => value switch
    {
        "yes" => true,
        "no" => false,
        _ => null,
    };

    /// <summary>
    /// Example: a client with id 42 gets "/people/42?tab=notes" unless the need is Journal, which
    /// opens the plan tab with a new journal entry.
    /// </summary>
    private static string DocumentRoute(ApptDocumentNeedDto need) => need.Needs switch
    {
        AttendanceDocumentNeed.Journal
            => "/people/" + need.ClientId.ToString(CultureInfo.InvariantCulture) + "?tab=plan&open=journal:new",
        _ => "/people/" + need.ClientId.ToString(CultureInfo.InvariantCulture) + "?tab=notes",
    };

    /// <summary>
    /// Editors receives the typing tracker in OnInitializedAsync, Js loads the scroll module, Nav
    /// follows document links, and Api loads asks, records attendance and reads shifts.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private Microsoft.AspNetCore.Components.NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Holds every check-out answer, including the missed check-in and routine answers. It is
    /// replaced by a new instance after a successful send and on Back.
    /// </summary>
    private AttendanceFlow.CheckOutForm _form = new();
    /// <summary>
    /// LoadAsync dereferences this with "!", and SendAsync returns early without it.
    /// </summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto? Detail { get; set; }
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>
    /// Its Closed value is handed to Editors.Track. When there is no cascading lifetime, default is
    /// passed.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Colons become hyphens, so a section named "x:y" gets the id "avd-chk-…-x-y".
    /// </summary>
    private string Section(string section) => _headId + "-" + section.Replace(':', '-');

    // Scrolls to the first part that still needs an answer.
    private async Task GoToMissingAsync(string? section)
    {
        if (section is null)
        {
            return;
        }
        StateHasChanged();
        try
        {
            // The module is imported once and then reused from _js.
            _js ??= await Js.InvokeAsync<IJSObjectReference>(
                "import", "./_content/EvtaRel.UI/roster-drawer.js");
            await _js.InvokeVoidAsync("toMissing", Section(section));
        }
        catch (JSDisconnectedException)
        {
        }
        catch (JSException)
        {
        }
    }

    // The server's clock, carried forward by the time since it was read,
    // rather than the time the worker's device shows.
    private DateTime Now => _ask is null ? Raldalio.Core.Time.NzClock.Now : AttendanceFlow.ServerNow(_ask, DateTime.UtcNow - _readAtUtc);

    /// <summary>
    /// Gives the aria-disabled value: "true" while sending, otherwise null so the attribute is left
    /// out.
    /// </summary>
    private string? Busy => _busy ? "true" : null;

    // Text the worker has typed and not yet sent. An answer chosen in a select
    // is not counted: it was made with a control meant to be picked from, and
    // holding it would block navigation the moment a reason is selected.
    private bool HoldsTyping => !string.IsNullOrWhiteSpace(_lateNote)
        || !string.IsNullOrWhiteSpace(_form.Note)
        || !string.IsNullOrWhiteSpace(_form.KmNote)
        || !string.IsNullOrWhiteSpace(_tellNote)
        || !string.IsNullOrWhiteSpace(_form.MissedIn.Note)
        || !string.IsNullOrWhiteSpace(_form.MissedIn.Who)
        || !string.IsNullOrWhiteSpace(_form.MedicationNote)
        || _form.Routines.Answers.Values.Any(a => !string.IsNullOrWhiteSpace(a.Note));

    // The heading names the answer being given; the tell sub-forms name what
    // is asked.
    private string Title => _tell switch
    {
        AttendanceKind.Late => "Running late",
        AttendanceKind.CannotComeToWork => "Cannot come",
        AttendanceKind.WithdrawAttendance => "The wrong shift",
        _ => StepTitle
    };

    /// <summary>
    /// Before the ask loads, a general title is used. AwaitingBrowser shares the "Check out" title
    /// although it shows only the status line.
    /// </summary>
    private string StepTitle => _ask is null ? "Your check-in and check-out" : AttendanceFlow.StepOf(_ask, Now) switch
    {
        AttendanceStep.BeforeWindow or AttendanceStep.CheckIn => "Check in",
        AttendanceStep.CheckOut or AttendanceStep.DocumentsFirst or AttendanceStep.AwaitingBrowser => "Check out",
        AttendanceStep.TellWhenLeft => "Tell us when you left",
        _ => "Your check-in and check-out"
    };

    // What the main action says, where the mode has one.
    private static string? Go(AttendanceStep step) => step switch
    {
        AttendanceStep.CheckIn => "Check in",
        AttendanceStep.CheckOut => "Check out",
        AttendanceStep.TellWhenLeft => "Send",
        _ => null,
    };

    /// <summary>
    /// The tracker is registered before loading, and its callback is read later by the registry, so
    /// it reflects typing at whatever moment it is asked.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _tracked = Editors.Track(() => HoldsTyping ? "Check-in or check-out" : null, Lifetime?.Closed ?? default);
        await LoadAsync();
    }

    /// <summary>
    /// Releases the typing tracker and starts the module disposal without awaiting it, since
    /// Dispose is synchronous.
    /// </summary>
    public void Dispose()
    {
        _tracked?.Dispose();
        if (_js is { } js)
        {
            _ = DisposeJsAsync(js);
        }
    }

    /// <summary>
    /// A disconnected circuit during disposal is ignored, because the module has gone with it.
    /// </summary>
    private static async Task DisposeJsAsync(IJSObjectReference js)
    {
        try
        {
            await js.DisposeAsync();
        }
        catch (JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// Clears both messages, then sets exactly one outcome. A successful load also requests focus.
    /// A load that fails leaves any earlier _ask in place, but the failure state is drawn first.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = _closed = null;
        try
        {
            _ask = await Api.GetAttendanceAskAsync(Detail!.Card.Key);
            // Recorded right after the reply arrives, so Now's elapsed-time adjustment starts from
            // the same moment.
            _readAtUtc = DateTime.UtcNow;
            _focus = true;
        }
        catch (Exception exception) when (AttendanceFlow.RefusalWords(exception) is { } refusal)
        {
            // The API's own answer about this shift.
            _closed = refusal;
            _focus = true;
        }
        catch (Exception exception)
        {
            _failure = exception.ToUserMessage();
        }
    }

    /// <summary>
    /// Runs only when _focus was set, and clears it first so focus moves once per request. Any
    /// error while focusing, such as an element that has left the page, is ignored.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_focus)
        {
            return;
        }
        _focus = false;
        try
        {
            if (_go.Context is not null)
            {
                await _go.FocusAsync();
            }
            else
            {
                await _head.FocusAsync();
            }
        }
        catch
        {
        }
    }
}

/*
 * Shows one form record and carries every change made to it back to the server. OnInitializedAsync
 * reads the record, and Show keeps three copies of its answers: what is typed now, what the server
 * last accepted, and what was loaded. The loaded copy goes out with every write so the server can
 * tell whether someone else changed the form meanwhile. Typing arrives through OnChanged, bar
 * buttons through RunAsync and panel commits through CommitAsync, and most of these end in
 * MoveAsync, which reads the returned record back in. Unsaved typing is mirrored to a copy kept on
 * this computer, written on leaving and taken up again on the next open.
 */
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Forms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Phone;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Manager;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using CoreTime = Raldalio.Core.Time;

namespace EvtaRel.UI.Forms;

/// <summary>
/// One form, read and worked from wherever it was opened.
/// Back returns to that place.
/// </summary>
public class FormRecordView : ComponentBase, IDisposable
{
    /// <summary>
    /// The name of the cascading value the render wraps around everything. A descendant that asks
    /// for a Func&lt;Task&gt; under this name receives RefreshTimelineAsync. IsFixed is set, so the
    /// value is handed down once and is not watched for changes.
    /// </summary>
    public const string TimelineMovedName = "FormTimelineMoved";
    public const string SaveFirstWords = "Save the form to see the shifts for the type and dates as you have changed them.";

    /// <summary>
    /// Every server call here uses this value. OnInitializedAsync reads the record once per
    /// instance, so a new Id given to the same instance does not load anything by itself.
    /// ReloadAsync and the later moves do use the new value.
    /// </summary>
    [Parameter, EditorRequired] public int Id { get; set; }
    /// <summary>
    /// Invoked by the Back button once LeaveAsync has dealt with what is typed, by the error card's
    /// button with nothing to keep, and after a successful discard.
    /// </summary>
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>
    /// Invoked with the id of a linked form when its reference is pressed, and with the new
    /// record's id after RaiseLinked succeeds. It is also handed to FormFieldsView.
    /// </summary>
    [Parameter] public EventCallback<int> OnOpen { get; set; }
    /// <summary>
    /// Shown as given on the head button, and lower-cased after "Back to" in its title, its aria
    /// label and the error card's button.
    /// </summary>
    [Parameter] public string BackTo { get; set; } = "Forms";
    /// <summary>
    /// Shown inside another page: no head of its own, and nothing typed
    /// is held on this computer.
    /// </summary>
    [Parameter] public bool Embedded { get; set; }
    /// <summary>
    /// What Send is called on the button, and in the line above it.
    /// Null keeps Send.
    /// </summary>
    [Parameter] public string SendLabel { get; set; }

    /// <summary>
    /// What the person reporting has already answered for themselves,
    /// passed on to the fields of this form.
    /// </summary>
    [Parameter] public IReadOnlyDictionary<string, FormValue> SelfAnswers { get; set; }

    /// <summary>
    /// A section somewhere outside this component to put the bar into.
    /// </summary>
    [Parameter] public object BarSection { get; set; }

    /// <summary>
    /// Leaves the bar out.
    /// </summary>
    [Parameter] public bool HideBar { get; set; }

    /// <summary>
    /// Each property reads its field on every get, so it follows Show when the dictionaries are
    /// replaced. A reference kept from an earlier get does not follow, because Show swaps in new
    /// dictionaries rather than filling the old ones.
    /// </summary>
    public IReadOnlyDictionary<string, FormValue> CurrentAnswers => _answers;
    public IReadOnlyDictionary<string, FormValue> LoadedAnswers => _base;
    public FormRecordDto Record => _rec;

    /// <summary>
    /// Renders one of three states. The error card appears only while no record has loaded. The
    /// loading card appears while there is neither a record nor a failure. Otherwise the full
    /// record is shown. Each element keeps a fixed sequence number at its place in the tree, so
    /// re-renders are matched position by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<CascadingValue<Func<Task>>>(0);
        __builder.AddComponentParameter(1, "Name", TimelineMovedName);
        __builder.AddComponentParameter(2, "Value", (Func<Task>)RefreshTimelineAsync);
        __builder.AddComponentParameter(3, "IsFixed", true);
        __builder.AddComponentParameter(4, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(5, "div");
            __builder2.AddAttribute(6, "class", "fm-rec");
            // A failure is shown only while there is no record. When ReloadAsync fails after a
            // record has loaded, _failure is set but the record stays on screen and this card does
            // not appear.
            if (_failure is { } failure && _rec is null)
            {
                __builder2.OpenElement(7, "div");
                __builder2.AddAttribute(8, "class", "fm-pcard fm-pad");
                __builder2.OpenComponent<DsStateInlineError>(9);
                __builder2.AddComponentParameter(10, "Title", "This form did not open");
                __builder2.AddComponentParameter(11, "Message", failure);
                __builder2.AddComponentParameter(12, "ChildContent", (RenderFragment)(__builder3 =>
                {
                    __builder3.OpenElement(13, "button");
                    __builder3.AddAttribute(14, "class", "pctl");
                    __builder3.AddAttribute(15, "type", "button");
                    // Wired straight to OnBack rather than LeaveAsync: nothing has loaded here, so
                    // there is nothing typed to keep or any draft to close.
                    __builder3.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
                    __builder3.AddContent(17, "Back to ");
                    __builder3.AddContent(18, BackTo.ToLowerInvariant());
                    __builder3.CloseElement();
                }));
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            else if (_rec is not { } rec)
            {
                __builder2.OpenElement(19, "div");
                __builder2.AddAttribute(20, "class", "fm-pcard fm-pad");
                __builder2.OpenComponent<DsStateLoading>(21);
                __builder2.AddComponentParameter(22, "Label", "Opening the form");
                __builder2.CloseComponent();
                __builder2.CloseElement();
            }
            else
            {
                // The status and the bar are worked out again on every render from the record, the
                // current clock and, for the bar, the live answers, so they follow typing without
                // being stored.
                var status = FormThreadWords.Status(rec, CoreTime.NzClock.Now);
                var bar = FormThreadWords.Bar(rec, CoreTime.NzClock.Now, _answers);
                // The form's RecordOpen is only rendered when embedded. The client's one is always
                // rendered, and is given a null Id when the form has no client.
                if (Embedded)
                {
                    __builder2.OpenComponent<RecordOpen>(23);
                    __builder2.AddComponentParameter(24, "Kind", "Form");
                    __builder2.AddComponentParameter(25, "Id", (object)rec.Row.Id);
                    __builder2.CloseComponent();
                }
                __builder2.OpenComponent<RecordOpen>(26);
                __builder2.AddComponentParameter(27, "Kind", "Client");
                __builder2.AddComponentParameter(28, "Id", (object)rec.Row.ClientId);
                __builder2.CloseComponent();

                __builder2.OpenElement(30, "div");
                __builder2.AddAttribute(31, "class", "fm-pcard");
                // The head, with Back, title, chips, people and steps, belongs only to a form
                // shown on its own page. An embedded form leaves these to the page around it.
                if (!Embedded)
                {
                    // Steps are measured against the live answers only while this person can
                    // write. Otherwise null is passed, and the strip goes by the record alone.
                    var steps = FormStepStrip.Of(rec, rec.CanWrite ? _answers : null);
                    __builder2.OpenElement(32, "div");
                    __builder2.AddAttribute(33, "class", "fm-headw");
                    __builder2.OpenElement(34, "div");
                    __builder2.AddAttribute(35, "class", "fm-head");
                    __builder2.OpenElement(36, "button");
                    __builder2.AddAttribute(37, "type", "button");
                    __builder2.AddAttribute(38, "class", "fm-back fm-backt");
                    __builder2.AddAttribute(39, "title", "Back to " + BackTo.ToLowerInvariant() + " (Alt+←)");
                    __builder2.AddAttribute(40, "aria-label", "Back to " + BackTo.ToLowerInvariant());
                    __builder2.AddAttribute(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LeaveAsync));
                    __builder2.AddMarkupContent(42, "← ");
                    __builder2.AddContent(43, BackTo);
                    __builder2.CloseElement();

                    __builder2.OpenElement(45, "span");
                    __builder2.AddAttribute(46, "class", "fm-head-t");
                    __builder2.OpenElement(47, "span");
                    __builder2.AddAttribute(48, "class", "fm-title-row");
                    __builder2.OpenElement(49, "span");
                    __builder2.AddAttribute(50, "class", "fm-ht");
                    __builder2.AddContent(51, rec.Row.TypeName);
                    // The reference follows the type name after a middle dot. For example, type
                    // "Incident" and reference "12" give "Incident · 12". With no reference, only
                    // the type name shows.
                    __builder2.AddContent(52, rec.Row.Reference is { } reference ? " · " + reference : "");
                    __builder2.CloseElement();
                    if (rec.Row.Level is { } level)
                    {
                        __builder2.OpenComponent<DsChip>(53);
                        // The chip text joins the level and the urgent flag. For example, level
                        // "High" on an urgent form reads "High · Urgent". When LevelTone gives
                        // null, the tone falls back to neutral.
                        __builder2.AddComponentParameter(54, "Label", level + (rec.Row.Urgent ? " · Urgent" : ""));
                        __builder2.AddComponentParameter(55, "Tone", FormRecordWords.LevelTone(rec) ?? "neutral");
                        __builder2.CloseComponent();
                    }
                    __builder2.OpenComponent<DsChip>(56);
                    __builder2.AddComponentParameter(57, "Label", status.Word);
                    // An empty tone from the status is shown as neutral instead of being passed on
                    // empty.
                    __builder2.AddComponentParameter(58, "Tone", status.Tone.Length == 0 ? "neutral" : status.Tone);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();

                    __builder2.OpenElement(60, "span");
                    __builder2.AddAttribute(61, "class", "fm-k fm-meta");
                    // A filed form names its author and the filing time. A form not yet filed
                    // names the author and says so.
                    if (rec.Row.SubmittedAt is { } submitted)
                    {
                        __builder2.AddMarkupContent(62, "<span>Filed by</span>");
                        __builder2.OpenElement(63, "a");
                        __builder2.AddAttribute(64, "class", "fm-lnk");
                        __builder2.AddAttribute(65, "href", $"/people/{rec.Row.AuthorId}");
                        __builder2.AddContent(66, rec.Row.AuthorName);
                        __builder2.CloseElement();
                        __builder2.OpenElement(68, "span");
                        __builder2.AddMarkupContent(69, "· ");
                        __builder2.AddContent(70, FormRecordWords.Stamp(submitted));
                        __builder2.CloseElement();
                    }
                    else
                    {
                        __builder2.OpenElement(71, "a");
                        __builder2.AddAttribute(72, "class", "fm-lnk");
                        __builder2.AddAttribute(73, "href", $"/people/{rec.Row.AuthorId}");
                        __builder2.AddContent(74, rec.Row.AuthorName);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(76, "<span>· not filed yet</span>");
                    }
                    // The client is linked when there is one. "staff form" is written only when
                    // the form type never takes a client; any other form without a client says
                    // nothing here.
                    if (rec.Row.ClientId is { } clientId)
                    {
                        __builder2.AddMarkupContent(77, "<span>· about</span>");
                        __builder2.OpenElement(78, "a");
                        __builder2.AddAttribute(79, "class", "fm-lnk");
                        __builder2.AddAttribute(80, "href", $"/people/{clientId}");
                        __builder2.AddContent(81, rec.Row.ClientName);
                        __builder2.CloseElement();
                    }
                    else if (rec.Body.Settings.Client == FormClientRule.Never)
                    {
                        __builder2.AddMarkupContent(82, "<span>· staff form</span>");
                    }
                    if (FormThreadWords.LevelFrom(rec) is { } levelFrom)
                    {
                        __builder2.OpenElement(83, "span");
                        __builder2.AddMarkupContent(84, "· ");
                        __builder2.AddContent(85, levelFrom);
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    if (FormRecordWords.Leaders(rec) is { } leaders)
                    {
                        __builder2.OpenElement(86, "span");
                        __builder2.AddAttribute(87, "class", "fm-k fm-meta");
                        __builder2.OpenElement(88, "span");
                        __builder2.AddContent(89, leaders);
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.OpenComponent<DsRecordId>(90);
                    __builder2.AddComponentParameter(91, "Kind", "Form");
                    __builder2.AddComponentParameter(92, "Id", (object)rec.Row.Id);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                    __builder2.CloseElement();

                    // The step list is left out entirely when there are no steps. aria-current is
                    // passed as null on steps that are not current, and a null attribute value is
                    // not rendered.
                    if (steps.Count > 0)
                    {
                        __builder2.OpenElement(93, "ol");
                        __builder2.AddAttribute(94, "class", "srv-steps fm-steps");
                        __builder2.AddAttribute(95, "aria-label", "Steps");
                        foreach (var step in steps)
                        {
                            __builder2.OpenElement(96, "li");
                            __builder2.AddAttribute(97, "data-st", step.State);
                            __builder2.AddAttribute(98, "aria-current", step.Current ? "step" : null);
                            __builder2.OpenElement(99, "span");
                            __builder2.AddContent(100, step.Label);
                            __builder2.CloseElement();
                            __builder2.OpenElement(102, "span");
                            __builder2.AddContent(103, step.Word);
                            __builder2.CloseElement();
                            __builder2.CloseElement();
                        }
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                }

                // HideBar drops the bar altogether. With a BarSection, the bar is rendered through
                // SectionContent into an outlet elsewhere on the page; without one, it sits inline
                // above the problems.
                if (!HideBar)
                {
                    if (BarSection is { } section)
                    {
                        __builder2.OpenComponent<SectionContent>(104);
                        __builder2.AddComponentParameter(105, "SectionId", section);
                        __builder2.AddComponentParameter(106, "ChildContent", (RenderFragment)(__builder3 =>
                        {
                            __builder3.AddContent(107, BarView(bar));
                        }));
                        __builder2.CloseComponent();
                    }
                    else
                    {
                        __builder2.AddContent(108, BarView(bar));
                    }
                }

                // The note about held answers is shown only while there are no problems and no
                // message, so any failure takes its place.
                if (_heldNote is { } heldNote && _problems.Count == 0 && _message == null)
                {
                    __builder2.OpenElement(109, "div");
                    __builder2.AddAttribute(110, "class", "fm-held");
                    __builder2.AddAttribute(111, "role", "status");
                    __builder2.AddContent(112, heldNote);
                    __builder2.CloseElement();
                }
                // Trace: with no message and three problems, this reads "Some answers need
                // changing. 3 to change, marked below." With a message and no problems, only the
                // message and a trailing space show.
                if (_problems.Count > 0 || _message != null)
                {
                    __builder2.OpenElement(113, "div");
                    __builder2.AddAttribute(114, "class", "fm-fail");
                    __builder2.AddAttribute(115, "role", "alert");
                    __builder2.AddMarkupContent(116, "<span aria-hidden=\"true\">▲</span>");
                    __builder2.OpenElement(117, "span");
                    __builder2.AddContent(118, _message ?? "Some answers need changing.");
                    __builder2.AddContent(119, " ");
                    __builder2.AddContent(120, _problems.Count > 0 ? $"{_problems.Count} to change, marked below." : "");
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                __builder2.OpenElement(121, "div");
                __builder2.AddAttribute(122, "class", "fm-pbody");
                // The compose panel is open while _act is set. Cancel only clears _act, so nothing
                // typed in the form itself is lost. A commit goes through CommitAsync, and the
                // panel shows _actFailure when that fails.
                if (_act is not null)
                {
                    __builder2.OpenComponent<FormCompose>(123);
                    __builder2.AddComponentParameter(124, "Act", _act);
                    __builder2.AddComponentParameter(125, "Record", rec);
                    __builder2.AddComponentParameter(126, "Busy", _busy);
                    __builder2.AddComponentParameter(127, "Failure", _actFailure);
                    __builder2.AddComponentParameter(128, "OnCancel", EventCallback.Factory.Create(this, () => { _act = null; }));
                    __builder2.AddComponentParameter(129, "OnCommit", EventCallback.Factory.Create<FormActInput>(this, CommitAsync));
                    __builder2.CloseComponent();
                }
                if (rec.CanDecideEndEarly)
                {
                    __builder2.OpenComponent<FormEndEarlyPart>(130);
                    __builder2.AddComponentParameter(131, "RecordId", Id);
                    __builder2.AddComponentParameter(132, "Heading", "If you approve this");
                    __builder2.CloseComponent();
                }
                // The choosing panel needs both a leave preview and a viewer who can approve a
                // leave. Its choices feed _whole through ChooseSplitAsync, and _whole is sent with
                // Approve.
                if (_leave is { } deciding && LeaveDeciding(rec))
                {
                    __builder2.OpenComponent<FormLeavePart>(133);
                    __builder2.AddComponentParameter(134, "Leave", deciding with { Beside = true });
                    __builder2.AddComponentParameter(135, "Heading", "If you approve this leave");
                    __builder2.AddComponentParameter(136, "Choosing", true);
                    __builder2.AddComponentParameter(137, "Whole", (IReadOnlyCollection<string>)_whole);
                    __builder2.AddComponentParameter(138, "OnChoose", EventCallback.Factory.Create<(string, bool)>(this, ChooseSplitAsync));
                    __builder2.CloseComponent();
                }
                // The key joins the record id and the current write step. When the form moves to
                // another step, the part is built afresh and the item picked earlier does not
                // carry over in its own state.
                if (FormIssueWords.IssuingKind(rec) is { } issuing)
                {
                    __builder2.OpenComponent<FormIssuePart>(139);
                    __builder2.AddComponentParameter(140, "RecordId", Id);
                    __builder2.AddComponentParameter(141, "Kind", issuing);
                    __builder2.AddComponentParameter(142, "Picked", _issueItemId);
                    __builder2.AddComponentParameter(143, "PickedChanged", EventCallback.Factory.Create<int?>(this, picked => { _issueItemId = picked; }));
                    __builder2.SetKey($"{Id}:{rec.WriteStep}");
                    __builder2.CloseComponent();
                }
                // The ":back" suffix keeps this key apart from the issuing part's key when both
                // show at the same step.
                if (FormIssueWords.TakingBackKind(rec) is { } takingBack)
                {
                    __builder2.OpenComponent<FormIssuePart>(144);
                    __builder2.AddComponentParameter(145, "RecordId", Id);
                    __builder2.AddComponentParameter(146, "Kind", takingBack);
                    __builder2.AddComponentParameter(147, "Back", true);
                    __builder2.AddComponentParameter(148, "Picked", _takeBackItemId);
                    __builder2.AddComponentParameter(149, "PickedChanged", EventCallback.Factory.Create<int?>(this, picked => { _takeBackItemId = picked; }));
                    __builder2.SetKey($"{Id}:{rec.WriteStep}:back");
                    __builder2.CloseComponent();
                }
                // KeysChanged keeps the chosen keys for Approve to send as Apply. Moved hands a
                // new record to Show, which replaces the typed answers with the server's.
                if (PfChangeRules.Deciding(rec))
                {
                    __builder2.OpenComponent<FormChangePart>(150);
                    __builder2.AddComponentParameter(151, "Record", rec);
                    __builder2.AddComponentParameter(152, "KeysChanged", EventCallback.Factory.Create<List<string>>(this, keys => { _changeKeys = keys; }));
                    __builder2.AddComponentParameter(153, "Moved", EventCallback.Factory.Create<FormRecordDto>(this, (Action<FormRecordDto>)Show));
                    __builder2.CloseComponent();
                }
                // With a leave preview, the form card and the side panel share one wrapper. The
                // card is told the preview sits beside it, and whether the choosing panel is
                // already shown above.
                if (_leave is { } beside)
                {
                    __builder2.OpenElement(154, "div");
                    __builder2.AddAttribute(155, "class", "fm-lv-wrap");
                    __builder2.AddContent(156, FormCard(rec, beside with { Beside = true, ShownAbove = LeaveDeciding(rec) }));
                    __builder2.OpenComponent<FormLeaveSide>(158);
                    __builder2.AddComponentParameter(159, "Leave", beside);
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                else
                {
                    __builder2.AddContent(160, FormCard(rec, null));
                }
                // The feedback card sends through FeedbackAsync and is told whether it went
                // through, so it can decide what to keep.
                if (rec.ReadsFeedback)
                {
                    __builder2.OpenComponent<FormFeedbackCard>(161);
                    __builder2.AddComponentParameter(162, "Record", rec);
                    __builder2.AddComponentParameter(163, "Busy", _busy);
                    __builder2.AddComponentParameter(164, "OnSend", (Func<string, Task<bool>>)FeedbackAsync);
                    __builder2.CloseComponent();
                }
                // The card also shows for a form with no actions yet when actions can be added.
                // Add opens the AddAction panel, which commits through the last branch of
                // CommitAsync.
                if (rec.Actions.Count > 0 || rec.CanAddActions)
                {
                    __builder2.OpenComponent<FormActionsCard>(165);
                    __builder2.AddComponentParameter(166, "Record", rec);
                    __builder2.AddComponentParameter(167, "Busy", _busy);
                    __builder2.AddComponentParameter(168, "OnAdd", EventCallback.Factory.Create(this, () => Open(ThreadAct.AddAction)));
                    __builder2.AddComponentParameter(169, "OnDone", EventCallback.Factory.Create<int>(this, DoneAsync));
                    __builder2.CloseComponent();
                }
                // Each linked form is opened through OnOpen rather than by a link, so whoever
                // hosts this view decides how to open it. A linked form with no reference yet
                // reads "Draft".
                if (rec.Linked.Count > 0)
                {
                    __builder2.OpenElement(170, "div");
                    __builder2.AddAttribute(171, "class", "fm-card");
                    __builder2.AddMarkupContent(172, "<div class=\"fm-cardh\"><span class=\"fm-cardt\">Linked forms</span></div>");
                    __builder2.OpenElement(173, "div");
                    __builder2.AddAttribute(174, "class", "fm-cardb");
                    foreach (var linked in rec.Linked)
                    {
                        __builder2.OpenElement(175, "div");
                        __builder2.AddAttribute(176, "class", "fm-frow");
                        __builder2.OpenElement(177, "span");
                        __builder2.AddAttribute(178, "class", "fm-flab");
                        __builder2.AddContent(179, linked.TypeName);
                        __builder2.CloseElement();
                        __builder2.OpenElement(181, "span");
                        __builder2.AddAttribute(182, "class", "fm-fval");
                        __builder2.OpenElement(183, "button");
                        __builder2.AddAttribute(184, "type", "button");
                        __builder2.AddAttribute(185, "class", "fm-lnk");
                        __builder2.AddAttribute(186, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(linked.Id)));
                        __builder2.AddContent(187, linked.Reference ?? "Draft");
                        __builder2.CloseElement();
                        __builder2.OpenElement(189, "span");
                        __builder2.AddAttribute(190, "class", "fm-k");
                        __builder2.AddMarkupContent(191, " · ");
                        __builder2.AddContent(192, linked.Status);
                        __builder2.AddContent(193, linked.MustFile ? " · must be filed before this form closes" : "");
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                // Links back to the journal entry the form was started from; the words after it
                // come from the entry's held-back flag.
                if (rec.FromJournal is { } journal)
                {
                    __builder2.OpenElement(194, "div");
                    __builder2.AddAttribute(195, "class", "fm-card");
                    __builder2.AddMarkupContent(196, "<div class=\"fm-cardh\"><span class=\"fm-cardt\">Journal entry</span></div>");
                    __builder2.OpenElement(197, "div");
                    __builder2.AddAttribute(198, "class", "fm-cardb");
                    __builder2.OpenElement(199, "div");
                    __builder2.AddAttribute(200, "class", "fm-frow");
                    __builder2.AddMarkupContent(201, "<span class=\"fm-flab\">Started from</span>");
                    __builder2.OpenElement(202, "span");
                    __builder2.AddAttribute(203, "class", "fm-fval");
                    __builder2.OpenElement(204, "a");
                    __builder2.AddAttribute(205, "class", "fm-lnk");
                    __builder2.AddAttribute(206, "href", ProfileJournals.EntryRoute(journal.ClientId, journal.JournalId));
                    __builder2.AddContent(207, "Open the journal entry");
                    __builder2.CloseElement();
                    __builder2.OpenElement(209, "span");
                    __builder2.AddAttribute(210, "class", "fm-k");
                    __builder2.AddMarkupContent(211, " · ");
                    __builder2.AddContent(212, JournalReviewRules.IncidentFromLine(journal.HeldBack));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }

                // The timeline is kept oldest first as the record gives it. An empty timeline
                // shows a line saying nothing has been sent.
                __builder2.OpenElement(213, "div");
                __builder2.AddAttribute(214, "class", "fm-card");
                __builder2.AddMarkupContent(215, "<div class=\"fm-cardh\"><span class=\"fm-cardt\">Timeline</span><span class=\"fm-gap\"></span><span class=\"fm-k\">Oldest first</span></div>");
                __builder2.OpenElement(216, "div");
                __builder2.AddAttribute(217, "class", "fm-tl");
                if (rec.Timeline.Count == 0)
                {
                    __builder2.AddMarkupContent(218, "<span class=\"fm-k\">Nothing yet. It has not been sent.</span>");
                }
                foreach (var row in rec.Timeline)
                {
                    __builder2.OpenElement(219, "div");
                    __builder2.AddAttribute(220, "class", "fm-tl-row");
                    __builder2.OpenElement(221, "span");
                    __builder2.AddAttribute(222, "class", "fm-tl-dot");
                    __builder2.AddAttribute(223, "data-k", row.Tone);
                    __builder2.AddAttribute(224, "aria-hidden", "true");
                    __builder2.CloseElement();
                    __builder2.OpenElement(226, "span");
                    __builder2.AddAttribute(227, "class", "fm-tl-t");
                    __builder2.OpenElement(228, "span");
                    // The name is bolded and followed by a space only when there is one. Rows with
                    // no name start straight with what was done.
                    if (row.Who.Length > 0)
                    {
                        __builder2.OpenElement(229, "b");
                        __builder2.AddContent(230, row.Who);
                        __builder2.CloseElement();
                    }
                    __builder2.AddContent(231, row.Who.Length > 0 ? " " : "");
                    __builder2.AddContent(232, row.Did);
                    __builder2.CloseElement();
                    // A note is shown only when it is non-empty; both null and "" are left out.
                    if (row.Note is { Length: > 0 } rowNote)
                    {
                        __builder2.OpenElement(233, "span");
                        __builder2.AddAttribute(234, "class", "fm-tl-note");
                        __builder2.AddContent(235, rowNote);
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.OpenElement(237, "span");
                    __builder2.AddAttribute(238, "class", "fm-tl-when");
                    __builder2.AddContent(239, FormThreadWords.When(row.At));
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// The record another device just moved, read again here. Nothing
    /// is saved or restarted: what is typed here stays where it is, and
    /// Save still writes it against what this device last loaded, which
    /// is how the server knows there were two people.
    /// </summary>
    private async Task RefreshTimelineAsync()
    {
        // The record is captured before the await. If Show replaces _rec meanwhile, the timeline
        // is written into the earlier object and the newly shown record is left alone.
        FormRecordDto shown = _rec;
        if (shown is null) return;
        try
        {
            // Only the timeline is read. Replacing the whole record
            // would set _base to what the other device saved, which
            // is what lets a second Save over-write it in silence.
            FormRecordDto fresh = await Api.GetFormAsync(Id);
            // The shown record's timeline list is emptied and refilled in place. Answers, _saved
            // and _base are not touched, so a later Save still carries the base this device
            // loaded.
            shown.Timeline.Clear();
            shown.Timeline.AddRange(fresh.Timeline);
            StateHasChanged();
        }
        catch (Exception) { /* a pill that cannot be read says nothing */ }
    }

    /// <summary>
    /// Reads the form again and clears what was said about it.
    /// </summary>
    public async Task ReloadAsync()
    {
        try
        {
            // On success, Show replaces everything typed, and problems, message and failure are
            // cleared. On failure, the record that was on screen stays, and the failure text only
            // shows if nothing had loaded.
            Show(await Api.GetFormAsync(Id));
            _problems = new List<FormProblem>();
            _message = null;
            _failure = null;
        }
        catch (Exception ex)
        {
            _failure = ex is ApiException api ? api.Message
                : "The server did not answer. Check the connection and try again.";
        }
        // The queues are recounted whether or not the read worked.
        Recount();
        StateHasChanged();
    }

    /// <summary>
    /// Shows what the server said about a move made somewhere that is
    /// not this page.
    /// </summary>
    public void ShowResult(FormMoveResultDto result)
    {
        // Problems from the result replace the current ones, and null becomes an empty list. The
        // message is shown only when the move was refused; a successful result clears any earlier
        // one.
        _problems = result.Problems ?? new List<FormProblem>();
        _message = result.Ok ? null : result.Message;
        StateHasChanged();
    }

    /// <summary>
    /// Write what is here now, without leaving the form.
    /// </summary>
    public Task SaveNowAsync() => RunAsync(ThreadAct.Save);

    /// <summary>
    /// Throw away what is here, which is what Close does when nothing
    /// was filled in.
    /// </summary>
    public Task DiscardNowAsync() => DiscardAsync();

    /// <summary>
    /// The bar is a separate fragment so the same markup can render inline or inside a
    /// SectionContent elsewhere. It reads _act and _busy from this component at render time either
    /// way.
    /// </summary>
    private RenderFragment BarView(ThreadBar bar) => __builder =>
    {
        __builder.OpenElement(240, "div");
        __builder.AddAttribute(241, "class", "fm-bar");
        __builder.AddAttribute(242, "role", "region");
        __builder.AddAttribute(243, "aria-label", "What happens next");
        __builder.OpenElement(244, "span");
        __builder.AddAttribute(245, "class", "fm-barw");
        __builder.OpenElement(246, "span");
        __builder.AddAttribute(247, "class", "fm-bar-t");
        // A draft leave whose preview supplies a "for someone else" title shows that title in
        // place of the bar's own. Any other form, or any state past draft, keeps bar.Title.
        __builder.AddContent(248, _rec is { Row: { State: FormRecordState.Draft } } && PfLeaveRules.ForSomeoneElseTitle(_leave?.Preview) is { } forSomeoneElse ? forSomeoneElse : bar.Title);
        __builder.CloseElement();
        if (bar.Sub is { Length: > 0 } barSub)
        {
            __builder.OpenElement(249, "span");
            __builder.AddAttribute(250, "class", "fm-k");
            // Only the exact words "press Send" are swapped. For example, with SendLabel "Report",
            // "press Send to file it" becomes "press Report to file it".
            __builder.AddContent(251, SendLabel is null ? barSub : barSub.Replace("press Send", "press " + SendLabel));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // While a panel is open, the bar's buttons are hidden, so only the panel can move the
        // form.
        if (_act is null)
        {
            __builder.OpenElement(252, "span");
            __builder.AddAttribute(253, "class", "fm-bar-a");
            foreach (var button in bar.Buttons)
            {
                __builder.OpenElement(254, "button");
                __builder.AddAttribute(255, "type", "button");
                // Weight "p" makes a primary button and "d" marks a dangerous one. Any other
                // weight gets the plain class, with a trailing space.
                __builder.AddAttribute(256, "class", "fm-btn " + (button.Weight == "p" ? "fm-btnp" : null));
                __builder.AddAttribute(257, "data-danger", button.Weight == "d" ? "1" : null);
                __builder.AddAttribute(258, "data-key", button.Act == ThreadAct.Save ? "save" : null);
                // Every button is disabled while a move is running. _busy is set and cleared
                // around each server call.
                __builder.AddAttribute(259, "disabled", _busy);
                __builder.AddAttribute(260, "onclick", EventCallback.Factory.Create(this, () => RunAsync(button.Act)));
                __builder.AddContent(261, button.Act == ThreadAct.Send && SendLabel is not null ? SendLabel : button.Label);
                __builder.CloseElement();
            }
            // Send and approve is offered only when the leave preview allows it and the bar
            // already has a Send button.
            if (OffersSendAndApprove(bar))
            {
                __builder.OpenElement(262, "button");
                __builder.AddAttribute(263, "type", "button");
                __builder.AddAttribute(264, "class", "fm-btn fm-btnp");
                __builder.AddAttribute(265, "disabled", _busy);
                __builder.AddAttribute(266, "onclick", EventCallback.Factory.Create(this, SendAndApproveAsync));
                __builder.AddContent(267, "Send and approve");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Invoked after every successful move in MoveAsync, whether or not a record came back.
    /// </summary>
    [Parameter] public EventCallback Moved { get; set; }
    [CascadingParameter] public FreshnessTracker Freshness { get; set; }
    /// <summary>
    /// Set once from the cascaded tracker, if there is one, and disposed in Dispose.
    /// </summary>
    private FreshnessSource _freshnessSource;

    /// <summary>
    /// Called when the server says this form changed. It is read again
    /// in place, but only when nothing can be typed here, nothing is
    /// running and no panel is open, so nothing in hand is thrown away.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // A pill never reloads a form this person can write, nor one mid-move or with a panel
        // open. Show would replace typed answers and the panel's record under them.
        if (_rec is { CanWrite: true } || _busy || _act is not null) return;
        try
        {
            Show(await Api.GetFormAsync(Id));
            // Tells the source the fresh record is now shown, the same call OnInitializedAsync
            // makes after its first load.
            _freshnessSource?.Loaded();
        }
        catch (Exception) { /* stay where it is; the next pill tries again */ }
        // The pill's callback may come from outside the renderer, so StateHasChanged is marshalled
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }
    private bool _gone;

    /// <summary>
    /// Both registrations go first. An unsaved form is then held and written in the background, and
    /// a blank own draft is closed instead. _gone is set last, because SyncHold does nothing once
    /// it is set.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
        // Save it for when the server can be reached again, without
        // interrupting what the person is doing now. If the server is
        // down the answers are still in Held, so nothing is lost.
        if (!_gone && !_busy && HoldsTyping)
        {
            // SyncHold runs before the copy is read back, so the snapshot passed on is the one
            // just held for these answers.
            SyncHold();
            _ = KeepAsItGoesAsync(Request(), Held.Held(Id));
        }
        else if (!_gone && !_busy && OwnDraftNothingTyped)
        {
            _ = LeaveEmptyAsync();
        }
        _gone = true;
    }

    /// <summary>
    /// True only on this person's own draft, shown on its own page and writable at no particular
    /// step, with nothing typed beyond what was saved.
    /// </summary>
    private bool OwnDraftNothingTyped =>
        !Embedded && _rec is { CanWrite: true, WriteStep: null } r
            && r.Row is { State: FormRecordState.Draft, IsMine: true } && !HoldsTyping;

    /// <summary>
    /// Close a draft nobody has written anything in, so opening a blank
    /// form and going back does not leave an empty "Draft" behind in the
    /// list.
    /// </summary>
    private async Task LeaveEmptyAsync()
    {
        // Any failure is swallowed: the component is going away and there is nothing typed to
        // lose.
        try { await Api.LeftFormDraftAsync(Id); }
        catch (Exception) { /* nothing was written, so nothing is guarded */ }
    }

    /// <summary>
    /// Set by the first Back that could not write what was typed, so a second Back leaves.
    /// OnChanged clears it, so typing again earns a fresh warning.
    /// </summary>
    private bool _leaveWarned;
    /// <summary>
    /// The paragraph Back shows when what is typed would not save.
    /// </summary>
    public const string NotKeptOnLeavingWords = "What you typed could not be saved. Press Save to try "
            + "again, or Back again to leave without it.";
    /// <summary>
    /// LeaveAsync compares the returned paragraph with this one to know whether a copy is kept on
    /// this computer.
    /// </summary>
    public const string HeldOnLeavingWords = "What you typed could not be saved yet. "
                    + "It is kept on this computer and is saved by itself when Raldalio can be reached. "
                    + "Press Save to try now, or Back again to leave it until then.";
    /// <summary>
    /// Told when answers held on this computer have since been saved.
    /// </summary>
    public const string HeldSavedWords = "Answers you typed earlier, which had not reached Raldalio, are now saved.";
    /// <summary>
    /// The refused paragraph uses the same words: the reason leads,
    /// the announcement follows.
    /// </summary>
    public const string HeldBackWords = "Answers you typed earlier have not been saved yet, so they are "
                    + "back on the form. Check them and press Save.";
    /// <summary>
    /// TakeHeldAsync appends the typed answers after the colon, joined with " · ".
    /// </summary>
    public const string HeldNotYoursWords = "Answers you typed earlier could not be saved, because this "
                    + "form is no longer waiting on you. Here they are, so they can be passed on:";
    /// <summary>
    /// Set by TakeHeldAsync when held answers were saved. Cleared by OnChanged and by a successful
    /// move, so it goes once anything happens.
    /// </summary>
    private string _heldNote;
    /// <summary>
    /// True when the failed leave left a copy on this computer. The second Back then keeps that
    /// copy for a later send instead of releasing it.
    /// </summary>
    private bool _leaveHeld;

    /// <summary>
    /// Back ends the editor, so it is tracked while what is typed has
    /// not been written. The name says which form it is.
    /// </summary>
    private IDisposable _tracked;

    /// <summary>
    /// The name function is read by the registry whenever it asks. It returns null once nothing is
    /// unsaved, so the form stops counting as open work without being untracked. Without a cascaded
    /// lifetime, the default token is passed.
    /// </summary>
    protected override void OnInitialized()
    {
        _tracked = Editors.Track(
            () => HoldsTyping ? EditorRegistry.Name("Form", _rec?.Row.TypeName) : null,
            Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// Setting _gone before the await means a Dispose arriving during the close neither closes the
    /// draft again nor starts a save.
    /// </summary>
    private async Task LeaveAsync()
    {
        // A draft nobody wrote in is closed before leaving; _gone keeps
        // Dispose from closing it a second time.
        if (!_gone && !_busy && OwnDraftNothingTyped)
        {
            _gone = true;
            await LeaveEmptyAsync();
        }
        // What is typed is written first. If it cannot be, Back warns
        // once, and pressing Back again leaves.
        string why;
        // Trace: on the first Back with unsaved typing, the save is tried. If it fails, why holds
        // the paragraph, the warning is shown, and Back stays. On the second Back, _leaveWarned
        // short-circuits the save, the copy is released unless it was held, and the form is left.
        // why is only assigned when KeepOnLeavingAsync actually runs.
        if (_leaveWarned || _busy || !HoldsTyping
            || (why = await KeepOnLeavingAsync()) is null)
        {
            if (_leaveWarned)
            {
                // _gone is set so the Dispose that follows leaving does not try the save again.
                if (!_leaveHeld) Held.Release(Id);
                _gone = true;
            }
            await OnBack.InvokeAsync();
        }
        else
        {
            _message = why;
            _leaveWarned = true;
            _leaveHeld = why == HeldOnLeavingWords;
        }
    }

    /// <summary>
    /// Write what is typed before leaving. Null when it was written;
    /// otherwise the paragraph to show.
    /// </summary>
    private async Task<string> KeepOnLeavingAsync()
    {
        // A snapshot is sent, so _saved becomes exactly what the server accepted even if typing
        // continues during the await. The trail name is captured before the await for the same
        // reason.
        var sent = new Dictionary<string, FormValue>(_answers);
        var flow = TrailFlow;
        _busy = true;
        try
        {
            var result = await Api.SaveFormAnswersAsync(Id, new SaveFormAnswersRequest(sent, null, false, new Dictionary<string, FormValue>(_base)));
            if (!result.Ok)
            {
                return result.Message is { Length: > 0 } m
                    ? m + " " + NotKeptOnLeavingWords
                    : NotKeptOnLeavingWords;
            }
            // What was sent is now the saved baseline. SyncHold then finds nothing unsaved and
            // releases the local copy.
            _saved = sent;
            SyncHold();
            EditorTrail.Kept(Js, flow);
            return null;
        }
        catch (Exception)
        {
            // Where a copy is now held on this computer, say so.
            SyncHold();
            // SyncHold holds a copy where it can, and never for an embedded form. The paragraph
            // then says whether one is actually held.
            return Held.Held(Id) is not null ? HeldOnLeavingWords : NotKeptOnLeavingWords;
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Saves what is typed as the component goes, and lets go of the
    /// copy held on this computer once it is written.
    /// </summary>
    private async Task KeepAsItGoesAsync(SaveFormAnswersRequest request, HeldFormDraft held)
    {
        try
        {
            var result = await Api.SaveFormAnswersAsync(Id, request);
            // Release is asked for only when the server accepted the write, and only with the copy
            // that was held as the save began, not whatever is held by the time it ends.
            if (result.Ok && held is not null)
                Held.ReleaseIfSame(Id, held);
        }
        catch (Exception) { /* still held locally, so nothing is lost */ }
    }

    /// <summary>
    /// Keeps a copy on this computer of what is typed and not yet
    /// written, or lets go of it.
    /// </summary>
    private void SyncHold()
    {
        // Nothing is held for an embedded form, after the component has gone, or before a record
        // has loaded.
        if (Embedded || _gone || _rec is not { } r) return;
        // A copy is kept only while this person can write and something differs from the saved
        // answers. In every other case, any earlier copy is released.
        if (r.CanWrite && HoldsTyping)
            Held.Hold(Id, r.Body, _answers, _base, HoldName(r));
        else
            Held.Release(Id);
    }

    /// <summary>
    /// For example, type "Incident" with reference "12" gives "Incident 12, answers not yet saved".
    /// With no reference, the type name stands alone.
    /// </summary>
    private static string HoldName(FormRecordDto r) =>
        r.Row.Reference is { Length: > 0 } reference
            ? r.Row.TypeName + " " + reference + ", answers not yet saved"
            : r.Row.TypeName + ", answers not yet saved";

    /// <summary>
    /// Write back what was kept when a record refused it, so opening
    /// it again is not showing what was then refused.
    /// </summary>
    private async Task TakeHeldAsync()
    {
        // Runs once after the first load. A held copy goes one of three ways: shown as text when
        // the form is no longer this person's, sent and reloaded when writing works, or put back
        // on the form when it does not.
        if (Embedded || _rec is not { } r) return;
        if (Held.Held(Id) is not { } held) return;
        if (!r.CanWrite)
        {
            // The form is no longer this person's to write, so what was
            // typed is shown for passing on and the copy let go.
            var lines = held.Answers
                .Where(a => a.Value is { IsEmpty: false } v
                    && !string.IsNullOrEmpty(v.Text)
                    && !FormAnswerChanges.Same(a.Value, held.Loaded.GetValueOrDefault(a.Key)))
                .Select(a => (r.Body.Field(a.Key)?.Label ?? a.Key) + ": " + a.Value.Text);
            _message = HeldNotYoursWords + " " + string.Join(" · ", lines);
            Held.Release(Id);
            return;
        }
        // The copy is sent as it was held, with its own loaded answers, not the ones just read.
        var (outcome, reason) = await Held.SendAsync(Id);
        if (outcome == HeldSend.Saved)
        {
            // The answers went through. Show what the form now says
            // and say so.
            try { Show(await Api.GetFormAsync(Id)); }
            catch (Exception) { /* showing is a courtesy */ }
            _heldNote = HeldSavedWords;
            return;
        }

        // Keys from both sides are walked, so an answer cleared before the copy was held is
        // cleared again. Trace: loaded {a:"x"} and typed {} give key a, typed null and was "x".
        // These are not the same, so a is removed from the form.
        foreach (var key in held.Answers.Keys.Union(held.Loaded.Keys).ToList())
        {
            var typed = held.Answers.GetValueOrDefault(key);
            var was = held.Loaded.GetValueOrDefault(key);

            if (FormAnswerChanges.Same(typed, was)) continue;

            // Answers the person did not change are skipped, so the server's newer values stay for
            // those keys.
            if (typed is not null && !typed.IsEmpty) _answers[key] = typed;
            else _answers.Remove(key);
        }

        _message = outcome == HeldSend.Refused && reason is { Length: > 0 } refusal
            ? refusal + " " + HeldBackWords
            : HeldBackWords;
        // The restored answers now differ from the saved ones, so SyncHold holds them again under
        // the new record.
        SyncHold();
    }

    [CascadingParameter] public WindowLifetime Lifetime { get; set; }

    /// <summary>
    /// What is typed but not yet written, and therefore still wanted.
    /// </summary>
    private bool HoldsTyping
    {
        get
        {
            // False before load and whenever the form cannot be written, so a read-only form never
            // counts as unsaved.
            if (_rec is not { } r || !r.CanWrite) return false;
            return Answers(_answers) != Answers(_saved);
        }
    }

    /// <summary>
    /// One shape for both sides, so a blank answer and a missing one
    /// are the same thing rather than always "not the same".
    /// </summary>
    private static string Answers(IReadOnlyDictionary<string, FormValue> answers) =>
        FormFingerprint.Of(answers.Where(a => !a.Value.IsEmpty)
            .OrderBy(a => a.Key, StringComparer.Ordinal)
            .Select(a => new { a.Key, a.Value }).ToList());

    /// <summary>
    /// Both dictionaries are copied as the request is built, so typing after that does not alter
    /// what the request carries.
    /// </summary>
    private SaveFormAnswersRequest Request(string note = null, bool andApprove = false) =>
        new(new Dictionary<string, FormValue>(_answers), note, andApprove, new Dictionary<string, FormValue>(_base));

    protected override async Task OnInitializedAsync()
    {
        // ??= keeps the registration to one. The pill's callback is RefreshForPillAsync.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        try
        {
            var loaded = await Api.GetFormAsync(Id);
            // A staff review opens on its own page.
            if (!Embedded && loaded.Row is { StaffReviewId: { } reviewId, SubjectId: { } subjectId })
            {
                // The staff review page takes over and replaces this history entry. _rec stays
                // null, so this view only ever shows loading.
                Nav.NavigateTo($"/people/{subjectId}/reviews/{reviewId}?from=forms", false, true);
                return;
            }
            // TakeHeldAsync needs the record and the loaded answers in place, so Show runs first.
            // The source is told it is loaded only after any held answers are dealt with.
            Show(loaded);
            await TakeHeldAsync();
            _freshnessSource?.Loaded();
            Recount();
        }
        catch (Exception ex)
        {
            // A server refusal shows its own message. Any other failure is taken as no answer,
            // since _rec is still null and the error card shows.
            _failure = ex is ApiException api ? api.Message
                : "The server did not answer. Check the connection and try again.";
        }
    }

    private void Show(FormRecordDto r)
    {
        // Three separate copies, so typing into _answers leaves the saved and loaded baselines
        // untouched.
        _rec = r;
        _answers = new Dictionary<string, FormValue>(r.Answers);
        _saved = new Dictionary<string, FormValue>(r.Answers);
        _base = new Dictionary<string, FormValue>(r.Answers);
        // Both refreshes start without waiting. Each one clears its own preview on forms of
        // another type.
        _ = RefreshLeaveAsync();
        _ = RefreshCashOutAsync();
    }

    private void OnChanged((string key, FormValue value) change)
    {
        // A null value removes the key, so a cleared field is absent rather than present and
        // empty.
        if (change.value is null) _answers.Remove(change.key);
        else _answers[change.key] = change.value;
        // Only the problem for the changed field is dropped; the rest stay marked.
        _problems = _problems.Where(p => p.Field != change.key).ToList();
        _leaveWarned = false;
        // On a leave, setting "span" to a whole-day value lets EntireDayChanges set or clear the
        // other answers that go with it.
        if (_rec is { } current && PfLeaveRules.IsLeave(current.Row.TypeKey)
            && change.key == "span" && PfLeaveRules.Whole(_answers))
        {
            foreach (var (key, value) in PfLeaveRules.EntireDayChanges(_answers, true))
            {
                if (value is null) _answers.Remove(key);
                else _answers[key] = value;
            }
        }
        // The leave preview is read again only for the author at no particular step, and only when
        // the changed key feeds the preview.
        if (_rec is { CanWrite: true, WriteStep: null } leaving
            && PfLeaveRules.IsLeave(leaving.Row.TypeKey) && PfLeaveRules.Feeds(change.key))
            _ = RefreshLeaveAsync();
        if (_rec is { CanWrite: true, WriteStep: null } cashing
            && PfCashOutRules.IsCashOut(cashing.Row.TypeKey) && PfCashOutRules.Feeds(change.key))
            _ = RefreshCashOutAsync();
        // Every change updates the copy kept on this computer, so a close or crash keeps the
        // latest typing.
        _heldNote = null;
        SyncHold();
    }

    /// <summary>
    /// The record on screen. Null until the first read works, and replaced by Show and OnUploaded.
    /// </summary>
    private FormRecordDto _rec;
    /// <summary>
    /// What is typed now. It is handed to the fields, the bar and every write.
    /// </summary>
    private Dictionary<string, FormValue> _answers = new();
    /// <summary>
    /// What the server last accepted. HoldsTyping compares against this, and a leave save moves its
    /// own keys into it.
    /// </summary>
    private Dictionary<string, FormValue> _saved = new();
    /// <summary>
    /// The answers as loaded. Sent as Loaded with every write, so the server can tell when the form
    /// changed underneath. OnUploaded and Show are the only places that change it.
    /// </summary>
    private Dictionary<string, FormValue> _base = new();
    private List<FormProblem> _problems = new();
    /// <summary>
    /// Keys of the leave's shifts chosen as whole, compared ordinally. Sent with the preview read
    /// and with Approve.
    /// </summary>
    private readonly HashSet<string> _whole = new(StringComparer.Ordinal);
    /// <summary>
    /// Lets one save before a leave read run at a time.
    /// </summary>
    private readonly SemaphoreSlim _leaveKeep = new(1, 1);
    private string _message;
    private string _failure;
    /// <summary>
    /// Set for the length of each server move. It disables the bar and holds off pill reloads and
    /// saves on leaving.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// The panel open in the compose area, or null when none is. Bar buttons are hidden while it is
    /// set.
    /// </summary>
    private ThreadAct? _act;
    private string _actFailure;
    /// <summary>
    /// The shifts the leave covers, read for this form. Null on every
    /// other form.
    /// </summary>
    private PfLeave _leave;
    private PfCashOut _cashOut;
    /// <summary>
    /// Raised on every cash-out read and on every clear. A read whose number no longer matches when
    /// it ends drops its result.
    /// </summary>
    private int _cashOutGen;
    /// <summary>
    /// Filled by FormChangePart and sent as Apply with Approve, only while the form is deciding a
    /// change.
    /// </summary>
    private List<string> _changeKeys;
    private int? _issueItemId;
    private int? _takeBackItemId;
    /// <summary>
    /// The same scheme as _cashOutGen, for leave reads.
    /// </summary>
    private int _leaveGen;

    private async Task RefreshCashOutAsync()
    {
        // Forms of another type, or in a state without a preview, raise the number so any read
        // still running is ignored, then clear the preview.
        if (_rec is not { } record || !PfCashOutRules.IsCashOut(record.Row.TypeKey) || !PfCashOutRules.Previews(record.Row.State))
        {
            _cashOutGen++;
            _cashOut = null;
            return;
        }
        var gen = ++_cashOutGen;
        // A preview already shown is kept and marked as being read, so the card does not go blank
        // while the new one comes.
        _cashOut = _cashOut?.Preview is { } held ? new PfCashOut(held, true, null, null) : _cashOut;
        await InvokeAsync(StateHasChanged);
        var next = await PfCashOutRules.ReadAsync(Api, record, _answers, _cashOut);
        // Trace: two quick changes take numbers 1 and 2. When read 1 ends, _cashOutGen is 2, so
        // its result is dropped and only read 2 is shown.
        if (gen != _cashOutGen) return;
        _cashOut = next;
        await InvokeAsync(StateHasChanged);
    }

    private async Task ChooseSplitAsync((string key, bool whole) choice)
    {
        // HashSet Add and Remove return false when nothing changed, so choosing what is already
        // chosen does not read the preview again.
        if (!(choice.whole ? _whole.Add(choice.key) : _whole.Remove(choice.key))) return;
        await RefreshLeaveAsync();
    }

    private RenderFragment FormCard(FormRecordDto r, PfLeave leave) => __builder =>
    {
        __builder.OpenElement(268, "div");
        __builder.AddAttribute(269, "class", "fm-card fm-card-form");
        // The trail name is put on the card only while it can be written.
        __builder.AddAttribute(270, "data-flow", r.CanWrite ? TrailFlow : null);
        __builder.OpenComponent<FormFieldsView>(271);
        __builder.AddComponentParameter(272, "Body", r.Body);
        __builder.AddComponentParameter(273, "Answers", (IReadOnlyDictionary<string, FormValue>)_answers);
        __builder.AddComponentParameter(274, "Writing", r.CanWrite);
        __builder.AddComponentParameter(275, "WriteStep", r.WriteStep);
        __builder.AddComponentParameter(276, "Reached", r.Reached);
        __builder.AddComponentParameter(277, "Problems", (IReadOnlyList<FormProblem>)_problems);
        __builder.AddComponentParameter(278, "ClientName", r.Row.ClientName);
        __builder.AddComponentParameter(279, "Changed", EventCallback.Factory.Create<(string, FormValue)>(this, OnChanged));
        __builder.AddComponentParameter(280, "RecordId", Id);
        __builder.AddComponentParameter(281, "Documents", r.Documents);
        __builder.AddComponentParameter(282, "Uploaded", EventCallback.Factory.Create<FormRecordDto>(this, (Action<FormRecordDto>)OnUploaded));
        __builder.AddComponentParameter(283, "Quiz", r.Quiz);
        __builder.AddComponentParameter(284, "Send", EventCallback.Factory.Create(this, () => RunAsync(ThreadAct.Send)));
        __builder.AddComponentParameter(285, "SelfAnswers", SelfAnswers);
        __builder.AddComponentParameter(286, "Recent", r.Recent);
        __builder.AddComponentParameter(287, "OnOpen", EventCallback.Factory.Create<int>(this, OnOpen));
        // True on a form shown on its own page, false when embedded.
        __builder.AddComponentParameter(288, "Record", !Embedded);
        __builder.AddComponentParameter(289, "PartsBy", r.PartsBy);
        __builder.AddComponentParameter(290, "AuthorName", r.Row.AuthorName);
        __builder.AddComponentParameter(291, "ReadsEveryAnswer", r.FromLegacy);
        __builder.AddComponentParameter(292, "Leave", leave);
        __builder.AddComponentParameter(293, "CashOut", _cashOut);
        __builder.CloseComponent();
        __builder.CloseElement();
    };

    /// <summary>
    /// A leave form whose available decisions include Approve.
    /// </summary>
    private static bool LeaveDeciding(FormRecordDto r) =>
        PfLeaveRules.IsLeave(r.Row.TypeKey) && r.Decisions.Contains(FormDecision.Approve);

    /// <summary>
    /// Whether the answers the leave is read from differ from what was
    /// last saved.
    /// </summary>
    private bool LeaveTyped()
    {
        // Only the answers that feed the leave preview are compared, so typing elsewhere on the
        // form does not trigger a save.
        static IReadOnlyDictionary<string, FormValue> Of(IReadOnlyDictionary<string, FormValue> answers) =>
            answers.Where(a => PfLeaveRules.Feeds(a.Key)).ToDictionary(a => a.Key, a => a.Value);
        return Answers(Of(_answers)) != Answers(Of(_saved));
    }

    /// <summary>
    /// Read the shifts the leave covers. The server reads them from
    /// what is saved, so where the author has changed the type or the
    /// dates those are written first.
    /// </summary>
    private async Task RefreshLeaveAsync()
    {
        // On other forms, or states where no shifts are read, the number is raised and the preview
        // cleared, as with cash out.
        if (_rec is not { } r || !PfLeaveRules.IsLeave(r.Row.TypeKey) || !PfLeaveRules.Reads(r.Row.State))
        {
            _leaveGen++;
            _leave = null;
            return;
        }
        var gen = ++_leaveGen;
        var authorWriting = r.CanWrite && r.WriteStep == null;
        // What was last read is left where it is, marked as being read,
        // until the new one arrives.
        if (PfLeaveRules.Previews(r.Row.State) || _leave is not null)
            _leave = new PfLeave(_leave?.Preview, true, null, null, false, false);
        await InvokeAsync(StateHasChanged);
        PfLeave next;
        try
        {
            // The server reads shifts from saved answers. So the author's changed type or dates
            // are saved first, and only when they differ from what was saved.
            if (authorWriting && LeaveTyped())
            {
                Dictionary<string, FormValue> sent;
                FormMoveResultDto kept;
                // One save runs at a time. A read overtaken while waiting for its turn returns
                // before sending anything.
                await _leaveKeep.WaitAsync();
                try
                {
                    if (gen != _leaveGen) return;
                    sent = new Dictionary<string, FormValue>(_answers);
                    kept = await Api.SaveFormAnswersAsync(Id, new SaveFormAnswersRequest(sent, null, false, new Dictionary<string, FormValue>(_base)));
                }
                finally { _leaveKeep.Release(); }
                // Checked again after the save, since a newer change may have started meanwhile.
                if (gen != _leaveGen) return;
                if (!kept.Ok)
                {
                    // A refused save keeps the earlier shifts and says why, without retrying until
                    // the type or dates change again.
                    _leave = new PfLeave(_leave?.Preview, false,
                        "Your answers could not be kept just now, so the shifts were not read. "
                        + "They are read again when you next change the type or the dates.", null, false, false);
                    await InvokeAsync(StateHasChanged);
                    return;
                }
                // Only the leave keys of _saved move to what was sent. Other unsaved typing still
                // counts for HoldsTyping. _base is not changed.
                foreach (var entry in sent.Where(a => PfLeaveRules.Feeds(a.Key)))
                    _saved[entry.Key] = entry.Value;
                foreach (var key in _saved.Keys.Where(k => PfLeaveRules.Feeds(k) && !sent.ContainsKey(k)).ToList())
                    _saved.Remove(key);
            }
            // Whole shifts are sent only when some are chosen and this viewer is deciding the
            // leave.
            var preview = _whole.Count > 0 && LeaveDeciding(r)
                ? await Api.PreviewLeaveFormAsync(Id, _whole)
                : await Api.PreviewLeaveFormAsync(Id, null);
            // A null preview gives a plain message. An incomplete preview asks for type and dates
            // only of someone who is not the author writing, since the author sees the fields
            // themselves.
            next = preview is null
                ? new PfLeave(null, false, "The shifts this leave covers could not be read for this form.", null, false, false)
                : new PfLeave(preview, false, null,
                    preview.Incomplete && !authorWriting
                        ? "Choose the leave type and the start and end dates to see the shifts this leave covers."
                        : null,
                    false, false);
        }
        catch (Exception ex)
        {
            // A failed read keeps the earlier shifts and adds the reason from ex.ToClause.
            next = new PfLeave(_leave?.Preview, false, "The shifts this leave covers could not be read: " + ex.ToClause(), null, false, false);
        }
        if (gen != _leaveGen) return;
        // Shows decides from the state and the preview whether anything is kept; otherwise _leave
        // becomes null and no leave parts render.
        _leave = PfLeaveRules.Shows(r.Row.State, next.Preview) ? next : null;
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Sends the leave and approves it in one go, where the preview
    /// allows it.
    /// </summary>
    private async Task SendAndApproveAsync()
    {
        // A successful submit can come back with a note. MoveAsync cleared _message when it began,
        // so the note is set afresh here. Unlike Send, this is not marked on the trail.
        var result = await MoveAsync(() => Api.SubmitFormAsync(Id, Request(andApprove: true)));
        if (result is { Ok: true } && result.Message is { Length: > 0 } note)
            _message = note;
    }

    /// <summary>
    /// Offered only when the preview allows it and the bar offers Send. Without a leave preview, it
    /// is never offered.
    /// </summary>
    private bool OffersSendAndApprove(ThreadBar bar) =>
        _leave?.Preview is { CanSendAndApprove: true }
        && bar.Buttons.Any(b => b.Act == ThreadAct.Send);

    /// <summary>
    /// What was written back by an upload. Only the file and photo
    /// answers are taken from the record; everything else typed stays.
    /// </summary>
    private void OnUploaded(FormRecordDto rec)
    {
        // Show is not used, because it would overwrite everything typed and start the previews
        // again.
        var kept = _answers;
        _rec = rec;
        _answers = kept;
        // File and photo answers are set from the record in all three dictionaries alike. An
        // upload then never counts as unsaved typing, and the next write's loaded answers match
        // the server for those fields.
        foreach (var f in rec.Body.AllFields().Where(f =>
            f.Kind is FormFieldKind.Documents or FormFieldKind.Photo))
        {
            if (rec.Answers.TryGetValue(f.Key, out var v))
            {
                _answers[f.Key] = v;
                _saved[f.Key] = v;
                _base[f.Key] = v;
            }
            else
            {
                _answers.Remove(f.Key);
                _saved.Remove(f.Key);
                _base.Remove(f.Key);
            }
        }
    }

    /// <summary>
    /// Open the control it is about. Answering only happens from there.
    /// </summary>
    private Task Open(ThreadAct act)
    {
        // A failure left from an earlier panel is cleared before the new one opens.
        _actFailure = null;
        _act = act;
        return Task.CompletedTask;
    }

    /// <summary>
    /// A bar button. Save and Send are marked on the trail; a button
    /// with no move of its own opens the panel for it.
    /// </summary>
    private Task RunAsync(ThreadAct act) => act switch
    {
        ThreadAct.Save => TrailedAsync(MoveAsync(() => Api.SaveFormAnswersAsync(Id, Request()), keepAnswers: true, saves: true), ends: false),
        ThreadAct.Send => TrailedAsync(MoveAsync(() => Api.SubmitFormAsync(Id, Request())), ends: true),
        ThreadAct.Discard => DiscardAsync(),
        ThreadAct.TakeQuizAgain => MoveAsync(() => Api.TakeFormQuizAgainAsync(Id)),
        ThreadAct.HandBack => MoveAsync(() => Api.ReplyFormAsync(Id, "")),
        ThreadAct.ApproveCancellation => MoveAsync(() => Api.DecideFormCancellationAsync(Id, true, null)),
        ThreadAct.ApproveEndEarly => MoveAsync(() => Api.DecideLeaveEndEarlyAsync(Id, true, null)),
        ThreadAct.WithdrawEndEarly => MoveAsync(() => Api.WithdrawLeaveEndEarlyAsync(Id)),
        ThreadAct.Acknowledge => MoveAsync(() => Api.DecideFormAsync(Id, new FormDecideRequest { Decision = FormDecision.Acknowledge, Answers = _answers, Loaded = _base })),
        // The first open action that is mine.
        ThreadAct.MarkDone =>
            _rec?.Actions.FirstOrDefault(a => a.DoneAt is null && a.IsMine) is { } mine
                ? DoneAsync(mine.Id)
                : Task.CompletedTask,

        ThreadAct.SendLinkAgain => LinkAsync(again: true),
        ThreadAct.CancelLink => LinkAsync(again: false),

        _ => Open(act),
    };

    /// <summary>
    /// What the panel commits. Raising a linked form opens the new one.
    /// </summary>
    private async Task CommitAsync(FormActInput input)
    {
        // The act and the trail name are captured before the move, because MoveAsync replaces the
        // record before the result is checked.
        var act = input.Act;
        var flow = TrailFlow;
        // Only AddAction keeps typing across the reload; every other commit shows the answers as
        // the server returns them. Failures are shown in the panel, not the bar.
        var result = await MoveAsync(() => (act switch
        {
            ThreadAct.Approve => Api.DecideFormAsync(Id, new FormDecideRequest
            {
                Decision = FormDecision.Approve,
                Answers = _answers,
                Loaded = _base,
                Note = NullIfEmpty(input.Note),
                Actions = input.Actions.ToList(),
                RaiseLevelTo = input.RaiseTo,
                Apply = _rec is { } deciding && PfChangeRules.Deciding(deciding) ? _changeKeys : null,
                IssueItemId = _issueItemId,
                TakeBackItemId = _takeBackItemId,
                // Which of the leave's shifts are taken whole.
                WholeShifts = _rec is { } leaving && LeaveDeciding(leaving) && _whole.Count > 0
                    ? _whole.ToList() : null,
            }),
            ThreadAct.SendBack => Api.DecideFormAsync(Id, new FormDecideRequest
            {
                Decision = FormDecision.SendBack,
                Note = input.Note,
                SendBackTo = input.SendBackTo,
                Answers = _answers,
                Loaded = _base,
            }),
            ThreadAct.Ask => Api.DecideFormAsync(Id, new FormDecideRequest
            {
                Decision = FormDecision.Ask,
                Note = input.Note,
                ToUserId = input.PersonId,
                Answers = _answers,
                Loaded = _base,
            }),
            ThreadAct.HandOn => Api.DecideFormAsync(Id, new FormDecideRequest
            {
                Decision = FormDecision.HandOn,
                Note = NullIfEmpty(input.Note),
                ToUserId = input.PersonId,
                Answers = _answers,
                Loaded = _base,
            }),
            ThreadAct.Decline => Api.DecideFormAsync(Id, new FormDecideRequest { Decision = FormDecision.Decline, Note = input.Note }),
            ThreadAct.Reply => Api.ReplyFormAsync(Id, input.Note),
            ThreadAct.ReplyAndSend => Api.SubmitFormAsync(Id, Request(note: NullIfEmpty(input.Note))),
            ThreadAct.Withdraw => Api.WithdrawFormAsync(Id, NullIfEmpty(input.Note)),
            ThreadAct.RequestCancellation => Api.RequestFormCancellationAsync(Id, input.Note),
            ThreadAct.KeepAfterCancellation => Api.DecideFormCancellationAsync(Id, false, input.Note),
            ThreadAct.EndLeaveEarly => Api.AskLeaveEndEarlyAsync(Id, input.Due.GetValueOrDefault(), input.Note),
            ThreadAct.DeclineEndEarly => Api.DecideLeaveEndEarlyAsync(Id, false, input.Note),
            ThreadAct.RaiseLinked => Api.RaiseLinkedFormAsync(Id, input.TypeKey ?? ""),
            ThreadAct.SendBackWithActions => Api.DecideFormAsync(Id, new FormDecideRequest
            {
                Decision = FormDecision.SendBackWithActions,
                Note = NullIfEmpty(input.Note),
                Answers = _answers,
                Loaded = _base,
                Actions = input.Actions.ToList(),
            }),
            ThreadAct.GiveOut or ThreadAct.MoreActions => Api.DecideFormAsync(Id, new FormDecideRequest
            {
                Decision = FormDecision.GiveOut,
                Note = NullIfEmpty(input.Note),
                Answers = _answers,
                Loaded = _base,
                Actions = input.Actions.ToList(),
                Assign = input.Assign is { } a ? a.ToDictionary(kv => kv.Key, kv => kv.Value)
                    : new Dictionary<int, int>(),
            }),
            _ => Api.AddFormActionAsync(Id, new AddFormActionRequest(
                input.Note, input.PersonId, input.Due, input.Must, null)),
        }), keepAnswers: act == ThreadAct.AddAction, inCompose: true);
        // Success closes the panel. ReplyAndSend ends the attempt on the trail, and a raised
        // linked form is opened by its new id.
        if (result is { Ok: true })
        {
            _act = null;
            if (act == ThreadAct.ReplyAndSend) EditorTrail.Saved(Js, flow);
            if (act == ThreadAct.RaiseLinked && result.NewRecordId is { } inId)
                await OnOpen.InvokeAsync(inId);
        }
    }

    /// <summary>
    /// Blank and whitespace-only notes become null. Only the branches that call this clean their
    /// notes; the rest send them as typed.
    /// </summary>
    private static string NullIfEmpty(string s) => string.IsNullOrWhiteSpace(s) ? null : s;

    /// <summary>
    /// The form this is, on the trail. Null until it has loaded.
    /// </summary>
    private string TrailFlow => _rec is { } r ? EditorTrail.Flow("form", r.Row.TypeKey) : null;

    /// <summary>
    /// Marks the trail once the move has gone through: saved where it
    /// ends the attempt, kept where it does not.
    /// </summary>
    private async Task TrailedAsync(Task<FormMoveResultDto> move, bool ends)
    {
        // MoveAsync has already begun and has not yet replaced the record, so this names the form
        // as it was when the button was pressed.
        var flow = TrailFlow;
        var result = await move;
        // A refused move, or one that threw and gave null, leaves the trail unmarked.
        if (result is not { Ok: true }) return;
        if (ends) EditorTrail.Saved(Js, flow);
        else EditorTrail.Kept(Js, flow);
    }

    /// <summary>
    /// Remove this draft. What the server refuses is shown here.
    /// </summary>
    private async Task DiscardAsync()
    {
        // Discard does not go through MoveAsync: it reads nothing back and leaves as soon as it
        // succeeds.
        _busy = true;
        try
        {
            var result = await Api.DiscardFormAsync(Id);
            if (result.Ok)
            {
                // Closed on the server, so a copy held for it has
                // nothing left to go to and is cleared.
                Held.Release(Id);
                // _gone stops Dispose from saving answers or closing a draft that is already gone.
                _gone = true;
                Recount();
                await OnBack.InvokeAsync();
            }
            else
            {
                _message = result.Message;
            }
        }
        catch (Exception ex)
        {
            _message = ex is ApiException api
                ? api.Message : "The server did not answer. Nothing was changed.";
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// The answers are kept across the reload, so marking an action done does not throw away
    /// typing.
    /// </summary>
    private async Task DoneAsync(int actionId) => await MoveAsync(() =>
        Api.FormActionDoneAsync(actionId, null), keepAnswers: true);

    /// <summary>
    /// Sends feedback on the form. True when it went through.
    /// </summary>
    private async Task<bool> FeedbackAsync(string note)
    {
        // True only for an Ok result; a refusal or a thrown call gives false.
        var result = await MoveAsync(() => Api.FormFeedbackAsync(Id, note), keepAnswers: true);
        return result is { Ok: true };
    }

    private async Task LinkAsync(bool again)
    {
        // Does nothing on a form with no sent link.
        if (_rec?.SentLink is not { } link) return;
        _busy = true;
        _message = null;
        try
        {
            var result = again
                ? await Api.SendInviteAgainAsync(link.InvitationId)
                : await Api.RevokeInviteAsync(link.InvitationId);
            // The message and each problem are joined with spaces, skipping empty ones. For
            // example, a null message with problems "a" and "b" reads "a b".
            if (!result.Ok)
                _message = string.Join(" ", new[] { result.Message }
                    .Concat(result.Problems).Where(x => !string.IsNullOrEmpty(x)));
            // Read again so the panel shows the link as it now is.
            Show(await Api.GetFormAsync(Id));
        }
        catch (Exception ex)
        {
            _message = ex is ApiException api
                ? api.Message : "The server did not answer. Nothing was changed.";
        }
        finally { _busy = false; }
    }

    private void Recount()
    {
        // Both refreshes start without waiting. The to-do count is refreshed only once it has a
        // value, so a count never read stays unread.
        Owed.RefreshAsync(Api);
        if (ToDoListCount.Count is not null)
            ToDoListCount.RefreshAsync(Api);
    }

    /// <summary>
    /// For a move that changes who the form is with, so the record
    /// has to be read again and the queues with it.
    /// </summary>
    private async Task<FormMoveResultDto> MoveAsync(Func<Task<FormMoveResultDto>> move, bool keepAnswers = false, bool inCompose = false, bool saves = false)
    {
        // What was typed when this request left.
        var sent = new Dictionary<string, FormValue>(_answers);
        // The baselines are taken before the await, because Show replaces both fields when the
        // record returns.
        var before = _saved;
        var loaded = _base;
        _busy = true;
        _message = null;
        _actFailure = null;
        try
        {
            // On failure, the caller gets the result back and the message goes to the panel when
            // inCompose is set. A thrown call gives null, so callers test for Ok.
            var result = await move();
            if (result.Ok && result.Record is { } shown)
            {
                var kept = _answers;
                Show(shown);
                if (keepAnswers && shown.CanWrite)
                {
                    // Typing is moved onto the server's answers, using the answers loaded before
                    // the move as the common ground.
                    _answers = FormAnswerChanges.Rebase(kept, loaded, shown.Answers);
                    // For a save, what was sent becomes the saved baseline, so anything typed
                    // during the request still counts as unsaved. Other moves keep the earlier
                    // baseline.
                    _saved = FormAnswerChanges.Rebase(saves ? sent : before, loaded, shown.Answers);
                }
                _problems = new();
                _heldNote = null;
                // With the new record and baselines in place, SyncHold keeps or releases the local
                // copy to match.
                SyncHold();
                // A save can come back with a note, shown above the buttons.
                if (saves && result.Message is { Length: > 0 } note)
                    _message = note;
                Recount();
                await Moved.InvokeAsync();
                return result;
            }
            if (result.Ok)
            {
                // A move that returns no record is still counted and told.
                Recount();
                await Moved.InvokeAsync();
                return result;
            }
            // The server's problems replace the old ones and mark fields on the form.
            _problems = result.Problems;
            if (inCompose) _actFailure = result.Message ?? "It was not saved.";
            else _message = result.Message;
            return result;
        }
        catch (Exception ex)
        {
            var text = ex is ApiException api
                ? api.Message : "The server did not answer. Nothing was changed.";
            if (inCompose) _actFailure = text;
            else _message = text;
            return null;
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// The answers kept on this computer: held and released by SyncHold, and read, sent and
    /// released by TakeHeldAsync and the leave paths.
    /// </summary>
    [Inject] private HeldFormAnswers Held { get; set; }
    [Inject] private IJSRuntime Js { get; set; }
    [Inject] private NavigationManager Nav { get; set; }
    [Inject] private EditorRegistry Editors { get; set; }
    [Inject] private ToDoListCount ToDoListCount { get; set; }
    [Inject] private FormsOwed Owed { get; set; }
    [Inject] private IRaldalioApiClient Api { get; set; }
}

/*
 * Runs a feedback dialog, built in code rather than markup, that moves through six phases: closed,
 * form, marking, retaking, sending and sent. Opening reads the screen's name and route, tries to
 * take a picture of the screen, and only then shows the form. In marking, boxes dragged in the
 * browser come back through BoxDrawn into two lists. Sending collects clicks, open records and
 * page facts, paints the hidden areas out in the browser, posts the report with retries while the
 * connection is down, and then uploads the picture against the new report id. _phase decides what
 * is drawn and which handlers act, and every browser call goes through one lazily imported module;
 * JS work that needs rendered elements waits for OnAfterRenderAsync.
 */
using System.Text.Json;
using EvtaRel.UI.Components;
using EvtaRel.UI.Help;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.OfflineSignIn;
using EvtaRel.UI.Services.SaveStatus;
using EvtaRel.UI.Services.ViewAs;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.AppFeedback;

/// <summary>
/// Send feedback: a problem, an idea or a question, opened by itself or from
/// Ask Raldalio, with a picture of the screen that can be marked before it
/// is sent, and what was on screen when the form was opened.
/// </summary>
public class SendFeedbackForm : ComponentBase, IAsyncDisposable
{
    /// <summary>The thanks shown when there is no reports list to point to.</summary>
    public const string NoReportsListThanks =
        "Thank you, we have it. The Raldalio team reads every report, and gets "
        + "in touch with your pharmacy if they need to know more.";

    /// <summary>
    /// Script module imported on first use and cached in _module. Every browser call in this class
    /// shares that one import, whichever call comes first.
    /// </summary>
    const string Module = "./_content/EvtaRel.UI/feedback.js";

    /// <summary>Focus starts here when the form opens.</summary>
    const string WordsId = "fbk-words";

    /// <summary>Seconds before a retaken picture.</summary>
    const int RetakeSeconds = 5;

    /// <summary>
    /// Subtitle shown in place of the screen name while the phase is Marking.
    /// </summary>
    const string MarkingSub = "Drag a box over what you mean. Hide blacks out a name or anything private: "
        + "it is removed from the picture on this computer, before it is sent.";
    /// <summary>
    /// The two drag modes. BoxDrawn receives the mode back from the browser and files a box under
    /// hidden only for the exact "hide" string; any other mode string goes to highlights.
    /// </summary>
    const string ModeHighlight = "highlight";
    const string ModeHide = "hide";

    /// <summary>
    /// How the form was opened. It sets the title, placeholder, notes, extra facts and default kind
    /// (Reset copies its Kind into _picked). OpenAsync replaces it on each open, and Reset and
    /// CloseAsync leave it alone.
    /// </summary>
    FeedbackOpening _from = FeedbackOpening.Problem;
    /// <summary>
    /// The one state that the render, the handlers and OnAfterRenderAsync all check; most handlers
    /// return early when the phase is not theirs.
    /// </summary>
    Phase _phase = Phase.Closed;
    /// <summary>
    /// Set for the whole of OpenAsync's picture-taking await, so a second open that arrives
    /// meanwhile is turned away.
    /// </summary>
    bool _opening;
    /// <summary>
    /// True while a send carries on with the dialog hidden (see KeepWorking). DialogOpen is false
    /// then, and a reopen only clears this flag.
    /// </summary>
    bool _background;
    string _words = string.Empty;
    string _expected = string.Empty;
    /// <summary>
    /// Null means no chip picked; KindNow then falls back to the opening through
    /// FeedbackFormRules.KindAtSend. Pick clears it when the same chip is pressed twice.
    /// </summary>
    FeedbackKind? _picked;
    /// <summary>
    /// _mayUrgent is asked of the server after each open and is false when that call fails. _urgent
    /// is forced off when the server says no, and is checked against _mayUrgent again when the
    /// request is built.
    /// </summary>
    bool _mayUrgent;
    bool _urgent;

    // What this screen was. A route name.
    string _screen = "Unknown screen";
    /// <summary>
    /// Placeholders until ReadScreen runs on open.
    /// </summary>
    string _route = "/";

    // The screen as it was when the person opened this, and what it carries.
    byte[]? _picture;
    /// <summary>
    /// The "Send this picture" tick. OpenMarking and the Highlight and Hide buttons need it, and
    /// SendAsync sends no picture without it.
    /// </summary>
    bool _sendPicture;
    /// <summary>
    /// _pictureShown and _markingOn make OnAfterRenderAsync push the picture and start drag
    /// handling once per marking session. Both are reset on any render outside marking, so the next
    /// session starts again on fresh elements.
    /// </summary>
    bool _pictureShown;
    bool _markingOn;
    /// <summary>
    /// Current drag mode while marking; null outside marking.
    /// </summary>
    string? _mode;
    /// <summary>
    /// Boxes as FeedbackFormRules.Box returns them. BoxDrawn caps each list at 12, and both lists
    /// are emptied by Reset, ClearMarks and a successful retake.
    /// </summary>
    readonly List<FeedbackBox> _highlights = [];
    readonly List<FeedbackBox> _hidden = [];
    /// <summary>
    /// When true, the form footer becomes the "Throw away what you wrote?" question.
    /// </summary>
    bool _confirmDiscard;
    /// <summary>
    /// Message shown under the words field. BackToForm sets it; Pick and SendAsync clear it.
    /// </summary>
    string? _error;

    /// <summary>Sending was refused because the server has no endpoint yet.</summary>
    bool _notReady;

    // The retake countdown and the two pictures.
    int _countdown;
    /// <summary>
    /// Captured during render and usable only after that render has committed, which is why every
    /// JS call that takes one is made from OnAfterRenderAsync.
    /// </summary>
    ElementReference _img, _frame, _shot;
    /// <summary>
    /// Set when a new picture must be painted into the note's thumbnail; OnAfterRenderAsync uses it
    /// once in Form.
    /// </summary>
    bool _snapPending;
    /// <summary>
    /// Id of the element to focus after the next committed Form render; OnAfterRenderAsync clears
    /// it after one use.
    /// </summary>
    string? _focusAfter;

    /// <summary>
    /// _self is what the browser holds to call BoxDrawn. It is created on the first marking session
    /// and reused after that; DisposeAsync releases it together with the module.
    /// </summary>
    IJSObjectReference? _module;
    DotNetObjectReference<SendFeedbackForm>? _self;
    /// <summary>
    /// Registration returned by Editors.Track, released in DisposeAsync.
    /// </summary>
    IDisposable? _tracked;

    // Sending.
    readonly FeedbackSendKey _sendKey = new();
    /// <summary>
    /// Progress rows built at send time. Step finds a row by key and ignores any key that is not in
    /// the list.
    /// </summary>
    List<FeedbackSendStep> _steps = [];
    /// <summary>
    /// Set on the first connectivity failure in PostAsync; the title, the sending text and the
    /// job's line all switch on it.
    /// </summary>
    bool _waiting;
    /// <summary>
    /// Save-status job. Only KeepWorking creates one; Step and PostAsync report to it, and
    /// SendAsync or BackToForm ends it and sets it back to null.
    /// </summary>
    SaveJobHandle? _job;
    /// <summary>
    /// A new send cancels the previous token, and DisposeAsync cancels the current one. PostAsync
    /// checks it before each try and during the wait between tries.
    /// </summary>
    CancellationTokenSource? _sendCancel;
    /// <summary>
    /// Summary shown in the Sent phase; null at every other time.
    /// </summary>
    Sent? _sent;
    /// <summary>
    /// Text for the polite live region and the job: the label of the step now working, or the
    /// waiting notice.
    /// </summary>
    string _stepSaid = string.Empty;

    /// <summary>
    /// Closed and Retaking draw no dialog. Sending draws one only while it is not in the background
    /// (see DialogOpen).
    /// </summary>
    enum Phase { Closed, Form, Marking, Retaking, Sending, Sent }

    /// <summary>
    /// The three chips, drawn in this order as a radio group.
    /// </summary>
    static readonly (FeedbackKind Kind, string Label)[] KindChips =
    [
        (FeedbackKind.ReportProblem, "Something is wrong"),
        (FeedbackKind.SuggestFeature, "An idea"),
        (FeedbackKind.Question, "How do I…"),
    ];

    /// <summary>
    /// When true, OpenAsync brings Window forward, and PictureWindow does not fall back to the host
    /// from the service provider.
    /// </summary>
    [Parameter] public bool PoppedOut { get; set; }
    [Parameter] public IWindowHost? Window { get; set; }

    /// <summary>
    /// What the screen is called. A screen that already knows hands it over -
    /// a drill-down page is a real route and would say "Unknown screen"
    /// without this.
    /// </summary>
    [Parameter] public string? ScreenName { get; set; }

    /// <summary>The route it holds for the support team.</summary>
    [Parameter] public string? ScreenRoute { get; set; }

    /// <summary>
    /// Passed as it is into FeedbackFacts.From at send time.
    /// </summary>
    [Parameter] public string? Position { get; set; }

    /// <summary>
    /// When set, the finish does not point to Your reports in Help, and the
    /// report cannot be left to finish sending on its own.
    /// </summary>
    [Parameter] public bool NoReportsList { get; set; }

    /// <summary>The product named in the report; Phone or Desktop when not set.</summary>
    [Parameter] public string? App { get; set; }

    /// <summary>The window this dialog is drawn in; tracking ends when it is closed.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Most of these services are read only at send time; Pictures, Offline and Nav are also used
    /// on open and retake.
    /// </summary>
    [Inject] private HelpState Help { get; set; } = null!;
    [Inject] private SaveStatusState SaveStatus { get; set; } = null!;
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private Updates.IUpdateService Updates { get; set; } = null!;
    [Inject] private OfflineSignInFlow Offline { get; set; } = null!;
    [Inject] private ViewAsState ViewAs { get; set; } = null!;
    [Inject] private FormFactor Form { get; set; } = null!;
    [Inject] private IConnectionState Connection { get; set; } = null!;
    [Inject] private IProblemStore Problems { get; set; } = null!;
    [Inject] private IScreenPicture Pictures { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private RecentSteps Steps { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Retaking is left out, so the dialog is gone for the whole countdown and the shot after it.
    /// </summary>
    bool DialogOpen => _phase is Phase.Form or Phase.Marking or Phase.Sent
        || (_phase == Phase.Sending && !_background);

    /// <summary>What the dialog is doing, for the page.</summary>
    string PhaseName => _phase.ToString().ToLowerInvariant();

    /// <summary>The kind in force for the words and the picture default.</summary>
    FeedbackKind KindNow => FeedbackFormRules.KindAtSend(_picked, _from);

    /// <summary>
    /// Phase titles come first. Sent with no summary and every other phase fall through to the
    /// opening rules. For example, Sending with _waiting set gives "Waiting to send".
    /// </summary>
    string Title
    {
        get
        {
            switch (_phase)
            {
                case Phase.Sending:
                    return _waiting ? "Waiting to send" : "Sending your report";
                case Phase.Sent when _sent is { } s:
                    return $"Report sent · #{s.Id}";
                case Phase.Marking:
                    return "Mark the picture";
            }
            // A card opening wins over any kind. The idea title needs both the idea kind and an
            // opening that did not come from Ask; everything else is "Report a problem".
            if (_from.ForCard) return "Request a card";
            if (KindNow == FeedbackKind.SuggestFeature && !_from.FromAsk)
                return "Suggest an idea";
            return "Report a problem";
        }
    }

    /// <summary>Anything of yours on the form, words, words about an answer or marks.</summary>
    bool HasTyped => _words.Trim().Length > 0 || _expected.Trim().Length > 0
        || _highlights.Count > 0 || _hidden.Count > 0;

    /// <summary>
    /// Once _notReady is set by a not-found reply, nothing in this component resets it, so Send
    /// stays refused until the component is recreated.
    /// </summary>
    bool CanSend => _phase == Phase.Form && !_notReady
        && FeedbackFormRules.CanSend(_words, _from);

    /// <summary>
    /// No tooltip at all once the server has said not ready; otherwise it either prompts for words
    /// or gives the shortcut.
    /// </summary>
    string? SendTitle => _notReady ? null
        : !CanSend ? "Say what happened first" : "Send (Ctrl+Enter)";
    /// <summary>
    /// Same conditions as the picture taken on open, and only from the form, so the retake cannot
    /// start in any other phase.
    /// </summary>
    bool CanRetake => Pictures.CanTake && !Offline.InSitting && _phase == Phase.Form;

    /// <summary>Which guided flow this dialog is, for the step trail.</summary>
    string? TrailFlow => _phase != Phase.Form ? null
        : _from.FromAsk ? "feedback-ask"
        : _from.ForCard ? "feedback-card"
        : KindNow switch
        {
            FeedbackKind.SuggestFeature => "feedback-idea",
            FeedbackKind.Question => "feedback-question",
            _ => "feedback-problem",
        };

    /// <summary>
    /// Optional services, looked up again on each access. Each is null when not registered, so
    /// every use goes through ?..
    /// </summary>
    FeedbackOpenLog? FeedbackOpens => Provider.GetService(typeof(FeedbackOpenLog)) as FeedbackOpenLog;

    /// <summary>The record ids on screen, when that is being tracked.</summary>
    OpenRecords? Records => Provider.GetService(typeof(OpenRecords)) as OpenRecords;

    /// <summary>
    /// The App parameter wins; otherwise the form factor picks "Phone" or "Desktop".
    /// </summary>
    string Product => App ?? (Form.IsPhone ? "Phone" : "Desktop");

    /// <summary>Whose record was on screen, if any.</summary>
    string? ViewingAs => ViewAs.IsActive ? ViewAs.PersonName ?? ViewAs.RoleName : null;

    /// <summary>
    /// Registers a callback that Editors can ask for an open editor's name. It answers only while
    /// something typed sits in Form, Marking or Retaking, and null otherwise. The registration is
    /// tied to the window's Closed token, or to none when no lifetime cascades.
    /// </summary>
    protected override void OnInitialized()
    {
        _tracked = Editors.Track(
            () => _phase is Phase.Form or Phase.Marking or Phase.Retaking
                && HasTyped
                    ? EditorRegistry.Name("Feedback", _screen)
                    : null,
            Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// One DsDialog is always in the tree, with Open bound to DialogOpen. The body and footer are
    /// chosen by phase, and the dim layer and the countdown banner are drawn next to the dialog,
    /// not inside it.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDialog>(0);
        builder.AddComponentParameter(1, "Open", DialogOpen);
        builder.AddComponentParameter(2, "Wide", true);
        builder.AddComponentParameter(3, "Fit", true);
        builder.AddComponentParameter(4, "Large", _phase == Phase.Marking);
        builder.AddComponentParameter(5, "Class", "fbk-form");
        builder.AddComponentParameter(6, "Title", Title);
        builder.AddComponentParameter(7, "Sub", _phase == Phase.Marking ? MarkingSub : _screen);
        builder.AddComponentParameter(8, "OnClose", EventCallback.Factory.Create(this, OnDialogClose));
        // Focus goes to the words only in Form. In Marking, OnAfterRenderAsync moves focus to a
        // mode button through JS.
        builder.AddComponentParameter(9, "FocusId", _phase == Phase.Form ? WordsId : null);
        builder.AddComponentParameter(10, "ChildContent", (RenderFragment)(body =>
        {
            body.OpenElement(0, "div");
            body.AddAttribute(1, "class", "fbk-form-body");
            body.AddAttribute(2, "data-flow", TrailFlow);
            body.AddAttribute(3, "data-phase", PhaseName);
            if (_phase == Phase.Form) body.AddContent(4, FormBody);
            else if (_phase == Phase.Marking) body.AddContent(5, MarkingBody);
            else if (_phase == Phase.Sending) body.AddContent(6, SendingBody);
            else if (_phase == Phase.Sent) body.AddContent(7, SentBody);
            body.CloseElement();
        }));
        builder.AddComponentParameter(11, "Footer", (RenderFragment)(footer =>
        {
            // While the discard question is up it replaces the whole form footer, and the early
            // return keeps the other buttons off.
            if (_phase == Phase.Form && _confirmDiscard)
            {
                footer.AddMarkupContent(0, "<span class=\"ds-dialog-note\" role=\"alert\">Throw away what you wrote?</span>");
                footer.OpenElement(1, "button");
                footer.AddAttribute(2, "type", "button");
                footer.AddAttribute(3, "class", "pctl");
                footer.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, KeepWriting));
                footer.AddContent(5, "Keep writing");
                footer.CloseElement();
                footer.OpenElement(6, "button");
                footer.AddAttribute(7, "type", "button");
                footer.AddAttribute(8, "class", "pctl ds-dialog-go");
                footer.AddAttribute(9, "data-tone", "error");
                footer.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                footer.AddContent(11, "Throw it away");
                footer.CloseElement();
                return;
            }
            if (_phase == Phase.Marking)
            {
                // "Remove all marks" shows only when at least one box exists.
                if (_highlights.Count + _hidden.Count > 0)
                {
                    footer.OpenElement(12, "button");
                    footer.AddAttribute(13, "type", "button");
                    footer.AddAttribute(14, "class", "pctl");
                    footer.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearMarks));
                    footer.AddContent(16, "Remove all marks");
                    footer.CloseElement();
                }
                footer.OpenElement(17, "button");
                footer.AddAttribute(18, "type", "button");
                footer.AddAttribute(19, "class", "pctl ds-dialog-go");
                footer.AddAttribute(20, "id", "fbk-mark-done");
                footer.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DoneMarking));
                footer.AddContent(22, "Done");
                footer.CloseElement();
                return;
            }
            if (_phase == Phase.Form)
            {
                footer.OpenElement(23, "button");
                footer.AddAttribute(24, "type", "button");
                footer.AddAttribute(25, "class", "pctl");
                footer.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestClose));
                footer.AddContent(27, "Cancel");
                footer.CloseElement();
                footer.OpenElement(28, "button");
                footer.AddAttribute(29, "type", "button");
                footer.AddAttribute(30, "class", "pctl ds-dialog-go");
                // aria-disabled rather than disabled, so the button stays focusable and shows its
                // title. SendAsync checks CanSend itself, so a click while it is not allowed does
                // nothing.
                footer.AddAttribute(31, "aria-disabled", CanSend ? null : "true");
                footer.AddAttribute(32, "title", SendTitle);
                footer.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
                footer.AddContent(34, "Send");
                footer.CloseElement();
                return;
            }
            // With NoReportsList the sending phase has no footer at all, and OnDialogClose keeps
            // the send in the dialog.
            if (_phase == Phase.Sending && !NoReportsList)
            {
                footer.OpenElement(35, "button");
                footer.AddAttribute(36, "type", "button");
                footer.AddAttribute(37, "class", "pctl ds-dialog-go");
                footer.AddAttribute(38, "title", "Close this and carry on. The report finishes sending on its own.");
                footer.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, KeepWorking));
                footer.AddContent(40, "Keep working");
                footer.CloseElement();
                return;
            }
            if (_phase == Phase.Sent)
            {
                footer.OpenElement(41, "button");
                footer.AddAttribute(42, "type", "button");
                footer.AddAttribute(43, "class", "pctl");
                footer.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReportAnotherAsync));
                footer.AddContent(45, "Report something else");
                footer.CloseElement();
                footer.OpenElement(46, "button");
                footer.AddAttribute(47, "type", "button");
                footer.AddAttribute(48, "class", "pctl ds-dialog-go");
                footer.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                footer.AddContent(50, "Done");
                footer.CloseElement();
            }
        }));
        builder.CloseComponent();

        // The dim layer follows DialogOpen, so it is gone during the retake countdown and
        // background sends.
        if (DialogOpen)
        {
            builder.AddMarkupContent(12, "<div class=\"fbk-dim\" aria-hidden=\"true\"></div>");
        }
        // The banner is drawn outside the dialog, which is hidden in Retaking, and reads 5 down to
        // 1.
        if (_phase == Phase.Retaking && _countdown > 0)
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "fbk-count");
            builder.AddAttribute(15, "role", "status");
            builder.AddAttribute(16, "aria-live", "assertive");
            builder.AddContent(17, $"Picture in {_countdown}. Open the list or menu now.");
            builder.CloseElement();
        }
    }

    /// <summary>
    /// The form: notes for Ask or card openings, the picture note, the words field, the optional
    /// expected field and kind chips, any error, the urgent tick, and a line on what else is
    /// gathered.
    /// </summary>
    RenderFragment FormBody => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fbk-form-one");
        if (_from.FromAsk)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "fbk-asked-note");
            builder.AddMarkupContent(4, "<b>Your conversation with Ask Raldalio goes with this</b>");
            builder.OpenElement(5, "span");
            builder.AddContent(6, AskLine);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (_from.ForCard)
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "fbk-asked-note");
            builder.AddMarkupContent(9, "<b>About the dashboard's cards</b>");
            builder.OpenElement(10, "span");
            builder.AddContent(11, CardRequest.Note(Arranged));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.AddContent(12, PictureNote);

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "dfield");
        builder.AddAttribute(15, "data-big", "1");
        builder.AddAttribute(16, "data-bad", _error is null ? null : "1");
        builder.OpenElement(17, "label");
        builder.AddAttribute(18, "class", "dlab");
        builder.AddAttribute(19, "for", WordsId);
        builder.OpenElement(20, "span");
        builder.AddContent(21, FeedbackFormRules.WordsLabel(_picked, _from));
        builder.CloseElement();
        builder.OpenElement(22, "span");
        // The counter appears only from 3,600 characters; for example, 3,700 typed shows "3,700 of
        // 4,000", formatted in the current culture. Ask openings show "Optional" instead, because
        // their words are not required.
        builder.AddContent(23, _from.FromAsk ? "Optional" : _words.Length < 3600 ? "" : $"{_words.Length:N0} of {4000:N0}");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(24, "textarea");
        builder.AddAttribute(25, "id", WordsId);
        builder.AddAttribute(26, "rows", "7");
        builder.AddAttribute(27, "maxlength", 4000);
        builder.AddAttribute(28, "spellcheck", "true");
        builder.AddAttribute(29, "placeholder", WordsPlaceholder);
        builder.AddAttribute(30, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnWordsKey));
        builder.AddAttribute(31, "value", BindConverter.FormatValue(_words));
        // The binder updates _words on every input event, not only on change, so the counter,
        // CanSend and HasTyped follow each keystroke.
        builder.AddAttribute(32, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => _words = v, _words));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenComponent<DsGrammar>(33);
        builder.AddComponentParameter(34, "Value", _words);
        builder.AddComponentParameter(35, "Label", FeedbackFormRules.WordsLabel(_picked, _from));
        builder.CloseComponent();
        builder.CloseElement();

        // The expected field appears only when the rules ask for it. Pick empties _expected when a
        // new kind stops asking, so hidden text is not sent.
        if (FeedbackFormRules.AsksExpected(_picked, _from))
        {
            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "dfield");
            builder.AddMarkupContent(38, "<label class=\"dlab\" for=\"fbk-expect\"><span>What did you expect?</span><span>Optional</span></label>");
            builder.OpenElement(39, "textarea");
            builder.AddAttribute(40, "id", "fbk-expect");
            builder.AddAttribute(41, "rows", "3");
            builder.AddAttribute(42, "maxlength", 1500);
            builder.AddAttribute(43, "spellcheck", "true");
            builder.AddAttribute(44, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, OnWordsKey));
            builder.AddAttribute(45, "value", BindConverter.FormatValue(_expected));
            builder.AddAttribute(46, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => _expected = v, _expected));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenComponent<DsGrammar>(47);
            builder.AddComponentParameter(48, "Value", _expected);
            builder.AddComponentParameter(49, "Label", "What did you expect?");
            builder.CloseComponent();
            builder.CloseElement();
        }

        // Kind chips are hidden for Ask and card openings; their kind comes from the opening.
        if (!_from.FromAsk && !_from.ForCard)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "dfield");
            builder.AddMarkupContent(52, "<span class=\"dlab\" id=\"fbk-kind-l\"><span>What kind is it?</span><span>Optional</span></span>");
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "ds-chips");
            builder.AddAttribute(55, "data-cols", "3");
            builder.AddAttribute(56, "role", "radiogroup");
            builder.AddAttribute(57, "aria-labelledby", "fbk-kind-l");
            foreach (var (kind, label) in KindChips)
            {
                builder.OpenElement(58, "button");
                builder.AddAttribute(59, "type", "button");
                builder.AddAttribute(60, "class", "ds-chip");
                builder.AddAttribute(61, "role", "radio");
                builder.AddAttribute(62, "aria-checked", _picked == kind ? "true" : "false");
                // Each pass of the loop binds its own kind, so every chip's handler picks its own
                // kind.
                builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pick(kind)));
                builder.AddContent(64, label);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(65, "<span class=\"dhint\">Leave it if you are not sure: we work it out from your words.</span>");
            builder.CloseElement();
        }

        if (_error is { } bad)
        {
            builder.OpenElement(66, "span");
            builder.AddAttribute(67, "class", "dbad");
            builder.AddAttribute(68, "role", "alert");
            builder.AddContent(69, bad);
            builder.CloseElement();
        }

        // The urgent tick is offered only when the server allowed it on this open.
        if (FeedbackText.OffersUrgent(_mayUrgent, adding: false))
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "dfield");
            builder.OpenComponent<DsInputCheckbox>(72);
            builder.AddComponentParameter(73, "Id", "fbk-urgent");
            builder.AddComponentParameter(74, "Label", "Urgent");
            builder.AddComponentParameter(75, "Checked", _urgent);
            builder.AddComponentParameter(76, "CheckedChanged", EventCallback.Factory.Create<bool>(this, (bool v) => _urgent = v));
            builder.CloseComponent();
            builder.OpenElement(77, "span");
            builder.AddAttribute(78, "class", "dhint");
            builder.AddContent(79, "Puts this at the top of the list for the people who fix things.");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.AddMarkupContent(80, "<p class=\"fbk-gathered\"><b>Also sent, gathered when you press Send:</b> "
            + "the records on this screen · your last 20 clicks · this window, "
            + "theme and text size · recent errors · your app version.</p>");
        builder.CloseElement();
    };

    /// <summary>
    /// Two shapes: a note for a taken picture with mark buttons and the send tick, or a note that
    /// none could be taken; a retake button is offered in either when CanRetake.
    /// </summary>
    RenderFragment PictureNote => builder =>
    {
        if (_picture is not null)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fbk-shot");
            builder.AddAttribute(2, "data-off", _sendPicture ? null : "1");
            builder.OpenElement(3, "span");
            builder.AddAttribute(4, "class", "fbk-shot-i");
            builder.AddAttribute(5, "aria-hidden", "true");
            // The thumbnail span is captured here, and OnAfterRenderAsync paints the picture into
            // it with "snap".
            builder.AddElementReferenceCapture(6, r => _shot = r);
            builder.OpenComponent<DsStrokeIcon>(7);
            builder.AddComponentParameter(8, "Kind", "camera");
            builder.AddComponentParameter(9, "Size", "20px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "fbk-shot-t");
            builder.OpenElement(12, "b");
            builder.AddContent(13, _sendPicture
                ? "A picture of this screen is saved with your report"
                : "A picture of this screen was taken");
            builder.CloseElement();
            builder.OpenElement(14, "span");
            builder.AddContent(15, ShotLine);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "fbk-shot-go");
            builder.AddAttribute(18, "role", "group");
            builder.AddAttribute(19, "aria-label", "Mark the picture");
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "ds-btn-outline");
            builder.AddAttribute(23, "id", "fbk-mark-highlight");
            // Marking needs the picture to be sent; OpenMarking repeats the same check in case the
            // button is pressed anyway.
            builder.AddAttribute(24, "disabled", !_sendPicture);
            builder.AddAttribute(25, "title", "Open the picture to drag a box over what you mean");
            builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMarking(ModeHighlight)));
            builder.AddContent(27, "Highlight");
            builder.CloseElement();
            builder.OpenElement(28, "button");
            builder.AddAttribute(29, "type", "button");
            builder.AddAttribute(30, "class", "ds-btn-outline");
            builder.AddAttribute(31, "id", "fbk-mark-hide");
            builder.AddAttribute(32, "disabled", !_sendPicture);
            builder.AddAttribute(33, "title", "Open the picture to black out a name or anything private");
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenMarking(ModeHide)));
            builder.AddContent(35, "Hide");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(36, "div");
            builder.AddAttribute(37, "class", "fbk-shot-row");
            builder.OpenComponent<DsInputCheckbox>(38);
            builder.AddComponentParameter(39, "Id", "fbk-pic");
            builder.AddComponentParameter(40, "Label", "Send this picture");
            builder.AddComponentParameter(41, "Checked", _sendPicture);
            builder.AddComponentParameter(42, "CheckedChanged", EventCallback.Factory.Create<bool>(this, OnSendPictureChanged));
            builder.CloseComponent();
            // Retake appears only when a picture can be taken here and now (see CanRetake).
            if (CanRetake)
            {
                builder.OpenElement(43, "button");
                builder.AddAttribute(44, "type", "button");
                builder.AddAttribute(45, "class", "ds-btn-text fbk-retake");
                builder.AddAttribute(46, "title", "For a list, a menu or a pop-up that closed when this opened");
                builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetakeAsync));
                builder.AddContent(48, "Take it again in 5 seconds");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "fbk-shot");
            builder.AddAttribute(51, "data-off", "1");
            builder.OpenElement(52, "span");
            builder.AddAttribute(53, "class", "fbk-shot-i");
            builder.AddAttribute(54, "aria-hidden", "true");
            builder.OpenComponent<DsStrokeIcon>(55);
            builder.AddComponentParameter(56, "Kind", "camera");
            builder.AddComponentParameter(57, "Size", "20px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(58, "<span class=\"fbk-shot-t\"><b>No picture of the screen could be taken here</b> "
                + "<span>Your words still go with everything else.</span></span>");
            if (CanRetake)
            {
                builder.OpenElement(59, "span");
                builder.AddAttribute(60, "class", "fbk-shot-go");
                builder.OpenElement(61, "button");
                builder.AddAttribute(62, "type", "button");
                builder.AddAttribute(63, "class", "ds-btn-text fbk-retake");
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetakeAsync));
                builder.AddContent(65, "Take a picture in 5 seconds");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    };

    /// <summary>
    /// For example, two highlights and one hidden area give "Marked: 2 highlights, 1 hidden area.
    /// Highlight or Hide opens it again."
    /// </summary>
    string ShotLine =>
        _sendPicture
            ? _highlights.Count + _hidden.Count == 0
                ? "Highlight what you mean, or hide a name or anything private before it is sent."
                : $"Marked: {MarksSaid}. Highlight or Hide opens it again."
            : "It is not sent unless you tick Send this picture.";

    /// <summary>
    /// The marking stage: mode buttons, a live count of marks, and the picture frame with one
    /// positioned span per box. Hidden boxes are drawn before highlights, and highlights are
    /// numbered from 1.
    /// </summary>
    RenderFragment MarkingBody => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fbk-mark");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "fbk-tools");
        builder.AddAttribute(4, "role", "group");
        builder.AddAttribute(5, "aria-label", "What a drag draws");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "ds-btn-outline");
        builder.AddAttribute(9, "id", "fbk-mode-highlight");
        builder.AddAttribute(10, "aria-pressed", _mode == ModeHighlight ? "true" : "false");
        builder.AddAttribute(11, "title", "Drag a box over what you mean");
        builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _mode = ModeHighlight));
        builder.AddContent(13, "Highlight");
        builder.CloseElement();
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "class", "ds-btn-outline");
        builder.AddAttribute(17, "id", "fbk-mode-hide");
        builder.AddAttribute(18, "aria-pressed", _mode == ModeHide ? "true" : "false");
        builder.AddAttribute(19, "title", "Drag a box over a name or anything private to black it out");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _mode = ModeHide));
        builder.AddContent(21, "Hide");
        builder.CloseElement();
        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "dhint");
        builder.AddContent(24, _mode == ModeHide ? "Drag over anything private to black it out." : "Drag a box over what you mean.");
        builder.CloseElement();
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, "class", "ds-sr");
        builder.AddAttribute(27, "role", "status");
        builder.AddContent(28, MarksSaid);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "fbk-mark-stage");
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "fbk-pic-frame");
        // The frame's data-mode follows the mode buttons, which set _mode directly and render
        // again.
        builder.AddAttribute(33, "data-mode", _mode);
        builder.AddElementReferenceCapture(34, r => _frame = r);
        builder.OpenElement(35, "img");
        builder.AddAttribute(36, "class", "fbk-pic");
        builder.AddAttribute(37, "draggable", "false");
        builder.AddAttribute(38, "alt", "The screen as it was when you opened Send feedback. Drag over it to mark it.");
        builder.AddElementReferenceCapture(39, r => _img = r);
        builder.CloseElement();
        for (int i = 0; i < _hidden.Count; i++)
        {
            // A copy of the loop index, so each remove button keeps the index it was drawn with.
            int n = i;
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "fbk-box");
            builder.AddAttribute(42, "data-mode", ModeHide);
            builder.AddAttribute(43, "style", FeedbackFormRules.Style(_hidden[n]));
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "class", "fbk-box-x");
            builder.AddAttribute(47, "aria-label", $"Remove hidden area {n + 1}");
            builder.AddAttribute(48, "title", "Remove this hidden area");
            // After a removal the later boxes shift down one place; the re-render renumbers them,
            // and RemoveBox ignores an index that is out of range.
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveBox(_hidden, n)));
            builder.AddContent(50, "✕");
            builder.CloseElement();
            builder.CloseElement();
        }
        for (int i = 0; i < _highlights.Count; i++)
        {
            int n = i;
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "fbk-box");
            builder.AddAttribute(53, "data-mode", ModeHighlight);
            builder.AddAttribute(54, "style", FeedbackFormRules.Style(_highlights[n]));
            builder.OpenElement(55, "b");
            builder.AddAttribute(56, "class", "fbk-box-n");
            builder.AddAttribute(57, "aria-hidden", "true");
            builder.AddContent(58, n + 1);
            builder.CloseElement();
            builder.OpenElement(59, "button");
            builder.AddAttribute(60, "type", "button");
            builder.AddAttribute(61, "class", "fbk-box-x");
            builder.AddAttribute(62, "aria-label", $"Remove highlight {n + 1}");
            builder.AddAttribute(63, "title", "Remove this highlight");
            builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveBox(_highlights, n)));
            builder.AddContent(65, "✕");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Only from Form, with a picture that is to be sent; any other call leaves the phase as it is.
    /// </summary>
    void OpenMarking(string mode)
    {
        if (_phase != Phase.Form || _picture is null || !_sendPicture) return;
        _mode = mode;
        // Any pending discard question is dropped, so returning from marking shows the normal
        // footer.
        _confirmDiscard = false;
        _phase = Phase.Marking;
    }

    /// <summary>
    /// Back to the form after marking, with focus on the button that opened
    /// it.
    /// </summary>
    void DoneMarking()
    {
        // Ignored outside marking, so Esc and Done cannot pull another phase back to Form.
        if (_phase != Phase.Marking) return;
        // Focus returns to the Hide or Highlight button that matches the last mode used, not the
        // one that opened marking.
        _focusAfter = _mode == ModeHide ? "fbk-mark-hide" : "fbk-mark-highlight";
        _mode = null;
        _phase = Phase.Form;
    }

    /// <summary><see cref="DoneMarking"/> as a task, rendering at once.</summary>
    Task DoneMarkingAsync()
    {
        // Render at once, for ToggleAsync, which is called from outside the component's own event
        // dispatch.
        DoneMarking();
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>Removes what was marked and keeps the picture.</summary>
    void ClearMarks()
    {
        // Only the boxes go; the picture and the send tick stay.
        _highlights.Clear();
        _hidden.Clear();
    }

    /// <summary>
    /// Matches a fact labelled exactly "Dashboard arranged" whose value starts with "Yes",
    /// case-sensitive.
    /// </summary>
    bool Arranged => _from.Facts.Any(f =>
        f.Label == "Dashboard arranged" && f.Value.StartsWith("Yes", StringComparison.Ordinal));

    /// <summary>
    /// Card openings first, then ideas not from Ask, then any other non-Ask opening; Ask openings
    /// get the last text.
    /// </summary>
    string WordsPlaceholder => _from.ForCard
        ? "The open shifts at my houses this week, and who has been asked to fill them."
        : KindNow == FeedbackKind.SuggestFeature && !_from.FromAsk
            ? "Show each client's suburb on the roster."
            : !_from.FromAsk ? "What you did, and what the screen did." : "Anything the conversation does not say.";

    /// <summary>
    /// For example, three messages give `3 messages · "…"`, with the first question cut by
    /// FeedbackText.FirstLine to 60. A missing first question becomes an empty one.
    /// </summary>
    string AskLine =>
        (_from.Messages == 1 ? "1 message" : $"{_from.Messages:N0} messages") + " · \""
        + FeedbackText.FirstLine(_from.FirstQuestion ?? string.Empty, 60) + "\"";

    string MarksSaid
    {
        get
        {
            // Empty when nothing is marked. Otherwise both counts are named, so a single highlight
            // reads "1 highlight, 0 hidden areas".
            int h = _highlights.Count, c = _hidden.Count;
            return h == 0 && c == 0 ? string.Empty
                : (h == 1 ? "1 highlight" : $"{h} highlights") + ", "
                  + (c == 1 ? "1 hidden area" : $"{c} hidden areas");
        }
    }

    void Pick(FeedbackKind kind)
    {
        // Pressing the chip already picked clears the choice back to null.
        _picked = _picked == kind ? null : kind;

        // An idea sends no picture unless it has been marked; a problem or
        // a question sends one when there is one.
        if (_picked == FeedbackKind.SuggestFeature && _highlights.Count == 0 && _hidden.Count == 0)
            _sendPicture = false;
        else if (_picked is FeedbackKind.ReportProblem or FeedbackKind.Question)
            _sendPicture = _picture is not null;

        // The expected text is cleared when the new choice no longer asks for it.
        if (!FeedbackFormRules.AsksExpected(_picked, _from)) _expected = string.Empty;
        // A pick clears any earlier send error.
        _error = null;
    }

    void OnSendPictureChanged(bool on)
    {
        // Turning the picture off does not clear the boxes; SendAsync leaves them out while no
        // picture is sent.
        _sendPicture = on;

        // Nothing to mark without a picture; the marks are still in
        // the form and go when it is back.
        if (!on) _mode = null;
    }

    /// <summary>
    /// An index outside the list is ignored, so a stale button cannot throw.
    /// </summary>
    void RemoveBox(List<FeedbackBox> boxes, int index) { if (index >= 0 && index < boxes.Count) boxes.RemoveAt(index); }

    /// <summary>A finished drag, from the picture's own space.</summary>
    [JSInvokable]
    public Task BoxDrawn(string mode, double x1, double y1, double x2, double y2) => InvokeAsync(() =>
    {
        // Called from the browser and run on the renderer through InvokeAsync. Ignored outside
        // marking, or when FeedbackFormRules.Box turns the corners down.
        if (_phase != Phase.Marking || FeedbackFormRules.Box(x1, y1, x2, y2) is not { } box) return;
        // Any mode string other than the hide one adds to highlights.
        var boxes = mode == ModeHide ? _hidden : _highlights;
        // At most 12 boxes of each kind; further drags are dropped without a message.
        if (boxes.Count >= 12) return;
        boxes.Add(box);
        StateHasChanged();
    });

    async Task OnWordsKey(KeyboardEventArgs e)
    {
        // Ctrl+Enter in either field sends. SendAsync's own CanSend check still applies, so the
        // keys do nothing in Sending.
        if (e.Key == "Enter" && e.CtrlKey) await SendAsync();
    }

    /// <summary>
    /// Opens the form, with what the opening knows already.
    ///
    /// <para>Opening is what reads the screen and tries the camera,
    /// because the form has to say what will be sent before the person
    /// writes anything.</para>
    /// </summary>
    public async Task OpenAsync(FeedbackOpening? opening = null)
    {
        // Reopening while a report sends in the background shows it again.
        if (_phase == Phase.Sending && _background)
        {
            // Only the flag changes. The send carries on, and the dialog shows the live progress
            // again.
            _background = false;
            StateHasChanged();
            return;
        }
        // Any other phase, or an open already under way, is ignored.
        if (_phase != Phase.Closed || _opening) return;
        _opening = true;
        try
        {
            // _from is set before Reset, because Reset copies the opening's kind into _picked.
            _from = opening ?? FeedbackOpening.Problem;
            ReadScreen();
            Reset();

            // Brings a popped-out window forward before the picture is taken.
            if (PoppedOut) BringForward();

            // Photographed where it is, before the form covers it.
            _picture = null;
            // No picture during an offline sitting or where none can be taken. Otherwise the page
            // is left to settle first, and any failure in taking it means no picture.
            if (Pictures.CanTake && !Offline.InSitting)
            {
                await SettledAsync();
                try { _picture = await Pictures.TakeWithListsAsync(PictureWindow); } catch { _picture = null; }
            }

            // Sending the picture is on by default only when there is one and the rules want it
            // for this kind and opening.
            _sendPicture = _picture is not null
                && FeedbackFormRules.PictureByDefault(_picked, _from);
            // The thumbnail element exists only after the form renders, so painting waits for
            // OnAfterRenderAsync.
            _snapPending = _picture is not null;
            _phase = Phase.Form;
            // Logs the open only once the form is really shown.
            FeedbackOpens?.Opened(_screen);
        }
        finally
        {
            // Cleared even when the open throws, so later opens are not blocked.
            _opening = false;
        }
        // The form renders before the urgent check, so the server round trip does not delay it.
        StateHasChanged();

        // Any failure other than cancellation is taken as no permission; a cancellation leaves
        // OpenAsync.
        try { _mayUrgent = await Api.MayMarkFeedbackUrgentAsync(); }
        catch (Exception e) when (e is not OperationCanceledException) { _mayUrgent = false; }
        // An urgent tick cannot outlive a "no".
        if (!_mayUrgent) _urgent = false;
        StateHasChanged();
    }

    /// <summary>
    /// Retaking, Sent and a foreground Sending ignore the toggle; a background send is brought back
    /// through OpenAsync.
    /// </summary>
    public Task ToggleAsync()
    {
        switch (_phase)
        {
            case Phase.Closed: return OpenAsync();
            case Phase.Form: return RequestCloseAsync();
            case Phase.Marking: return DoneMarkingAsync();
            case Phase.Sending when _background: return OpenAsync();
            default: return Task.CompletedTask;
        }
    }

    /// <summary>Esc and the dialog's close button: what closing means in each phase.</summary>
    Task OnDialogClose()
    {
        // Esc and the dialog's own close button each act by phase.
        switch (_phase)
        {
            // The first close with text typed asks, and a second close while the question shows
            // means "Keep writing", not "Throw it away".
            case Phase.Form when !_confirmDiscard: return RequestCloseAsync();
            case Phase.Form:
                KeepWriting();
                return Task.CompletedTask;
            case Phase.Marking:
                DoneMarking();
                return Task.CompletedTask;
            case Phase.Sending:
                // Closing during a send never drops the report. It moves it to the background,
                // unless this form has no reports list, where the send stays in the dialog.
                if (!NoReportsList) KeepWorking();
                return Task.CompletedTask;
            // Closed, Retaking and Sent close at once, dropping the form and the picture.
            default:
                return CloseAsync();
        }
    }

    /// <summary>
    /// The Cancel button's handler runs the close without waiting on its task.
    /// </summary>
    void RequestClose()
        => _ = RequestCloseAsync();

    /// <summary>Closing with something typed asks first.</summary>
    Task RequestCloseAsync()
    {
        // Nothing typed or marked, so the form closes without asking.
        if (!HasTyped) return CloseAsync();
        _confirmDiscard = true;
        StateHasChanged();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Hides the discard question and goes back to the form.
    /// </summary>
    void KeepWriting()
    {
        _confirmDiscard = false;

        // Off the event dispatch: a plain handler's render is not committed
        // before the caller returns.
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Reset keeps _from; OpenAsync replaces it on the next open.
    /// </summary>
    async Task CloseAsync()
    {
        _phase = Phase.Closed;
        _background = false;
        Reset();
        // The picture goes on close and is not kept for the next open.
        await ForgetPictureAsync();
        StateHasChanged();
    }

    /// <summary>
    /// A fresh form, for a second report from the finish and for a closed
    /// one: what the screen was is re-read when it is opened, not kept from
    /// before.
    /// </summary>
    void Reset()
    {
        // The kind starts again from the opening, not from the last pick.
        _picked = _from.Kind;
        _words = string.Empty;
        _expected = string.Empty;
        _urgent = false;
        _mode = null;
        _highlights.Clear();
        _hidden.Clear();
        _confirmDiscard = false;
        _error = null;
        // The summary, the progress rows and the waiting flag are cleared too, so a reopen starts
        // with a clean sending view.
        _sent = null;
        _steps = [];
        _waiting = false;
    }

    async Task ReportAnotherAsync()
    {
        // The close clears _from's form state, and OpenAsync then opens a plain problem form.
        await CloseAsync();

        // After the close commits to the DOM, so the open is not turned away.
        await Task.Yield();
        // No opening is passed, so the second report starts as a plain problem, not a copy of the
        // first opening.
        await OpenAsync();
    }

    // ---- The retake ------------------------------------------------------

    async Task RetakeAsync()
    {
        // Only from Form, and only where a picture can be taken.
        if (!CanRetake) return;
        // Leaving Form hides the dialog for the countdown (see DialogOpen).
        _phase = Phase.Retaking;
        _mode = null;
        try
        {
            // A notice of exactly five seconds from click to snap: the
            // person has that long to bring the list or menu forward, and
            // the dialog hides for the whole countdown.
            _countdown = RetakeSeconds;
            // Renders 5, 4, 3, 2 and 1, one second apart. The render after the loop, at zero,
            // removes the banner.
            while (_countdown > 0)
            {
                StateHasChanged();
                await Task.Delay(1000);
                _countdown--;
            }
            StateHasChanged();

            // Settled, so no animation frame is mid-flight when the shot is
            // taken.
            await SettledAsync();

            // Any failure in taking the picture counts as no new picture.
            byte[]? fresh = null;
            try { fresh = await Pictures.TakeWithListsAsync(PictureWindow); } catch { fresh = null; }
            // A failed retake keeps the old picture and its marks. A new picture replaces them,
            // turns sending on, and drops the boxes, which belonged to the old one.
            if (fresh is not null)
            {
                _picture = fresh;
                _sendPicture = true;
                _snapPending = true;
                _highlights.Clear();
                _hidden.Clear();
            }
            // The screen name and route are read again whether or not a new picture came.
            ReadScreen();
        }
        finally
        {
            // Back to Form however the retake ends, with the countdown at zero.
            _countdown = 0;
            _phase = Phase.Form;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Uses the Window parameter when set. Otherwise the host from services, unless popped out, in
    /// which case it is null.
    /// </summary>
    IWindowHost? PictureWindow => Window ?? (PoppedOut ? null : Provider.GetService(typeof(IWindowHost)) as IWindowHost);

    void BringForward()
    {
        // Any error while bringing the window forward is ignored; the open goes on.
        try { Window?.BringForward(); } catch { }
    }

    /// <summary>
    /// A named screen wins. For example, ScreenName "Roster" with no ScreenRoute gives route "/".
    /// Otherwise both come from the current URI.
    /// </summary>
    void ReadScreen()
    {
        // A screen that knows its own name says so.
        if (ScreenName is { Length: > 0 } named)
        {
            _screen = named;
            _route = ScreenRoute ?? "/";
            return;
        }
        var path = Nav.ToBaseRelativePath(Nav.Uri);
        _screen = ScreenNames.FromRelativeUri(path);
        _route = FeedbackFacts.RouteOf(path);
    }

    /// <summary>
    /// Fonts loaded, animations finished (feedback.js), so the picture does
    /// not show anything visibly moved.
    /// </summary>
    async Task SettledAsync()
    {
        // JS errors, a lost circuit and an invalid operation are all ignored, so the picture is
        // taken anyway; only the wait is lost.
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", Module);
            await _module.InvokeVoidAsync("settled");
        }
        catch (Microsoft.JSInterop.JSException) { }
        catch (Microsoft.JSInterop.JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Browser work that needs committed elements: the trail on the first render, the thumbnail and
    /// any focus in Form, and the picture and drag handling in Marking.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Starts the click trail once per component.
        if (firstRender) await CallAsync("startTrail");

        if (_phase == Phase.Form)
        {
            // The picture in the note is painted once, when the render that
            // created its element has committed.
            if (_snapPending && _picture is not null)
            {
                // Cleared before the call, so a failed paint is not tried again on every render.
                _snapPending = false;
                await CallAsync("snap", _shot, _picture, "image/png");
            }

            // After a state change has rendered, which is not synchronous
            // with the dialog this sits in.
            if (_focusAfter is { } back)
            {
                // Cleared before the call, so the focus is moved at most once.
                _focusAfter = null;
                await CallAsync("focusId", back);
            }
        }

        // Outside marking, or without a picture, both flags reset and nothing more runs.
        if (_phase != Phase.Marking || _picture is null)
        {
            _pictureShown = _markingOn = false;
            return;
        }

        if (!_pictureShown)
        {
            _pictureShown = true;
            // The picture is pushed once per session, then focus goes to the button of the mode
            // the session opened with.
            await CallAsync("showPicture", _img, _picture, "image/png");
            await CallAsync("focusId", _mode == ModeHide ? "fbk-mode-hide" : "fbk-mode-highlight");
        }
        if (!_markingOn)
        {
            _markingOn = true;
            // The object reference is made once and reused for every marking session.
            _self ??= DotNetObjectReference.Create(this);
            await CallAsync("startMarking", _frame, _self);
        }
    }

    /// <summary>
    /// Fire-and-forget browser call. The three caught failure types are ignored and the caller goes
    /// on as if the call ran.
    /// </summary>
    async Task CallAsync(string name, params object?[] args)
    {
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", Module);
            await _module.InvokeVoidAsync(name, args);
        }
        catch (Microsoft.JSInterop.JSException) { }
        catch (Microsoft.JSInterop.JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Forgets the picture, unticks sending and resets the marking flags. The boxes stay; Reset or
    /// a retake clears them.
    /// </summary>
    async Task ForgetPictureAsync()
    {
        _picture = null;
        _sendPicture = false;
        _pictureShown = _markingOn = false;
        await Task.CompletedTask;
    }

    // ---- Sending -----------------------------------------------------------

    RenderFragment SendingBody => builder =>
    {
        // For example, a progress of 0.4567 gives aria-valuenow 46 and a width of "45.7%"; the
        // invariant format keeps a dot as the decimal point in the style.
        double progress = FeedbackFormRules.Progress(_steps);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fbk-progress");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "fbk-bar");
        builder.AddAttribute(4, "role", "progressbar");
        builder.AddAttribute(5, "aria-label", "Sending your report");
        builder.AddAttribute(6, "aria-valuemin", "0");
        builder.AddAttribute(7, "aria-valuemax", "100");
        builder.AddAttribute(8, "aria-valuenow", (int)Math.Round(progress * 100));
        builder.OpenElement(9, "span");
        builder.AddAttribute(10, "style", $"width:{FormattableString.Invariant($"{progress * 100:0.#}")}%");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(11, "ol");
        builder.AddAttribute(12, "class", "fbk-steps-list");
        foreach (var s in _steps)
        {
            builder.OpenElement(13, "li");
            builder.AddAttribute(14, "class", "fbk-sstep");
            // The lowercased state name, such as "working" or "done", goes to the page for
            // styling.
            builder.AddAttribute(15, "data-state", s.State.ToString().ToLowerInvariant());
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "fbk-sstep-i");
            builder.AddAttribute(18, "aria-hidden", "true");
            builder.AddContent(19, s.State switch
            {
                FeedbackSendStepState.Done => "✓",
                FeedbackSendStepState.Failed => "!",
                FeedbackSendStepState.Working => "…",
                _ => "",
            });
            builder.CloseElement();
            builder.OpenElement(20, "span");
            builder.AddContent(21, s.Label);
            builder.CloseElement();
            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "ds-sr");
            builder.AddContent(24, s.State switch
            {
                FeedbackSendStepState.Done => "done",
                FeedbackSendStepState.Working => "in progress",
                FeedbackSendStepState.Failed => "not sent",
                _ => "waiting",
            });
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        // The text changes once PostAsync has hit a connectivity failure.
        if (_waiting)
        {
            builder.AddMarkupContent(25, "<p class=\"fbk-wait\" role=\"status\">Waiting to send · it goes when Raldalio is back. "
                + "Keep working: it waits on this computer and is sent then.</p>");
        }
        else
        {
            builder.AddMarkupContent(26, "<p class=\"dhint\">You can keep working: this finishes on its own. If the "
                + "connection drops, it waits and sends when Raldalio is back.</p>");
        }
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "ds-sr");
        builder.AddAttribute(29, "role", "status");
        builder.AddAttribute(30, "aria-live", "polite");
        builder.AddContent(31, _stepSaid);
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Draws nothing while no summary is set.
    /// </summary>
    RenderFragment SentBody => builder =>
    {
        if (_sent is not { } sent) return;
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fbk-done");
        builder.OpenElement(2, "p");
        builder.AddAttribute(3, "class", "fbk-done-ok");
        builder.AddAttribute(4, "role", "status");
        builder.AddMarkupContent(5, "<span class=\"fbk-done-tick\" aria-hidden=\"true\">✓</span>");
        if (NoReportsList)
        {
            builder.OpenElement(6, "span");
            builder.AddContent(7, NoReportsListThanks);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(8, "<span>Thank you, we have it. When we answer you get a notification, and "
                + "Help shows a count until you read it. It is under <b>Your reports</b> in Help.</span>");
        }
        builder.CloseElement();
        // Shown when the picture was meant to go but did not upload; the "Not sent" text is
        // compared with the summary's picture line.
        if (!sent.PictureSent && sent.Picture != "Not sent")
        {
            builder.AddMarkupContent(9, "<p class=\"dhint\">The picture did not upload. Your words and everything "
                + "else arrived.</p>");
        }
        builder.OpenElement(10, "details");
        builder.AddAttribute(11, "class", "fbk-what");
        // A bare open attribute, so the list of what was sent starts expanded.
        builder.AddAttribute(12, "open");
        builder.AddMarkupContent(13, "<summary>What we sent</summary>");
        builder.OpenElement(14, "dl");
        builder.AddAttribute(15, "class", "fbk-facts");
        builder.AddMarkupContent(16, "<dt>Your words</dt>");
        builder.OpenElement(17, "dd");
        builder.AddContent(18, sent.Words);
        builder.CloseElement();
        if (sent.Conversation is { } asked)
        {
            builder.AddMarkupContent(19, "<dt>Ask Raldalio</dt>");
            builder.OpenElement(20, "dd");
            builder.AddContent(21, asked);
            builder.CloseElement();
        }
        builder.AddMarkupContent(22, "<dt>Picture</dt>");
        builder.OpenElement(23, "dd");
        builder.AddContent(24, sent.Picture);
        builder.CloseElement();
        builder.AddMarkupContent(25, "<dt>Records</dt>");
        builder.OpenElement(26, "dd");
        builder.AddContent(27, sent.Records);
        builder.CloseElement();
        builder.AddMarkupContent(28, "<dt>Steps</dt>");
        builder.OpenElement(29, "dd");
        builder.AddContent(30, sent.Clicks);
        builder.CloseElement();
        builder.AddMarkupContent(31, "<dt>Window</dt>");
        builder.OpenElement(32, "dd");
        builder.AddContent(33, sent.Window);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Finds the row by key and ignores a key that is missing. Only a Working step becomes the
    /// spoken line. Every call reports the new progress to any job and renders.
    /// </summary>
    void Step(string key, FeedbackSendStepState state)
    {
        var step = _steps.FirstOrDefault(s => s.Key == key);
        if (step is null) return;
        step.State = state;
        if (state == FeedbackSendStepState.Working) _stepSaid = step.Label;
        _job?.Report(FeedbackFormRules.Progress(_steps), null, step.Label);

        StateHasChanged();
    }

    /// <summary>
    /// Gathers everything, switches to Sending, posts the report and then uploads the picture. On
    /// failure it goes back to the form with a message; on success it shows the summary, or closes
    /// when the send is in the background.
    /// </summary>
    async Task SendAsync()
    {
        // Guards every entry point: the button, Ctrl+Enter and any phase other than Form.
        if (!CanSend) return;
        _error = null;

        var kind = KindNow;
        // The local picture is null unless ticked, and from here on the local decides what goes.
        var picture = _sendPicture ? _picture : null;

        // Marks go only with a picture.
        var hidden = picture is null ? [] : _hidden.ToList();
        var highlights = picture is null ? [] : _highlights.ToList();
        var words = FeedbackFormRules.Words(_words, _expected, kind, _from);
        var nowUtc = DateTime.UtcNow;
        // The recent steps and problems are read now, when Send is pressed.
        var steps = Steps.Snapshot(Problems.Read());
        // Open records come as kind and id refs with Distinct applied, and there are none when the
        // service is not registered.
        var records = (Records?.Now() ?? Array.Empty<OpenRecord>())
            .Select(r => new FeedbackRecordRef(r.Kind, r.Id)).Distinct().ToList();
        var clicks = FeedbackFormRules.LastClicks(await ClicksAsync());
        // Errors counted back from this moment.
        int errors = FeedbackFormRules.ErrorsSince(steps, nowUtc);

        // The rows are sized from these counts, with the picture's length in bytes, or null when
        // none is sent.
        _steps = FeedbackFormRules.Steps(records.Count, clicks.Count, errors, picture?.LongLength);
        _phase = Phase.Sending;
        _confirmDiscard = false;
        _mode = null;
        // Renders the progress view before any awaited browser work.
        StateHasChanged();

        Step("words", FeedbackSendStepState.Working);

        // Hidden areas are blacked out before the picture leaves this
        // computer; when that fails the picture and its marks stay behind.
        if (picture is not null && hidden.Count > 0)
            picture = await PaintHiddenAsync(picture, hidden);
        // Painting failed: a picture was ticked and present but is now null. Its marks are dropped
        // as well, so the details do not mention boxes on a picture that was not sent.
        if (picture is null && _sendPicture && _picture is not null)
        {
            hidden = [];
            highlights = [];
        }
        // Words, records and clicks were gathered before the send began, so they are marked done
        // together.
        Step("words", FeedbackSendStepState.Done);
        Step("records", FeedbackSendStepState.Done);
        Step("clicks", FeedbackSendStepState.Done);
        Step("window", FeedbackSendStepState.Working);

        // Page facts may be null when the browser call fails; FeedbackFacts.From receives it as it
        // is.
        var pageFacts = await PageFactsAsync();
        var facts = FeedbackFacts.From(pageFacts, PoppedOut, Connection.Status, Connection.Side, Position, ViewingAs, Records?.Line());
        // The opening's own facts follow the gathered ones.
        facts.AddRange(_from.Facts);
        facts.Add(new FeedbackFact("Recent errors",
            errors == 0 ? "None in the last 10 minutes" : $"{errors:N0} in the last 10 minutes"));

        // Window and errors are both done once the facts list is built.
        Step("window", FeedbackSendStepState.Done);
        Step("errors", FeedbackSendStepState.Done);

        // Highlights go in as a list, hidden areas only as a count.
        var details = FeedbackFormRules.Details(_picked, _from, _expected, records, highlights, hidden.Count);

        // Problem steps and clicks are merged and sorted by time. Urgent needs both the tick and
        // the server's permission.
        var request = new SendFeedbackRequest
        {
            Kind = kind,
            Heading = _from.ForCard ? CardRequest.Heading(words) : FeedbackBugForm.HeadingOf(words),
            Words = words,
            Details = details,
            Screen = _screen,
            Route = _route,
            Product = Product,
            AppVersion = Updates.CurrentVersion,
            Facts = facts,
            Steps = steps.Concat(clicks).OrderBy(s => s.At).ToList(),
            SendKey = _sendKey.For(kind, _from.ConversationId?.ToString(), words),
            Urgent = _urgent && FeedbackText.OffersUrgent(_mayUrgent, adding: false),
        };

        // Cancels the token of any earlier send before this one starts.
        _sendCancel?.Cancel();
        _sendCancel = new CancellationTokenSource();

        Step("report", FeedbackSendStepState.Working);
        int id;
        // A cancelled send ends here without a message.
        try { id = await PostAsync(request, _sendCancel.Token); }
        catch (OperationCanceledException) { return; }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // The server has no feedback endpoint yet.
            _notReady = true;
            // The server has no endpoint, so _notReady keeps Send refused from here on, and the
            // form shows why.
            BackToForm("It was not sent. Your organisation's Raldalio is not ready for feedback "
                + "yet. Until it is, send what you found the way you did before.");
            return;
        }
        catch (Exception e)
        {
            // Any other failure returns to the form with the user message from the exception; the
            // words and picture are kept.
            BackToForm("It was not sent. " + e.ToUserMessage());
            return;
        }
        Step("report", FeedbackSendStepState.Done);

        // The picture goes only after the report exists, because it is uploaded against the new
        // id. A failed upload marks its row Failed, but the report still counts as sent.
        bool pictureSent = false;
        if (picture is not null)
        {
            Step("picture", FeedbackSendStepState.Working);
            try
            {
                await Api.UploadFeedbackScreenAsync(id, picture);
                pictureSent = true;
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                pictureSent = false;
            }
            Step("picture", pictureSent ? FeedbackSendStepState.Done : FeedbackSendStepState.Failed);
        }

        // Runs only after a successful post.
        _sendKey.Sent();
        FeedbackOpens?.Sent(_screen);
        // The phase is Sending here, so TrailFlow is null and the fallback names the flow:
        // "feedback-ask" for Ask openings, otherwise "feedback-problem".
        EditorTrail.Saved(Js, TrailFlow
            ?? (_from.FromAsk ? "feedback-ask" : "feedback-problem"));
        Help.MineChanged();
        // Built from the locals, so it still describes the picture after ForgetPictureAsync below
        // clears the field.
        _sent = new Sent(id, pictureSent,
            FeedbackFormRules.WordsLine(words, !string.IsNullOrWhiteSpace(details.Expected)),
            FeedbackFormRules.PictureLine(_screen, picture is not null, highlights.Count, hidden.Count),
            FeedbackFormRules.RecordsLine(records), FeedbackFormRules.ClicksLine(clicks.Count),
            FeedbackFormRules.WindowLine(facts, Updates.CurrentVersion),
            _from.FromAsk ? "Your conversation, " + AskLine : null);

        _waiting = false;
        // The picture is dropped once it has been sent or tried.
        await ForgetPictureAsync();

        // The job is taken and cleared before the phase changes, so nothing else reports to it.
        var job = _job;
        _job = null;
        // A background send closes straight away and drops the summary; the job's completion
        // message takes its place.
        if (_background)
        {
            _phase = Phase.Closed;
            _background = false;
            _sent = null;
        }
        else
        {
            _phase = Phase.Sent;
        }
        StateHasChanged();

        // The link to the report in Help.
        var route = $"/settings?tab=feedback&report={id}";
        // A job exists only if KeepWorking ran; its completion offers a link that opens the report
        // in Help.
        if (job is not null)
        {
            await job.CompletedAsync($"Report sent · #{id}",
                "Thank you. It is under Your reports in Help.",
                "Open it", () => Nav.NavigateTo(route));
        }
    }

    /// <summary>
    /// Sends the report, waiting and trying again while the connection is
    /// down. Any other failure goes to the caller.
    /// </summary>
    async Task<int> PostAsync(SendFeedbackRequest request, CancellationToken cancel)
    {
        // Tries until the server returns an id. Only ConnectivityException is retried, every 5
        // seconds when the status says online and every 15 otherwise. Any other exception leaves
        // the loop.
        int? id = null;
        while (id is null)
        {
            cancel.ThrowIfCancellationRequested();
            try { id = (await Api.SendFeedbackAsync(request, null)).Item1; }
            catch (ConnectivityException)
            {
                // The waiting notice is set and rendered once, on the first failure, not on every
                // retry.
                if (!_waiting)
                {
                    _waiting = true;
                    _stepSaid = "Waiting to send. It goes when Raldalio is back.";
                    _job?.Report(FeedbackFormRules.Progress(_steps), null, "Waiting to send");

                    StateHasChanged();
                }
                // The delay honours the token, so dispose or a newer send ends the wait.
                await Task.Delay(TimeSpan.FromSeconds(Connection.Status == ConnectionStatus.Online ? 5 : 15), cancel);
            }
        }
        // The loop leaves only with an id, so Value cannot be null here.
        return id.Value;
    }

    /// <summary>
    /// Back to the form with the words, marks and picture as they were. Any job is failed with the
    /// same message, and its task is not awaited.
    /// </summary>
    void BackToForm(string why)
    {
        _phase = Phase.Form;
        _background = false;
        _waiting = false;
        _error = why;

        var job = _job;
        _job = null;
        if (job is not null) _ = job.FailedAsync(why);

        StateHasChanged();
    }

    void KeepWorking()
    {
        // Only while sending; elsewhere it does nothing.
        if (_phase != Phase.Sending) return;
        _background = true;
        // One job per send. A second Keep working reuses it, and its first line is the waiting
        // notice or the current step.
        _job ??= SaveStatus.BeginJob("Sending your report", _waiting ? "Waiting to send" : _stepSaid, "Feedback");

        // Reports the current progress at once, so the job does not start at zero.
        _job.Report(FeedbackFormRules.Progress(_steps), null, null);

        // Minimises the save-status display.
        SaveStatus.Minimise();

        // Rendered through InvokeAsync so the dialog closes even when this runs from
        // OnDialogClose.
        _ = InvokeAsync(StateHasChanged);
    }

    // ---- The picture with its hidden areas painted out ----------------------

    /// <summary>
    /// Blacks the hidden areas out of the picture before anything is sent;
    /// null when that cannot be done here.
    /// </summary>
    async Task<byte[]?> PaintHiddenAsync(byte[] picture, IReadOnlyList<FeedbackBox> hidden)
    {
        // Only X, Y, W and H of each box cross to the browser, as a new anonymous object per box.
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", Module);
            return await _module.InvokeAsync<byte[]?>(
                "paintHidden", picture, "image/png", hidden.Select(b => new { b.X, b.Y, b.W, b.H }).ToArray());
        }
        catch (Exception e) when (
            e is JSException or JSDisconnectedException or InvalidOperationException
                or TaskCanceledException)
        {
            // Null tells SendAsync to send no picture and drop its marks.
            return null;
        }
    }

    /// <summary>
    /// Browser click times are Unix milliseconds, turned into UTC times as "click" steps. A failure
    /// gives no clicks, not an error.
    /// </summary>
    async Task<List<FeedbackStep>> ClicksAsync()
    {
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", Module);
            var raw = await _module.InvokeAsync<Click[]>("clicks");
            return raw.Select(c => new FeedbackStep(
                DateTimeOffset.FromUnixTimeMilliseconds(c.At).UtcDateTime, "click", c.Text, null, null)).ToList();
        }
        catch (JSException) { return []; }
        catch (JSDisconnectedException) { return []; }
        catch (InvalidOperationException) { return []; }
    }

    /// <summary>
    /// Null when the browser call fails; the send goes on without page facts.
    /// </summary>
    async Task<PageFacts?> PageFactsAsync()
    {
        try
        {
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", Module);
            return await _module.InvokeAsync<PageFacts>("facts");
        }
        catch (JSException) { return null; }
        catch (JSDisconnectedException) { return null; }
        catch (InvalidOperationException) { return null; }
    }

    /// <summary>
    /// Stops the editor tracking, cancels any send in flight, releases the browser's handle on this
    /// object, then the module. A lost circuit or JS error during that last step is ignored.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _tracked?.Dispose();
        _sendCancel?.Cancel();
        _self?.Dispose();
        try { if (_module is not null) await _module.DisposeAsync(); }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
    }

    /// <summary>What was sent, as the finish shows it.</summary>
    sealed record Sent(int Id, bool PictureSent, string Words, string Picture,
                       string Records, string Clicks, string Window, string? Conversation);

    /// <summary>A recent click, as feedback.js sends it.</summary>
    sealed record Click(long At, string Text);
}

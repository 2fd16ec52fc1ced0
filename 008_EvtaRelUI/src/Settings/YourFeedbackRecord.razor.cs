/*
 * Shows one of the sender's own feedback reports and lets them act on it: change it, withdraw it,
 * send it again, mark it urgent, say a problem still happens, or add to the conversation.
 * OnParametersSetAsync loads the report through LoadAsync whenever ReportId changes. The
 * hand-written BuildRenderTree then draws the header, the action buttons, the single form chosen
 * by _mode, the conversation and an optional picture column. Every action goes through Do, which
 * refuses a second press while busy, reports the outcome in _message, and reloads the report or
 * takes the one it was handed back. The picture is downloaded separately and drawn into an img
 * element by a JavaScript module after rendering. While the user has unsaved edits (Dirty),
 * EditorRegistry is told about them and freshness refreshes are skipped so typed text is not
 * replaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Management;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Core.Diagnostics;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using EvtaRel.UI.AppFeedback;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Shell;
using EvtaRel.UI.Updates;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Settings;

/// <summary>
/// Implements IAsyncDisposable so DisposeAsync can end the editor tracking and the freshness
/// registration, and release the JavaScript module it imported.
/// </summary>
public class YourFeedbackRecord : ComponentBase, IAsyncDisposable
{
	/// <summary>
	/// Its Closed token is handed to EditorRegistry.Track in OnInitialized. When no Lifetime
	/// cascades, the default token is passed instead.
	/// </summary>
	[CascadingParameter] public WindowLifetime Lifetime { get; set; } = null!;

	/// <summary>
	/// Optional. When present, RefreshForPillAsync is registered with it, and the registration is
	/// told Loaded after each successful load.
	/// </summary>
	[CascadingParameter] public FreshnessTracker? Freshness { get; set; }

	/// <summary>
	/// Imported at most once, in OnAfterRenderAsync, and kept in _module. Its showPicture function
	/// puts the downloaded bytes into the img element.
	/// </summary>
	private const string Module = "./_content/EvtaRel.UI/feedback.js";
	[Inject] private FeedbackAnswers Answers { get; set; } = null!;
	[Inject] private ViewAsState ViewAs { get; set; } = null!;
	[Inject] private EditorRegistry Editors { get; set; } = null!;
	[Inject] private IFileOpener Files { get; set; } = null!;
	[Inject] private IUpdateService Updates { get; set; } = null!;
	[Inject] private FormFactor Form { get; set; } = null!;
	/// <summary>
	/// Set by ReadAnswer when the report is opened for a new answer. NewSince marks conversation
	/// notes as new only while this is true, and a change of ReportId clears it.
	/// </summary>
	private bool _new;
	[Inject] private IJSRuntime Js { get; set; } = null!;
	[Inject] private IRaldalioApiClient Api { get; set; } = null!;
	/// <summary>The report shown.</summary>
	[Parameter, EditorRequired] public int ReportId { get; set; }
	/// <summary>Opened because of a new answer to it.</summary>
	[Parameter] public bool NewAnswer { get; set; }

	/// <summary>Back, to this sender's feedback.</summary>
	[Parameter] public EventCallback OnBack { get; set; }

	/// <summary>The report was changed from here.</summary>
	[Parameter] public EventCallback OnChanged { get; set; }

	/// <summary>
	/// Starts at -1 so the first OnParametersSetAsync always loads, unless ReportId is itself -1.
	/// After that it holds the number last loaded, so a parameter update for the same number does
	/// not reload.
	/// </summary>
	private int _loadedId = -1;
	/// <summary>Viewing as somebody else: their feedback can be read, not changed.</summary>
	private bool Viewing => ViewAs.IsActive && ViewAs.Mode == ViewAsMode.Person;

	/// <summary>Which piece of software this is, for the team answering.</summary>
	private string Product => Form.IsPhone ? "Phone" : "Desktop";

	/// <summary>This piece of software's version, for the team answering. The one it has.</summary>
	private string AppVersion => Updates.CurrentVersion;

	/// <summary>
	/// Null before the first load for a number, and BuildRenderTree shows the loading state then. A
	/// reload for the same number keeps the old report on screen until the new one replaces it.
	/// </summary>
	private FeedbackMineDto? _report;
	/// <summary>
	/// Set by LoadAsync when loading fails. While it is set, the error replaces the whole body,
	/// even if an older _report is still held.
	/// </summary>
	private string? _failure;
	/// <summary>
	/// The downloaded picture bytes. They are null while loading, after a failed download, or when
	/// the report has no picture. OnAfterRenderAsync sends them to the img only when this is
	/// non-null.
	/// </summary>
	private byte[]? _picture;
	/// <summary>
	/// Captured on every render. This works because the img element is always built in the picture
	/// column, even while it is hidden.
	/// </summary>
	private ElementReference _img;
	private string? _pictureName, _pictureType, _pictureProblem;
	/// <summary>
	/// Records that the current bytes were already sent to the img, so OnAfterRenderAsync does this
	/// once per download. LoadPictureAsync clears it before each new download.
	/// </summary>
	private bool _pictureShown;
	private FreshnessSource? _freshnessSource;

	// One form open at a time, so the state is named rather than answered with four flags.
	private Mode _mode;
	/// <summary>
	/// True while Do runs an action. Do returns at once when it is already set, and the buttons
	/// that start actions are disabled while it is true.
	/// </summary>
	private bool _busy;
	/// <summary>
	/// The status line shown under the actions after an action. _messageBad picks the bad tone
	/// instead of the good one. Start clears it when another form is opened.
	/// </summary>
	private string? _message;
	private bool _messageBad;
	private FeedbackKind _kind;
	private string _heading = string.Empty;
	private string _words = string.Empty;
	/// <summary>
	/// Shared by the Change form and the StillHappening form. This works because _mode holds only
	/// one mode, so at most one of them is on screen.
	/// </summary>
	private string? _wordsError;
	/// <summary>
	/// The text and error for the "Add to it" section. Cancel leaves them alone, so typed text
	/// survives opening and closing other forms. Dirty counts this text in every mode.
	/// </summary>
	private string? _add, _addError;
	/// <summary>
	/// Null until a reason is picked. WithdrawAsync refuses to send without one, and Dirty counts a
	/// picked reason as an edit.
	/// </summary>
	private FeedbackWithdrawReason? _reason;
	private string? _reasonError;
	private string? _why;
	private string? _still;
	/// <summary>
	/// The registration returned by EditorRegistry.Track. DisposeAsync disposes it.
	/// </summary>
	private IDisposable? _tracked;
	private IJSObjectReference? _module;
	/// <summary>
	/// Each send path has its own key holder. A key is taken from it as the note is built, and Sent
	/// is called only after the server call returns. After a call that may have landed, the holder
	/// has therefore not been told the note went.
	/// </summary>
	private readonly FeedbackSendKey _addKey = new();
	/// <summary>
	/// Files picked for the Add section and for the StillHappening form. The same list objects are
	/// handed to FeedbackFilePicker and counted by Dirty. AddAsync and StillHappeningAsync copy
	/// them before sending.
	/// </summary>
	private readonly List<FeedbackFilePick> _addFiles = [];
	private readonly List<FeedbackFilePick> _stillFiles = [];
	private readonly FeedbackSendKey _stillKey = new();

	/// <summary>
	/// Which form is open. None shows the report as sent. Change, Withdraw and StillHappening each
	/// open one form, and Do returns to None only when an action succeeds.
	/// </summary>
	private enum Mode { None, Change, Withdraw, StillHappening }

	/// <summary>True once somebody here is mid-edit.</summary>
	private bool Dirty => _mode switch
	{
		Mode.Change when _report is not null
			=> _kind != _report.Kind || _heading.Trim() != (_report.Heading ?? "").Trim() || _words.Trim() != _report.Words.Trim(),
		Mode.Withdraw => _reason is not null || !string.IsNullOrWhiteSpace(_why),
		Mode.StillHappening => !string.IsNullOrWhiteSpace(_still) || _stillFiles.Count > 0,
		_ => false
	} || !string.IsNullOrWhiteSpace(_add) || _addFiles.Count > 0;

	/// <summary>
	/// Builds the markup by hand. The integers are sequence numbers that Blazor uses to match
	/// frames between renders, so each call site keeps its own fixed number. The body checks in
	/// this order: a load failure first, then a missing report (loading), then the report itself.
	/// </summary>
	protected override void BuildRenderTree(RenderTreeBuilder builder)
	{
		builder.OpenElement(0, "div");
		builder.AddAttribute(1, "class", "pr");
		builder.OpenComponent<RecordOpen>(2);
		builder.AddComponentParameter(3, "Kind", "Feedback");
		builder.AddComponentParameter(4, "Id", (object)ReportId);
		builder.CloseComponent();
		builder.OpenElement(6, "div");
		builder.AddAttribute(7, "class", "pr-card");

		// Head: back, title, chips and the line under the title.
		builder.OpenElement(8, "div");
		builder.AddAttribute(9, "class", "pr-head");
		builder.OpenElement(10, "button");
		builder.AddAttribute(11, "type", "button");
		builder.AddAttribute(12, "class", "fp-back");
		builder.AddAttribute(13, "title", "Back to your feedback (Alt+←)");
		builder.AddAttribute(14, "aria-label", "Back to your feedback");
		// Invokes the OnBack callback directly. Nothing here checks Dirty first; the editor
		// tracking is what reports unsaved text.
		builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
		builder.AddMarkupContent(16, "‹");
		builder.CloseElement();
		builder.OpenElement(18, "span");
		builder.AddAttribute(19, "class", "pr-titles");
		// Until a report has loaded, the head shows only "Feedback" and the requested number. It
		// has no chips and no subline then.
		FeedbackMineDto? header = _report;
		if (header is not null)
		{
			builder.OpenElement(20, "span");
			builder.AddAttribute(21, "class", "pr-title-row");
			builder.OpenElement(22, "span");
			builder.AddAttribute(23, "class", "pr-title");
			builder.AddContent(24, $"Feedback {header.Id} · {FeedbackText.KindLabel(header.Kind)}");
			builder.CloseElement();
			if (header.Urgent)
			{
				builder.OpenComponent<DsChip>(25);
				builder.AddComponentParameter(26, "Label", "Urgent");
				builder.AddComponentParameter(27, "Tone", "bad");
				builder.CloseComponent();
			}
			// The "Changed" chip appears once the sender has changed the report, which means
			// ChangedAt has a value.
			if (header.ChangedAt.HasValue)
			{
				builder.OpenComponent<DsChip>(28);
				builder.AddComponentParameter(29, "Label", "Changed");
				builder.AddComponentParameter(30, "Tone", "muted");
				builder.CloseComponent();
			}
			builder.OpenComponent<DsChip>(31);
			// The stage label is worked out by FeedbackText from the stage, the kind, the version
			// it was done in and the number of the report it duplicates. The tone comes from the
			// stage alone.
			builder.AddComponentParameter(32, "Label", FeedbackText.StageLabel(header.Stage, header.Kind, header.DoneInVersion, header.DuplicateOfId));
			builder.AddComponentParameter(33, "Tone", FeedbackText.StageTone(header.Stage));
			builder.CloseComponent();
			builder.CloseElement();
			builder.OpenElement(35, "span");
			builder.AddAttribute(36, "class", "fp-k");
			builder.AddContent(37, Subline(header));
			builder.CloseElement();
		}
		else
		{
			builder.OpenElement(38, "span");
			builder.AddAttribute(39, "class", "pr-title-row");
			builder.OpenElement(40, "span");
			builder.AddAttribute(41, "class", "pr-title");
			builder.AddContent(42, $"Feedback {ReportId}");
			builder.CloseElement();
			builder.CloseElement();
		}
		builder.CloseElement();
		builder.CloseElement();

		// A failure wins over everything else, including an older _report that is still held. This
		// avoids showing stale data next to an error.
		string? failure = _failure;
		if (failure != null)
		{
			builder.OpenElement(43, "div");
			builder.AddAttribute(44, "class", "fbk-body");
			builder.OpenComponent<DsStateInlineError>(45);
			builder.AddComponentParameter(46, "Title", "This report did not load");
			builder.AddComponentParameter(47, "Message", failure);
			builder.AddAttribute(48, "ChildContent", (RenderFragment)(inner =>
			{
				inner.OpenElement(49, "button");
				inner.AddAttribute(50, "class", "pctl");
				inner.AddAttribute(51, "type", "button");
				// Try again calls LoadAsync directly. LoadAsync clears _failure before it tries.
				inner.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
				inner.AddContent(53, "Try again");
				inner.CloseElement();
			}));
			builder.CloseComponent();
			builder.CloseElement();
		}
		else
		{
			FeedbackMineDto? report = _report;
			if (report is null)
			{
				builder.OpenElement(54, "div");
				builder.AddAttribute(55, "class", "fbk-body");
				builder.OpenComponent<DsStateLoading>(56);
				builder.AddComponentParameter(57, "Lines", 4);
				builder.AddComponentParameter(58, "Label", "Loading your report");
				builder.CloseComponent();
				builder.CloseElement();
			}
			else
			{
				// Someone viewing as another person gets a note that the report is read-only. The
				// action row below is hidden for them, and the Add section is left out entirely.
				if (Viewing)
				{
					builder.OpenElement(59, "div");
					builder.AddAttribute(60, "class", "pr-flags");
					builder.OpenElement(61, "div");
					builder.AddAttribute(62, "class", "fp-foot");
					builder.AddAttribute(63, "role", "note");
					builder.OpenElement(64, "span");
					builder.AddContent(65, "You are viewing as " + ViewAs.PersonName + ". You can read their feedback, not change it.");
					builder.CloseElement();
					builder.CloseElement();
					builder.CloseElement();
				}

				// What the sender may do with it, at its stage.
				builder.OpenElement(66, "div");
				builder.AddAttribute(67, "class", "fbk-actions");
				// A bool value for hidden makes Blazor write the attribute when it is true and
				// leave it out when it is false. The buttons are still built while viewing, just
				// not shown.
				builder.AddAttribute(68, "hidden", Viewing);
				// Each button appears only when FeedbackStages allows that action at this stage.
				// Change also depends on whether the report has been answered.
				if (FeedbackStages.SenderMayChange(report.Stage, report.Answered))
				{
					builder.OpenComponent<DsButtonControl>(69);
					builder.AddComponentParameter(70, "Label", "Change it");
					builder.AddComponentParameter(71, "Title", "Change what you sent. You can until it is answered.");
					builder.AddComponentParameter(72, "Disabled", _busy || _mode == Mode.Change);
					builder.AddComponentParameter(73, "OnClick", EventCallback.Factory.Create(this, StartChange));
					builder.CloseComponent();
				}
				// "It is still happening" is offered only for reports of the ThingsNotWorking
				// kind, and only at stages where FeedbackStages allows reopening.
				if (FeedbackStages.SenderMayReopen(report.Stage) && report.Kind == FeedbackKind.ThingsNotWorking)
				{
					builder.OpenComponent<DsButtonControl>(74);
					builder.AddComponentParameter(75, "Label", "It is still happening…");
					builder.AddComponentParameter(76, "Title", "Say it still happens. It goes back to New with what you say.");
					builder.AddComponentParameter(77, "Disabled", _busy || _mode == Mode.StillHappening);
					// Start only switches the mode and clears messages and errors. The fields
					// start empty because Cancel and Do clear _still and _stillFiles.
					builder.AddComponentParameter(78, "OnClick", EventCallback.Factory.Create(this, () => Start(Mode.StillHappening)));
					builder.CloseComponent();
				}
				if (FeedbackStages.SenderMaySendAgain(report.Stage))
				{
					builder.OpenComponent<DsButtonControl>(79);
					builder.AddComponentParameter(80, "Label", _busy ? "Sending…" : "Send it again");
					builder.AddComponentParameter(81, "Title", "Put it back where it was when you withdrew it");
					builder.AddComponentParameter(82, "Disabled", _busy);
					builder.AddComponentParameter(83, "OnClick", EventCallback.Factory.Create(this, SendAgainAsync));
					builder.CloseComponent();
				}
				if (report.MayMarkUrgent)
				{
					builder.OpenComponent<DsButtonControl>(84);
					builder.AddComponentParameter(85, "Label", report.Urgent ? "Not urgent" : "Mark urgent");
					builder.AddComponentParameter(86, "Title", "Puts this at the top of the list for the people who fix things.");
					builder.AddComponentParameter(87, "Disabled", _busy);
					// The captured report's Urgent flag is flipped. For example, when Urgent is
					// true the button reads "Not urgent" and calls UrgentAsync(false).
					builder.AddComponentParameter(88, "OnClick", EventCallback.Factory.Create(this, () => UrgentAsync(!report.Urgent)));
					builder.CloseComponent();
				}
				builder.AddMarkupContent(89, "<span class=\"pgap\"></span>");
				if (FeedbackStages.SenderMayWithdraw(report.Stage))
				{
					builder.OpenComponent<DsButtonControl>(90);
					builder.AddComponentParameter(91, "Label", "Withdraw it…");
					builder.AddComponentParameter(92, "Title", "Say you no longer need it, and why");
					builder.AddComponentParameter(93, "Disabled", _busy || _mode == Mode.Withdraw);
					builder.AddComponentParameter(94, "OnClick", EventCallback.Factory.Create(this, () => Start(Mode.Withdraw)));
					builder.CloseComponent();
				}
				builder.CloseElement();

				string? message = _message;
				if (message != null)
				{
					builder.OpenElement(95, "div");
					builder.AddAttribute(96, "class", "pr-flags");
					builder.OpenElement(97, "div");
					builder.AddAttribute(98, "class", "fp-foot");
					// data-tone carries _messageBad as "bad" or "good", so the same status line
					// shows both success and failure.
					builder.AddAttribute(99, "data-tone", _messageBad ? "bad" : "good");
					builder.AddAttribute(100, "role", "status");
					builder.OpenElement(101, "span");
					builder.AddContent(102, message);
					builder.CloseElement();
					builder.CloseElement();
					builder.CloseElement();
				}

				builder.OpenElement(103, "div");
				builder.AddAttribute(104, "class", "fbk-body");
				// The Withdraw form. It is shown above the report columns, not in place of them.
				if (_mode == Mode.Withdraw)
				{
					builder.OpenElement(105, "section");
					builder.AddAttribute(106, "class", "fbk-sect fbk-ask");
					builder.AddAttribute(107, "aria-labelledby", "yfb-withdraw");
					builder.AddMarkupContent(108, "<h3 class=\"fbk-sect-t\" id=\"yfb-withdraw\">Withdraw it</h3>");
					if (report.Stage == FeedbackStage.Planned)
					{
						builder.AddMarkupContent(109, "<span class=\"ihint\">It is already planned. If it is a real bug we may still fix it, but we will know you no longer need it.</span>");
					}
					builder.OpenComponent<DsFormField>(110);
					builder.AddComponentParameter(111, "Label", "Why");
					builder.AddComponentParameter(112, "For", "yfb-reason");
					builder.AddComponentParameter(113, "Error", _reasonError);
					builder.AddAttribute(114, "ChildContent", (RenderFragment)(inner =>
					{
						inner.OpenElement(115, "select");
						inner.AddAttribute(116, "id", "yfb-reason");
						inner.AddAttribute(117, "class", "ds-input");
						// A null reason renders as the empty value, which selects the disabled
						// "Pick one" option.
						inner.AddAttribute(118, "value", _reason?.ToString() ?? "");
						inner.AddAttribute(119, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnReasonPicked));
						inner.OpenElement(120, "option");
						inner.AddAttribute(121, "value");
						inner.AddAttribute(122, "disabled");
						inner.AddContent(123, "Pick one");
						inner.CloseElement();
						foreach (FeedbackWithdrawReason reason in FeedbackText.WithdrawReasons)
						{
							inner.OpenElement(124, "option");
							// The option value is the enum member. OnReasonPicked parses the
							// chosen text back into FeedbackWithdrawReason.
							inner.AddAttribute(125, "value", reason);
							inner.AddContent(126, FeedbackText.ReasonLabel(reason));
							inner.CloseElement();
						}
						inner.CloseElement();
					}));
					builder.CloseComponent();
					builder.OpenComponent<DsFormField>(128);
					builder.AddComponentParameter(129, "Label", "Anything to add");
					builder.AddComponentParameter(130, "For", "yfb-why");
					builder.AddComponentParameter(131, "Hint", "Not needed.");
					builder.AddAttribute(132, "ChildContent", (RenderFragment)(inner =>
					{
						inner.OpenElement(133, "textarea");
						inner.AddAttribute(134, "id", "yfb-why");
						inner.AddAttribute(135, "class", "ds-input fbk-reply");
						inner.AddAttribute(136, "rows", "2");
						inner.AddAttribute(137, "maxlength", 4000);
						inner.AddAttribute(138, "spellcheck", "true");
						inner.AddAttribute(139, "value", _why);
						// Free text with no error of its own. WithdrawAsync sends it trimmed, or
						// null when it is blank.
						inner.AddAttribute(140, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _why = e.Value?.ToString(); }));
						inner.CloseElement();
					}));
					builder.CloseComponent();
					builder.OpenComponent<DsGrammar>(142);
					builder.AddComponentParameter(143, "Value", _why);
					builder.AddComponentParameter(144, "Label", "Anything to add");
					builder.CloseComponent();
					builder.OpenElement(146, "div");
					builder.AddAttribute(147, "class", "fbk-ask-foot");
					builder.OpenComponent<DsButtonControl>(148);
					builder.AddComponentParameter(149, "Label", "Keep it");
					builder.AddComponentParameter(150, "Disabled", _busy);
					builder.AddComponentParameter(151, "OnClick", EventCallback.Factory.Create(this, Cancel));
					builder.CloseComponent();
					builder.OpenComponent<DsButtonPrimary>(153);
					builder.AddComponentParameter(154, "Label", _busy ? "Withdrawing…" : "Withdraw it");
					builder.AddComponentParameter(155, "Disabled", _busy);
					builder.AddComponentParameter(156, "OnClick", EventCallback.Factory.Create(this, WithdrawAsync));
					builder.CloseComponent();
					builder.CloseElement();
					builder.CloseElement();
				}
				else if (_mode == Mode.StillHappening)
				{
					builder.OpenElement(157, "section");
					builder.AddAttribute(158, "class", "fbk-sect fbk-ask");
					builder.AddAttribute(159, "aria-labelledby", "yfb-still");
					builder.AddMarkupContent(160, "<h3 class=\"fbk-sect-t\" id=\"yfb-still\">It is still happening</h3>");
					builder.OpenComponent<DsFormField>(161);
					builder.AddComponentParameter(162, "Label", "What happens now");
					builder.AddComponentParameter(163, "For", "yfb-still-words");
					// The error shown here is set by StillHappeningAsync when the text is blank.
					// Typing clears it.
					builder.AddComponentParameter(164, "Error", _wordsError);
					builder.AddComponentParameter(165, "Hint", "It goes back to New. Say what you did, and what happened.");
					builder.AddAttribute(166, "ChildContent", (RenderFragment)(inner =>
					{
						inner.OpenElement(167, "textarea");
						inner.AddAttribute(168, "id", "yfb-still-words");
						inner.AddAttribute(169, "class", "ds-input fbk-reply");
						inner.AddAttribute(170, "rows", "3");
						inner.AddAttribute(171, "maxlength", 4000);
						inner.AddAttribute(172, "spellcheck", "true");
						inner.AddAttribute(173, "placeholder", "I pressed Save again today and the amount still went back.");
						inner.AddAttribute(174, "value", _still);
						inner.AddAttribute(175, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
						{
							_still = e.Value?.ToString();
							_wordsError = null;
						}));
						inner.CloseElement();
					}));
					builder.CloseComponent();
					builder.OpenComponent<DsGrammar>(177);
					builder.AddComponentParameter(178, "Value", _still);
					builder.AddComponentParameter(179, "Label", "What happens now");
					builder.CloseComponent();
					builder.OpenComponent<FeedbackFilePicker>(181);
					builder.AddComponentParameter(182, "Files", _stillFiles);
					// The picker is given the list itself. OnChanged only re-renders this
					// component, which lets Dirty and the form see the new count.
					builder.AddComponentParameter(183, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
					builder.AddComponentParameter(184, "Disabled", _busy);
					builder.CloseComponent();
					builder.OpenElement(186, "div");
					builder.AddAttribute(187, "class", "fbk-ask-foot");
					builder.OpenComponent<DsButtonControl>(188);
					builder.AddComponentParameter(189, "Label", "Cancel");
					builder.AddComponentParameter(190, "Disabled", _busy);
					builder.AddComponentParameter(191, "OnClick", EventCallback.Factory.Create(this, Cancel));
					builder.CloseComponent();
					builder.OpenComponent<DsButtonPrimary>(193);
					builder.AddComponentParameter(194, "Label", _busy ? "Sending…" : "Send");
					builder.AddComponentParameter(195, "Disabled", _busy);
					builder.AddComponentParameter(196, "OnClick", EventCallback.Factory.Create(this, StillHappeningAsync));
					builder.CloseComponent();
					builder.CloseElement();
					builder.CloseElement();
				}

				builder.OpenElement(197, "div");
				builder.AddAttribute(198, "class", "fbk-cols");
				// A null value leaves the attribute out. With no picture, data-one="1" marks the
				// layout as a single column, matching the picture column being left out below.
				builder.AddAttribute(199, "data-one", report.PictureId.HasValue ? null : "1");
				builder.OpenElement(200, "div");
				builder.AddAttribute(201, "class", "fbk-col");

				// What was sent: shown, or being changed.
				builder.OpenElement(202, "section");
				builder.AddAttribute(203, "class", "fbk-sect");
				builder.AddAttribute(204, "aria-labelledby", "yfb-said");
				builder.AddMarkupContent(205, "<h3 class=\"fbk-sect-t\" id=\"yfb-said\">What you sent</h3>");
				// In Change mode the form edits the copies in _kind, _heading and _words made by
				// StartChange. The report itself stays untouched until ChangeAsync succeeds and
				// reloads.
				if (_mode == Mode.Change)
				{
					builder.AddMarkupContent(206, "<span class=\"ihint\">You can change it until it is answered. What it said before is kept, under the conversation.</span>");
					builder.OpenComponent<DsFormField>(207);
					builder.AddComponentParameter(208, "Label", "Kind");
					builder.AddComponentParameter(209, "For", "yfb-kind");
					builder.AddAttribute(210, "ChildContent", (RenderFragment)(inner =>
					{
						inner.OpenElement(211, "select");
						inner.AddAttribute(212, "id", "yfb-kind");
						inner.AddAttribute(213, "class", "ds-input");
						// The select is bound to _kind. OnKindPicked parses the chosen value back,
						// and an unparsable value leaves _kind as it was.
						inner.AddAttribute(214, "value", _kind);
						inner.AddAttribute(215, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, OnKindPicked));
						inner.OpenElement(216, "option");
						inner.AddAttribute(217, "value", FeedbackKind.ThingsNotWorking);
						inner.AddContent(218, "Something is not working");
						inner.CloseElement();
						inner.OpenElement(220, "option");
						inner.AddAttribute(221, "value", FeedbackKind.Idea);
						inner.AddContent(222, "An idea");
						inner.CloseElement();
						inner.OpenElement(224, "option");
						inner.AddAttribute(225, "value", FeedbackKind.HowTo);
						inner.AddContent(226, "Not sure how to");
						inner.CloseElement();
						inner.CloseElement();
					}));
					builder.CloseComponent();
					builder.OpenComponent<DsFormField>(228);
					builder.AddComponentParameter(229, "Label", "Heading");
					builder.AddComponentParameter(230, "For", "yfb-heading");
					builder.AddAttribute(231, "ChildContent", (RenderFragment)(inner =>
					{
						inner.OpenComponent<DsInputText>(232);
						inner.AddComponentParameter(233, "Id", "yfb-heading");
						inner.AddComponentParameter(234, "Value", _heading);
						inner.AddComponentParameter(235, "ValueChanged", EventCallback.Factory.Create<string>(this, v =>
						{
							// A null value is stored as empty, so the Trim calls in Dirty and
							// ChangeAsync never see null. Editing the heading also clears the
							// shared words error.
							_heading = v ?? string.Empty;
							_wordsError = null;
						}));
						inner.CloseComponent();
					}));
					builder.CloseComponent();
					builder.OpenComponent<DsFormField>(237);
					builder.AddComponentParameter(238, "Label", "Description");
					builder.AddComponentParameter(239, "For", "yfb-words");
					builder.AddComponentParameter(240, "Error", _wordsError);
					builder.AddAttribute(241, "ChildContent", (RenderFragment)(inner =>
					{
						inner.OpenElement(242, "textarea");
						inner.AddAttribute(243, "id", "yfb-words");
						inner.AddAttribute(244, "class", "ds-input fbk-reply");
						inner.AddAttribute(245, "rows", "6");
						inner.AddAttribute(246, "maxlength", 4000);
						inner.AddAttribute(247, "spellcheck", "true");
						inner.AddAttribute(248, "value", _words);
						inner.AddAttribute(249, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
						{
							// A null input value is stored as an empty string for the same reason:
							// _words is trimmed without a null check.
							_words = e.Value?.ToString() ?? string.Empty;
							_wordsError = null;
						}));
						inner.CloseElement();
					}));
					builder.CloseComponent();
					builder.OpenComponent<DsGrammar>(251);
					builder.AddComponentParameter(252, "Value", _words);
					builder.AddComponentParameter(253, "Label", "Description");
					builder.CloseComponent();
					builder.OpenElement(255, "div");
					builder.AddAttribute(256, "class", "fbk-ask-foot");
					builder.OpenComponent<DsButtonControl>(257);
					builder.AddComponentParameter(258, "Label", "Cancel");
					builder.AddComponentParameter(259, "Disabled", _busy);
					builder.AddComponentParameter(260, "OnClick", EventCallback.Factory.Create(this, Cancel));
					builder.CloseComponent();
					builder.OpenComponent<DsButtonPrimary>(262);
					builder.AddComponentParameter(263, "Label", _busy ? "Saving…" : "Save the change");
					builder.AddComponentParameter(264, "Hotkey", "save");
					builder.AddComponentParameter(265, "Disabled", _busy);
					builder.AddComponentParameter(266, "OnClick", EventCallback.Factory.Create(this, ChangeAsync));
					builder.CloseComponent();
					builder.CloseElement();
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(report.Heading))
					{
						builder.OpenElement(267, "p");
						builder.AddAttribute(268, "class", "fbk-heading");
						builder.AddContent(269, report.Heading);
						builder.CloseElement();
					}
					builder.OpenElement(270, "p");
					builder.AddAttribute(271, "class", "fbk-words");
					builder.AddContent(272, report.Words);
					builder.CloseElement();
					// A changed report shows when it was changed, converted by NzClock.ToNz and
					// formatted as day, short month and year. The "kept as it was" hint appears
					// only for an unchanged report that is New yet already answered.
					if (report.ChangedAt is { } changedAt)
					{
						builder.OpenElement(273, "span");
						builder.AddAttribute(274, "class", "ihint");
						builder.AddContent(275, "You changed it ");
						builder.AddContent(276, NzStamp.ToStamp(NzClock.ToNz(changedAt), "d MMM yyyy"));
						builder.AddContent(277, ". What it said before is in the conversation.");
						builder.CloseElement();
					}
					else if (report.Stage == FeedbackStage.New && report.Answered)
					{
						builder.AddMarkupContent(278, "<span class=\"ihint\">It has been answered, so it is kept as it was. Add to it below instead.</span>");
					}
				}
				builder.CloseElement();

				builder.OpenElement(280, "section");
				builder.AddAttribute(281, "class", "fbk-sect");
				builder.AddAttribute(282, "aria-labelledby", "yfb-conv");
				builder.AddMarkupContent(283, "<h3 class=\"fbk-sect-t\" id=\"yfb-conv\">Conversation</h3>");
				// NewSince is null unless _new is set. When it is set, the conversation marks
				// notes after the sender's own latest message as new.
				builder.OpenComponent<FeedbackConversation>(284);
				builder.AddComponentParameter(285, "Notes", report.Notes);
				builder.AddComponentParameter(286, "Kind", report.Kind);
				builder.AddComponentParameter(287, "Sender", true);
				builder.AddComponentParameter(288, "NewSince", NewSince(report));
				builder.AddComponentParameter(289, "Label", "Conversation with the Raldalio team");
				builder.AddComponentParameter(290, "Empty", "Nobody has answered yet. You are told when somebody does.");
				builder.CloseComponent();
				builder.CloseElement();

				// The Add section needs a stage at which FeedbackStages lets the sender add. It is
				// also left out while the Change form is open, so the page never has two send
				// buttons for two different edits.
				if (!Viewing && FeedbackStages.SenderMayAdd(report.Stage) && _mode != Mode.Change)
				{
					// At WaitingForSender the team has asked something. The heading, label,
					// placeholder and button text change to "answer", but the same AddAsync runs.
					bool asked = report.Stage == FeedbackStage.WaitingForSender;
					builder.OpenElement(291, "section");
					builder.AddAttribute(292, "class", "fbk-sect");
					builder.AddAttribute(293, "aria-labelledby", "yfb-add");
					builder.OpenElement(294, "h3");
					builder.AddAttribute(295, "class", "fbk-sect-t");
					builder.AddAttribute(296, "id", "yfb-add");
					builder.AddContent(297, asked ? "Answer the question" : "Add to it");
					builder.CloseElement();
					builder.OpenComponent<DsFormField>(299);
					builder.AddComponentParameter(300, "Label", asked ? "Your answer" : "What to add");
					builder.AddComponentParameter(301, "For", "yfb-add-words");
					builder.AddComponentParameter(302, "Error", _addError);
					builder.AddComponentParameter(303, "Hint", "It goes under your report, with any files you attach below.");
					builder.AddAttribute(304, "ChildContent", (RenderFragment)(inner =>
					{
						inner.OpenElement(305, "textarea");
						inner.AddAttribute(306, "id", "yfb-add-words");
						inner.AddAttribute(307, "class", "ds-input fbk-reply");
						inner.AddAttribute(308, "rows", "3");
						inner.AddAttribute(309, "maxlength", 4000);
						inner.AddAttribute(310, "spellcheck", "true");
						inner.AddAttribute(311, "placeholder", asked ? "It happens on every client, not just one." : "It also happens on the Payments tab.");
						inner.AddAttribute(312, "value", _add);
						inner.AddAttribute(313, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
						{
							_add = e.Value?.ToString();
							_addError = null;
						}));
						inner.CloseElement();
					}));
					builder.CloseComponent();
					builder.OpenComponent<DsGrammar>(315);
					builder.AddComponentParameter(316, "Value", _add);
					builder.AddComponentParameter(317, "Label", "What to add");
					builder.CloseComponent();
					builder.OpenComponent<FeedbackFilePicker>(319);
					builder.AddComponentParameter(320, "Files", _addFiles);
					builder.AddComponentParameter(321, "OnChanged", EventCallback.Factory.Create(this, StateHasChanged));
					builder.AddComponentParameter(322, "Disabled", _busy);
					builder.CloseComponent();
					builder.OpenElement(324, "div");
					builder.AddAttribute(325, "class", "fbk-ask-foot");
					builder.OpenComponent<DsButtonPrimary>(326);
					builder.AddComponentParameter(327, "Label", _busy ? "Sending…" : asked ? "Send the answer" : "Add it");
					// The button stays disabled while the text is blank. AddAsync also checks, so
					// a blank note is never sent either way.
					builder.AddComponentParameter(328, "Disabled", _busy || string.IsNullOrWhiteSpace(_add));
					builder.AddComponentParameter(329, "OnClick", EventCallback.Factory.Create(this, AddAsync));
					builder.CloseComponent();
					builder.CloseElement();
					builder.CloseElement();
				}
				else if (report.Stage == FeedbackStage.Withdrawn)
				{
					// This hint appears only when the Add section is not shown. That can be
					// because of the stage, a Change in progress, or viewing as someone else.
					builder.AddMarkupContent(330, "<span class=\"ihint\">You withdrew it. Send it again puts it back where it was.</span>");
				}
				builder.CloseElement();

				// The picture sent with it, in a column of its own.
				if (report.PictureId.HasValue)
				{
					builder.OpenElement(331, "div");
					builder.AddAttribute(332, "class", "fbk-col");
					builder.OpenElement(333, "section");
					builder.AddAttribute(334, "class", "fbk-sect");
					builder.AddAttribute(335, "aria-labelledby", "yfb-pic");
					builder.AddMarkupContent(336, "<h3 class=\"fbk-sect-t\" id=\"yfb-pic\">Your picture</h3>");
					// A download error takes precedence over the loading state. Its Try again
					// reruns LoadPictureAsync for the report captured in this render.
					string? problem = _pictureProblem;
					if (problem != null)
					{
						builder.OpenComponent<DsStateInlineError>(337);
						builder.AddComponentParameter(338, "Title", "The picture did not load");
						builder.AddComponentParameter(339, "Message", problem);
						builder.AddAttribute(340, "ChildContent", (RenderFragment)(inner =>
						{
							inner.OpenElement(341, "button");
							inner.AddAttribute(342, "class", "pctl");
							inner.AddAttribute(343, "type", "button");
							inner.AddAttribute(344, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadPictureAsync(report)));
							inner.AddContent(345, "Try again");
							inner.CloseElement();
						}));
						builder.CloseComponent();
					}
					else if (_picture == null)
					{
						builder.OpenComponent<DsStateLoading>(346);
						builder.AddComponentParameter(347, "Lines", 3);
						builder.AddComponentParameter(348, "Label", "Loading the picture");
						builder.CloseComponent();
					}
					// The img is built even while it is hidden, so _img always refers to a live
					// element when OnAfterRenderAsync hands it to showPicture. No src is set here;
					// the script supplies the image.
					builder.OpenElement(349, "img");
					builder.AddAttribute(350, "class", "fbk-shot");
					builder.AddAttribute(351, "hidden", _picture == null);
					builder.AddAttribute(352, "alt", "The screen as you saw it when you sent this");
					builder.AddElementReferenceCapture(353, value => _img = value);
					builder.CloseElement();
					// Opening it larger needs the bytes in memory, so the button waits for the
					// download to finish.
					if (_picture != null)
					{
						builder.OpenElement(354, "button");
						builder.AddAttribute(355, "type", "button");
						builder.AddAttribute(356, "class", "ds-btn-text");
						builder.AddAttribute(357, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenPictureAsync));
						builder.AddContent(358, "Open it larger");
						builder.CloseElement();
					}
					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}
		}
		builder.CloseElement();
		builder.CloseElement();
	}

	protected override void OnInitialized()
	{
		// The lambda is read by the registry, not just once here. It names this editor only while
		// Dirty is true. For example, a heading changed from "Bug" to " Bug " trims to the same
		// text, so it does not count as dirty and no name is given.
		_tracked = Editors.Track(() => Dirty ? EditorRegistry.Name("Your feedback", $"number {ReportId}") : null, Lifetime?.Closed ?? default);
		// Freshness may be absent, and then there is no registration. RefreshForPillAsync then
		// never runs.
		_freshnessSource = Freshness?.Register(RefreshForPillAsync);
	}

	/// <summary>Fresh data when asked for, unless somebody is mid-edit or busy here.</summary>
	private async Task RefreshForPillAsync()
	{
		// Mid-edit it stays as it is.
		if (Dirty || _mode != Mode.None || _busy) return;
		// LoadAsync keeps the current report on screen until the new one arrives. The extra render
		// goes through InvokeAsync, so the update happens on the component's dispatcher.
		await LoadAsync();
		await InvokeAsync(StateHasChanged);
	}

	protected override async Task OnParametersSetAsync()
	{
		// Parameters are set again while the window is open; reload only when the number changes.
		if (_loadedId == ReportId) { ReadAnswer(); return; }
		// A new number starts from a blank slate. Clearing _report brings back the loading state,
		// and clearing _readFor lets ReadAnswer report the new report as read.
		_loadedId = ReportId; _report = null; _new = false; _readFor = null; _mode = Mode.None;
		// The Add text, its files and the status line are cleared here because Cancel does not
		// touch them. Cancel clears the rest of the form state.
		_add = null; _addError = null; _message = null; _addFiles.Clear(); Cancel();
		await LoadAsync();
	}

	/// <summary>Marks a new answer as new, and as read once for each answer, unless viewing as somebody else.</summary>
	private void ReadAnswer()
	{
		FeedbackMineDto? r = _report;
		// Returns without marking anything unless the report has loaded and either the caller says
		// it was opened for a new answer or Answers reports it as new.
		if (r == null || (!NewAnswer && !Answers.IsNew(r))) return;
		_new = true;
		// When viewing as someone else, the answer is still shown as new but is not reported as
		// read for them. The same (Id, AnsweredAt) pair is reported only once, and a later answer
		// changes AnsweredAt, so it is reported again.
		if (Viewing || (_readFor == (r.Id, r.AnsweredAt))) return;
		_readFor = (r.Id, r.AnsweredAt);
		// The returned task is not awaited, so loading and rendering do not wait for the read
		// mark.
		Answers.OpenedAsync(Api, r);
	}
	/// <summary>
	/// The report number and answer time last reported as read. It is null until the first report
	/// and after ReportId changes.
	/// </summary>
	private (int Id, DateTime? At)? _readFor;

	private async Task LoadAsync()
	{
		_failure = null;
		try
		{
			FeedbackMineDto report = await Api.GetMyFeedbackReportAsync(ReportId);
			// The previous picture id is kept so the picture is downloaded again only when it may
			// differ. On the first load both that id and _picture are null, so it always
			// downloads. On a refresh where the id is unchanged and the bytes are held, it skips
			// the download.
			Guid? was = _report?.PictureId;
			_report = report;
			// Called after _report is set because ReadAnswer reads _report. A refresh that brings
			// a newer AnsweredAt can then report the new answer as read.
			ReadAnswer();
			_freshnessSource?.Loaded();
			// A change can bring another picture; it loads without waiting for a press.
			if (report.PictureId != was || _picture == null) _ = LoadPictureAsync(report);
		}
		catch (ApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
		{
			// Somebody else's, or an organisation whose Raldalio does not have this page yet.
			_failure = "It is not one of yours, or your organisation's Raldalio needs the update that brings this page.";
		}
		catch (Exception ex) { _failure = ex.ToUserMessage(); }
		// Runs on success and failure alike, so the error or the fresh report appears even when
		// LoadAsync was started by a button rather than by the lifecycle.
		StateHasChanged();
	}

	/// <summary>The line under the title.</summary>
	private static string Subline(FeedbackMineDto report)
	{
		// Parts are joined with " · ". The "from" part is left out when Screen is empty, and "last
		// answered" is left out while AnsweredAt is null.
		var parts = new List<string> { "sent " + NzStamp.ToStamp(NzClock.ToNz(report.SentAt), "d MMM yyyy") };
		if (!string.IsNullOrEmpty(report.Screen)) parts.Add("from " + report.Screen);
		// Trim removes the stray space when AppVersion is empty, so the part is just the app name.
		parts.Add((FeedbackText.AppName(report.Product) + " " + report.AppVersion).Trim());
		if (report.AnsweredAt != null) parts.Add("last answered " + NzStamp.ToStamp(NzClock.ToNz(report.AnsweredAt.Value), "d MMM yyyy"));
		return string.Join(" · ", parts);
	}

	/// <summary>Where the conversation stops being what they have seen: for a fresh one, after their own latest message, which they have in front of them already.</summary>
	private DateTime? NewSince(FeedbackMineDto report)
		=> _new ? report.Notes.Where(FeedbackText.BySender).Select(n => (DateTime?)n.At).DefaultIfEmpty(report.SentAt).Max() : null;


	/// <summary>One thing open at a time; opening another is leaving the first, not adding to it.</summary>
	private void Start(Mode mode) { _mode = mode; _message = null; _reasonError = _wordsError = null; }

	private void StartChange()
	{
		// Copies the report into the editable fields each time Change is opened. Text from an
		// earlier, cancelled Change is therefore thrown away.
		if (_report == null) return;
		_kind = _report.Kind; _heading = _report.Heading ?? string.Empty; _words = _report.Words;
		Start(Mode.Change);
	}

	private void Cancel()
	{
		// Closes any open form and clears the Withdraw and StillHappening fields and errors. The
		// Change fields are not cleared because StartChange overwrites them.
		_mode = Mode.None;
		_reason = null; _why = null;
		_still = null; _stillFiles.Clear();
		_reasonError = _wordsError = null;
	}

	private void OnKindPicked(ChangeEventArgs e)
	{
		// Values that do not parse, such as an empty string, leave the kind as it was.
		if (Enum.TryParse(e.Value?.ToString(), out FeedbackKind kind)) _kind = kind;
	}
	private void OnReasonPicked(ChangeEventArgs e)
	{
		// An unparsable value, including the empty placeholder, resets the reason to null. Picking
		// clears the "Pick why." error.
		_reason = Enum.TryParse(e.Value?.ToString(), out FeedbackWithdrawReason reason) ? reason : null;
		_reasonError = null;
	}

	private Task ChangeAsync()
	{
		// Both fields are checked after trimming, so a heading of only spaces counts as missing.
		// The request carries the kind, heading and words together.
		if (string.IsNullOrWhiteSpace(_heading) || string.IsNullOrWhiteSpace(_words))
		{ _wordsError = "It needs a heading and a description."; return Task.CompletedTask; }
		return Do(async () => await Api.ChangeMyFeedbackAsync(ReportId, new ChangeFeedbackRequest
		{ Kind = _kind, Heading = _heading.Trim(), Words = _words.Trim() }),
			"Changed. What it said before is kept in the conversation.");
	}

	private Task WithdrawAsync()
	{
		// A reason is required, and without one nothing is sent. The extra words are optional and
		// are sent as null when blank.
		if (_reason is not { } reason) { _reasonError = "Pick why."; return Task.CompletedTask; }
		string? why = string.IsNullOrWhiteSpace(_why) ? null : _why.Trim();
		return Do(async () => await Api.WithdrawMyFeedbackAsync(ReportId, new WithdrawFeedbackRequest { Reason = reason, Words = why }),
			"Withdrawn. Send it again if you need it after all.");
	}

	/// <summary>
	/// Takes no input. What "back where it was" means is decided by the server call.
	/// </summary>
	private Task SendAgainAsync()
		=> Do(async () => await Api.SendMyFeedbackAgainAsync(ReportId), "Sent again. It is back where it was.");

	/// <summary>
	/// The request sets only Urgent. Kind, heading and words are left out of it.
	/// </summary>
	private Task UrgentAsync(bool urgent)
		=> Do(async () => await Api.ChangeMyFeedbackAsync(ReportId, new ChangeFeedbackRequest { Urgent = urgent }),
			FeedbackText.UrgentSaid(urgent));

	/// <summary>An answer, added under their own words: what an open question is asked for, and what "Add to it" is.</summary>
	private async Task AddAsync()
	{
		// Checked again here because the button's disabled state can be stale. The trimmed text is
		// what is sent.
		if (string.IsNullOrWhiteSpace(_add)) { _addError = "Type what to add first."; return; }
		string words = _add.Trim();
		bool asked = _report?.Stage == FeedbackStage.WaitingForSender;
		// Copies the picked files before sending. The list can then be cleared inside the action
		// while the copy's count still feeds the success line.
		List<FeedbackFilePick> files = [.. _addFiles];
		List<string> missed = [];
		await Do(async () =>
		{
			(int id, _)
				= await Api.AddToMyFeedbackAsync(ReportId, NoteFor(words, _addKey.For(FeedbackKind.ThingsNotWorking, null, words)), null);
			// Sent is called only after the note call returned. A later failure while uploading
			// files therefore does not reuse this key.
			_addKey.Sent();
			_add = null;
			// Files are uploaded against the new note's id. missed collects those that did not go,
			// and the success line reports them.
			if (files.Count > 0) missed = await FeedbackNoteFiles.SendAsync(Api, id, files);
			_addFiles.Clear();
			// Returning null makes Do reload the report, so the new note and any files appear in
			// the conversation.
			return null;
		}, () => FeedbackNoteFiles.SentLine(asked ? "Sent. It goes back to the people who asked." : "Added. The people who change the app are told.", files.Count, missed));
	}

	private async Task StillHappeningAsync()
	{
		// The blank check shares _wordsError with the Change form, which cannot be open at the
		// same time.
		if (string.IsNullOrWhiteSpace(_still)) { _wordsError = "Say what happens now."; return; }
		string words = _still.Trim();
		List<FeedbackFilePick> files = [.. _stillFiles];
		List<string> missed = [];
		await Do(async () =>
		{
			(int id, _) = await Api.AddToMyFeedbackAsync(ReportId, NoteFor(words, _stillKey.For(FeedbackKind.ThingsNotWorking, "still", words)), null, stillHappening: true);
			_stillKey.Sent();
			if (files.Count > 0) missed = await FeedbackNoteFiles.SendAsync(Api, id, files);
			_stillFiles.Clear();
			return null;
		}, () => FeedbackNoteFiles.SentLine("Sent. It is back to New, with what you said.", files.Count, missed));
	}

	/// <summary>What was asked, and which product and version it is about.</summary>
	private AddFeedbackNoteRequest NoteFor(string words, Guid key)
		=> new() { Words = words, Product = Product, AppVersion = AppVersion, SendKey = key };

	/// <summary>One action: busy, say so, reload what changed.</summary>
	private Task Do(Func<Task<FeedbackMineDto?>> act, string done) => Do(act, () => done);
	/// <summary>
	/// Runs one action at a time. It refuses while _busy, and it clears the status line and renders
	/// first so the buttons show their busy labels. The form is closed only on success, so a failed
	/// send keeps what the user typed.
	/// </summary>
	private async Task Do(Func<Task<FeedbackMineDto?>> act, Func<string> done)
	{
		if (_busy) return;
		_busy = true; _message = null;
		StateHasChanged();
		try
		{
			// When the action hands back a report, that report replaces _report without a second
			// request. When it returns null, LoadAsync fetches the report again.
			FeedbackMineDto? returned = await act();
			// Only a successful action closes the form and clears the Withdraw and StillHappening
			// text. Change fields are overwritten by the next StartChange anyway.
			_mode = Mode.None;
			_reason = null; _why = null; _still = null;
			// What it came back saying, where a change came back saying it: one trip for what changed.
			if (returned is not null) _report = returned; else await LoadAsync();
			Say(done(), false);
			// Raised after the report and message are in place, so a listener sees the finished
			// state.
			await OnChanged.InvokeAsync();
		}
		catch (Exception ex) when (ex.MayHaveLanded())
		{
			// Not a failure: it was sent, and doing it again sends it again.
			Say("Raldalio did not answer in time, so it may already have been sent. Press Send again: it will not be saved twice.", true);
		}
		catch (Exception ex) { Say(ex.ToUserMessage(), true); await LoadAsync(); }
		finally { _busy = false; StateHasChanged(); }
	}

	/// <summary>
	/// Sets the status line and its tone. Callers render afterwards, Do in its finally block.
	/// </summary>
	private void Say(string message, bool bad) { _message = message; _messageBad = bad; }

	private async Task OpenPictureAsync()
	{
		if (_picture == null) return;
		// Falls back to a name built from the report number and to image/png when the download
		// gave no name or type.
		try { await Files.OpenAsync(_pictureName ?? $"Feedback {ReportId} screen.png", _pictureType ?? "image/png", _picture); }
		catch (Exception ex) { Say(ex.ToUserMessage(), true); }
	}

	private async Task LoadPictureAsync(FeedbackMineDto report)
	{
		// Clears any previous bytes and error first. The column then shows loading, and
		// OnAfterRenderAsync waits for the new bytes.
		_picture = null; _pictureProblem = null; _pictureShown = false;
		if (report.PictureId is not { } id) return;
		try
		{
			(byte[] bytes, string? fileName, string? contentType) = await Api.DownloadDocumentAsync(id);
			// Another report can have been loaded while this picture was on its way.
			if (_report?.Id != report.Id) return;
			// Blank name and type are stored as null, so OpenPictureAsync and OnAfterRenderAsync
			// fall back to their defaults.
			_picture = bytes;
			_pictureName = string.IsNullOrWhiteSpace(fileName) ? null : fileName;
			_pictureType = string.IsNullOrWhiteSpace(contentType) ? null : contentType;
		}
		catch (Exception ex) { _pictureProblem = ex.ToUserMessage(); }
		// This method finishes after LoadAsync has returned, so the render goes through
		// InvokeAsync rather than being called directly.
		await InvokeAsync(StateHasChanged);
	}

	protected override async Task OnAfterRenderAsync(bool firstRender)
	{
		// Acts only once per downloaded picture, on whichever render first has the bytes, whether
		// or not it is the first render.
		if (_picture == null || _pictureShown) return;
		_pictureShown = true;
		// The flag is set before trying, and script errors, a lost connection or an invalid
		// operation are swallowed. A failed draw is therefore not retried until the picture is
		// downloaded again.
		try
		{
			_module ??= await Js.InvokeAsync<IJSObjectReference>("import", Module);
			await _module.InvokeVoidAsync("showPicture", _img, _picture, _pictureType ?? "image/png");
		}
		catch (JSException) { } catch (JSDisconnectedException) { } catch (InvalidOperationException) { }
	}

	/// <summary>
	/// Ends the editor tracking and the freshness registration first. It then asks the module to
	/// clear the img before releasing the module, ignoring script errors and a lost connection.
	/// </summary>
	public async ValueTask DisposeAsync()
	{
		_tracked?.Dispose();
		_freshnessSource?.Dispose();
		try
		{
			if (_module != null)
			{
				await _module.InvokeVoidAsync("showPicture", _img, null, null);
				await _module.DisposeAsync();
			}
		}
		catch (JSException) { } catch (JSDisconnectedException) { }
	}
}

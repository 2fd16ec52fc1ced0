/*
 * Shows one mail thread and its reply box, building the markup by hand in BuildRenderTree and
 * carrying out the thread's actions through the API client. LoadAsync is the one path that reads
 * the thread: it hands the reading to Take, which rebuilds the rows and meets the reply draft,
 * then chooses where the view should settle, arms a timer for the next pending message and decides
 * whether to report the thread opened. Sending, taking back, sending now, stopping an ask and
 * filing each set a busy flag, call the service, read the thread again and raise OnChanged, first
 * noting ThreadId so a result is dropped once the pane shows another thread. The reply draft lives
 * in the shared MailDrafts store, and Touch with the ReplyTouched event keeps other open copies of
 * the same reply in step. Scrolling and focus are asked for by setting fields that
 * OnAfterRenderAsync reads once and passes to a JavaScript module.
 */
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using Raldalio.Application.DTOs.Mail;
using Raldalio.Core.Mail;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Mail;

/// <summary>
/// The thread opened in place, between the list and the others: the people on it, what it
/// has been put away for on top, and the messages, the long one along with the short ones.
/// </summary>
public class MailThreadPane : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// The pane's whole state belongs to this id: changing it resets everything in
    /// OnParametersSetAsync, and every service call notes it first and compares it again after
    /// awaiting, so an answer for a thread no longer shown changes nothing.
    /// </summary>
    [Parameter, EditorRequired] public int ThreadId { get; set; }

    /// <summary>
    /// Raised after a successful action, a timed reading of a pending message, or a successful
    /// report that the thread was opened, so the parent can read its own list again.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }
    /// <summary>
    /// Raised when the service answers a read, a reply or an export with null, or a put away or
    /// bring back with false: the thread is treated as gone for this reader.
    /// </summary>
    [Parameter] public EventCallback OnGone { get; set; }
    [Parameter] public EventCallback<MailThreadDto> OnAddPeople { get; set; }
    [Parameter] public EventCallback<MailThreadDto> OnLeave { get; set; }
    /// <summary>
    /// Raised when a taken-back message was not a copy of a send and taking it back ended the
    /// thread; the thread passed is the one last shown, since there is nothing to read any more.
    /// </summary>
    [Parameter] public EventCallback<(MailThreadDto Thread, MailTakenBackDto Taken)> OnEnded { get; set; }
    /// <summary>
    /// Only wired to the back button, which is drawn when the pane is not inside the slideout.
    /// </summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>The thread opened, so the list can mark it read rather than guess.</summary>
    [Parameter] public EventCallback<MailThreadDto> OnRead { get; set; }

    /// <summary>Opens the send this thread is a copy of.</summary>
    [Parameter] public EventCallback<int> OnOpenSend { get; set; }

    /// <summary>Pass it on to the thread a link points to.</summary>
    [Parameter] public EventCallback<int> OnOpenThread { get; set; }

    [Parameter] public bool TakesKeyboard { get; set; }

    /// <summary>
    /// A message of a send was taken back rather than sent: it moves to that send's draft.
    /// </summary>
    [Parameter] public EventCallback<(MailTakenBackDto Taken, MailDrafts.Returned Returned)> OnSendTakenBack { get; set; }

    /// <summary>
    /// Shown inside the slideout, which has its own way back: no back button or subject here.
    /// </summary>
    [Parameter] public bool InSlideout { get; set; }

    /// <summary>
    /// Registered with the cascading tracker once per thread, so the tracker can ask for a quiet
    /// reading; it is told Loaded after each successful reading and replaced when ThreadId changes.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Built from the thread's items by MailLine.Rows in Take; empty until the first reading, and
    /// emptied again when the pane moves to another thread.
    /// </summary>
    private IReadOnlyList<MailLine.Row> _rows = [];
    /// <summary>
    /// Fixed element ids: the labels and aria attributes point at them, and Refuse and CloseLinks
    /// put them in _focusId so the script can move focus there after the next render.
    /// </summary>
    private const string AskId = "ml-ask";
    private const string AskEveryoneId = "ml-ask-all";
    private const string AskingLabelId = "ml-asking-k";
    private const string PeopleLabelId = "ml-th-people-k";
    private const string AddLinkId = "ml-reply-addlink";
    private const string LinkPanelId = "ml-reply-linkpick";
    private const string LinkChipsId = "ml-reply-links";
    private const string AttachId = "ml-reply-attach";
    private const string FileRowsId = "ml-reply-files";
    /// <summary>
    /// Made anew for each thread with a loader that asks the service for a file preview; the old
    /// one is cleared first so previews of one thread are not kept for the next.
    /// </summary>
    private MailFilePreviews? _previews;

    /// <summary>
    /// Null while the thread is being read for the first time, or when that first reading failed; a
    /// later failed reading leaves it as it was.
    /// </summary>
    private MailThreadDto? _thread;
    /// <summary>
    /// The ThreadId the current state was built for. It starts at 0, so the first parameters set
    /// with any other id reset the pane and read the thread.
    /// </summary>
    private int _shownId;
    /// <summary>
    /// Whole-pane failure, shown in place of the thread; LoadAsync sets it only when no thread was
    /// on screen yet.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Failure of a header action, filing or exporting, shown under the header rather than over the
    /// thread.
    /// </summary>
    private string? _headFailure;
    /// <summary>
    /// Failure of the last send, shown in the hint row and handed to the writer; every edit to the
    /// draft clears it.
    /// </summary>
    private string? _sendFailure;
    /// <summary>
    /// A failure tied to one message, drawn only under the message whose id matches; any new
    /// per-message action clears it.
    /// </summary>
    private (int Message, string Why)? _messageFailure;
    private bool _sending;
    private bool _filing;
    private bool _exporting;
    /// <summary>
    /// Status line shown after an export was saved; cleared when the next export starts.
    /// </summary>
    private string? _exported;
    /// <summary>
    /// Id of the message an action is running on, 0 when none. Each per-message action returns at
    /// once while it is not 0, so only one runs at a time across the whole thread.
    /// </summary>
    private int _busyMessage;

    /// <summary>
    /// The reply draft for this thread, taken from the shared store. SendAsync replaces it after a
    /// successful send, and SendFromWriterAsync compares references to tell whether that happened.
    /// </summary>
    private MailDrafts.Reply _draft = new();

    /// <summary>
    /// _linking keeps the link picker open; _allPeople shows everyone on the thread rather than the
    /// first few.
    /// </summary>
    private bool _linking, _allPeople;

    /// <summary>
    /// Ids of the reader's own messages whose full list of openers is shown; ShowOpens adds and
    /// removes them.
    /// </summary>
    private readonly HashSet<int> _allOpens = [];

    /// <summary>
    /// The messages area, captured while rendering and passed to the script to scroll it.
    /// </summary>
    private ElementReference _area;
    private MailWriteBox? _writer;
    /// <summary>
    /// The mail script module, imported the first time OnAfterRenderAsync has something to do, and
    /// disposed in DisposeAsync.
    /// </summary>
    private IJSObjectReference? _module;
    /// <summary>
    /// Null asks for no settling. 0 is passed to the script as no message, which is what a load
    /// with toEnd and Show ask for; any other value is the id of the message to settle on, the
    /// first new one.
    /// </summary>
    private int? _settleTo;
    /// <summary>
    /// _caretToEnd puts the caret at the end of the write box after the next render; _toArea asks
    /// the script to move to the messages area.
    /// </summary>
    private bool _caretToEnd, _toArea;
    /// <summary>
    /// A message the script should bring into view: GoTo sets First to true, a stopped ask sets it
    /// to false.
    /// </summary>
    private (int MessageId, bool First)? _toMessage;
    /// <summary>
    /// An element id the script focuses after the next render; set by Refuse and CloseLinks.
    /// </summary>
    private string? _focusId;

    // The earliest moment a message should leave: asked again when that moment comes.
    private CancellationTokenSource? _due;
    /// <summary>
    /// Which pending message the due timer was set for, and how many times it has already come
    /// round for that same message; WatchForSending starts it at 0 for a new message and clears it
    /// when nothing is pending.
    /// </summary>
    private (int MessageId, int Tries) _dueFor;

    // New messages not yet reported as opened, waiting for the reader to click or type here.
    private bool _unreported;
    /// <summary>
    /// Refusal wordings from the service that mean the asking part of a reply no longer holds.
    /// SendAsync matches the message text exactly, and Refuse tests one of them by its exact text,
    /// so these strings must stay word for word what the service says.
    /// </summary>
    private static readonly HashSet<string> AskRefusals =
    [
        "Choose who you are asking for a reply.",
        "Someone you chose is not on this thread now.",
        "Nobody else is on this thread to ask.",
        "That message is not asking you for a reply now.",
    ];

    // The small wording, once a minute, so nobody has to walk away and come back to read it.
    private CancellationTokenSource? _minute;

    /// <summary>
    /// _writing opens the large writer. _writerAssist tells it to start with its help open,
    /// _mayAssist is the answer on whether help may be offered, and _assistAsked makes sure that is
    /// asked only once.
    /// </summary>
    private bool _writing;
    private bool _writerAssist;
    private bool _mayAssist;
    private bool _assistAsked;

    /// <summary>
    /// The shared store of reply drafts: Drafts.On hands out this thread's draft, and its
    /// ReplyTouched event tells every open copy of the pane that a reply changed.
    /// </summary>
    [Inject] private MailDrafts Drafts { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Inject] private EvtaRel.UI.Services.IDownloadSaver Saver { get; set; } = null!;

    [Inject] private IConnectionState Connection { get; set; } = null!;

    /// <summary>While the opening is unreported, a click or key here reports it.</summary>
    private IReadOnlyDictionary<string, object>? HereHandlers => !_unreported
        ? null
        : new Dictionary<string, object>
        {
            ["onclick"] = EventCallback.Factory.Create<MouseEventArgs>(this, ReaderIsHereAsync),
            ["onkeydown"] = EventCallback.Factory.Create<KeyboardEventArgs>(this, ReaderIsHereAsync),
        };

    /// <summary>
    /// Draws one of three states: the failure with a retry button, a loading line while no thread
    /// is held, or the thread itself. Sequence numbers are fixed literals, so each kind of element
    /// keeps its number from one render to the next and the diff can match them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (_failure is { } failure)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "ml-state");
            builder.OpenComponent<DsStateInlineError>(2);
            builder.AddComponentParameter(3, "Title", "The thread did not open");
            builder.AddComponentParameter(4, "Message", failure);
            builder.AddAttribute(5, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(6, "button");
                retry.AddAttribute(7, "class", "pctl");
                retry.AddAttribute(8, "type", "button");
                // Retry reads with settle and byReader set, so the view settles on the first new
                // message and any new messages are reported opened at once.
                retry.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadAsync(true, false, true)));
                retry.AddContent(10, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        if (_thread is not { } t)
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "ml-state");
            builder.OpenComponent<DsStateLoading>(13);
            builder.AddComponentParameter(14, "Label", "Opening the thread");
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // Taken once per render, so every relative wording on the page (ask ages, opened times,
        // line marks) is worked out from the same moment.
        var now = NzClock.Now;
        // The reader is never someone they can ask; askable and others leave them out, and others
        // being empty means nobody is left to write to.
        var askable = t.People.Where(p => !p.IsYou).ToList();
        var others = askable.Select(p => p.FirstName).ToList();
        var has = !string.IsNullOrWhiteSpace(_draft.Text);
        // Null when the draft could be sent; otherwise the reason, which disables the send buttons
        // and feeds the hint under the box.
        var refusal = MailRules.MessageRefusal(_draft.Text, _draft.Links.Count, _draft.Files.Count);
        var attaching = _draft.Attaching is not null;
        // listed drives the replying checkboxes and ticked the wording of the send button; both
        // are worked out by the draft against the thread just read.
        var listed = _draft.Listed(t);
        var ticked = _draft.Ticked(t);
        var asked = askable.Count(p => _draft.Asked.Contains(p.UserId));
        // named is how many people are shown before the 'and more' button; hidden is true only
        // when that leaves someone out, e.g. 9 people with 6 named shows 'and 3 more'.
        var named = MailWords.Named(t.People.Count, 6);
        var hidden = named < t.People.Count;

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "ml-th");
        // HereHandlers is null unless new messages wait to be reported, and then adds nothing;
        // otherwise any click or key inside the thread reports it opened once.
        builder.AddMultipleAttributes(17, HereHandlers);

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "ml-th-head");
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "ml-th-top");
        // Inside the slideout there is no back button or subject, as the slideout has its own.
        if (!InSlideout)
        {
            builder.OpenElement(22, "button");
            builder.AddAttribute(23, "type", "button");
            builder.AddAttribute(24, "class", "pctl ml-back");
            builder.AddAttribute(25, "title", "Back to your threads");
            builder.AddAttribute(26, "aria-label", "Back to your threads");
            builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
            builder.AddMarkupContent(28, "←");
            builder.CloseElement();
            builder.AddMarkupContent(29, " ");
            builder.OpenElement(30, "h2");
            builder.AddAttribute(31, "class", "ml-th-subj");
            builder.AddContent(32, t.Subject);
            builder.CloseElement();
        }
        builder.OpenComponent<DsRecordId>(33);
        builder.AddComponentParameter(34, "Kind", "Thread");
        builder.AddComponentParameter(35, "Id", t.Id);
        builder.CloseComponent();
        builder.AddMarkupContent(36, " ");
        builder.OpenElement(37, "span");
        builder.AddAttribute(38, "class", "ml-th-acts");
        // Adding people is offered unless the thread is a copy of a send made for the reader or
        // the reader is the client. When it cannot be done the button stays, disabled, with a
        // title saying whether the thread is closed or full.
        if (t.Send is not { YouAreFor: true } && !t.YouAreTheClient)
        {
            builder.OpenComponent<DsButtonControl>(39);
            builder.AddComponentParameter(40, "Label", "Add people");
            builder.AddComponentParameter(41, "Icon", "plus");
            builder.AddComponentParameter(42, "Disabled", !t.CanAddPeople);
            builder.AddComponentParameter(43, "Title", t.CanAddPeople
                ? null
                : t.Closed ? "This thread is closed, so nobody can be added" : MailWords.FullTitle);
            builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create(this, () => OnAddPeople.InvokeAsync(t)));
            builder.CloseComponent();
        }
        // The one filing button turns: an away thread offers to bring it back, any other offers to
        // put it away; both are disabled while a filing call runs.
        if (t.Away)
        {
            builder.OpenComponent<DsButtonControl>(45);
            builder.AddComponentParameter(46, "Label", "Bring back");
            builder.AddComponentParameter(47, "Title", t.AwayIdle ? MailWords.BringBackIdleTitle : "Put this thread back in your list");
            builder.AddComponentParameter(48, "Disabled", _filing);
            builder.AddComponentParameter(49, "OnClick", EventCallback.Factory.Create(this, () => FileAsync(false)));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsButtonControl>(50);
            builder.AddComponentParameter(51, "Label", "Put away");
            builder.AddComponentParameter(52, "Title", "Take this thread out of your list until someone else writes on it");
            builder.AddComponentParameter(53, "Disabled", _filing);
            builder.AddComponentParameter(54, "OnClick", EventCallback.Factory.Create(this, () => FileAsync(true)));
            builder.CloseComponent();
        }
        // Export stays disabled and relabelled while a call is running, so it cannot be started
        // twice.
        builder.OpenComponent<DsButtonControl>(55);
        builder.AddComponentParameter(56, "Label", _exporting ? "Exporting" : "Export");
        builder.AddComponentParameter(57, "Icon", "download");
        builder.AddComponentParameter(58, "Title", "Save this thread as a PDF: every message you can see on it, with who wrote it and when, and the names of its files");
        builder.AddComponentParameter(59, "Disabled", _exporting);
        builder.AddComponentParameter(60, "OnClick", EventCallback.Factory.Create(this, ExportAsync));
        builder.CloseComponent();
        builder.AddMarkupContent(61, " ");
        builder.OpenComponent<DsButtonControl>(62);
        builder.AddComponentParameter(63, "Label", "Leave this thread");
        builder.AddComponentParameter(64, "OnClick", EventCallback.Factory.Create(this, () => OnLeave.InvokeAsync(t)));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(65, " ");

        builder.OpenElement(66, "div");
        builder.AddAttribute(67, "class", "ml-th-people");
        builder.OpenElement(68, "span");
        builder.AddAttribute(69, "class", "ml-th-k");
        builder.AddAttribute(70, "id", PeopleLabelId);
        builder.AddContent(71, "On this thread");
        builder.CloseElement();
        builder.AddMarkupContent(72, " ");
        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "ml-th-who");
        builder.AddAttribute(75, "role", "group");
        builder.AddAttribute(76, "aria-labelledby", PeopleLabelId);
        // The expanded marker and the tab stop only appear when the list is open and there really
        // is someone beyond the first few.
        builder.AddAttribute(77, "data-all", _allPeople && hidden ? "1" : null);
        builder.AddAttribute(78, "tabindex", _allPeople && hidden ? "0" : null);
        // Shows either the named few or everyone, depending on _allPeople; each person is keyed by
        // user id so the list can grow and shrink without rebuilding the rest.
        foreach (var person in t.People.Take(_allPeople ? t.People.Count : named))
        {
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "ml-person");
            builder.SetKey(person.UserId);
            builder.OpenComponent<DsAvatar>(81);
            builder.AddComponentParameter(82, "Name", person.Name);
            builder.AddComponentParameter(83, "Size", 26);
            builder.CloseComponent();
            builder.AddMarkupContent(84, " ");
            builder.AddContent(85, person.IsYou ? "You" : person.Name);
            if (!person.IsYou && !string.IsNullOrWhiteSpace(person.Position))
            {
                builder.OpenElement(86, "i");
                builder.AddContent(87, person.Position);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        // The toggle only exists while someone is hidden; its label counts the people beyond the
        // named ones.
        if (hidden)
        {
            builder.OpenElement(88, "button");
            builder.AddAttribute(89, "type", "button");
            builder.AddAttribute(90, "class", "pctl");
            builder.AddAttribute(91, "aria-expanded", _allPeople ? "true" : "false");
            builder.AddAttribute(92, "aria-label", _allPeople
                ? "Show fewer of the people on this thread"
                : MailWords.AndMoreOnThread(t.People.Count - named));
            builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TogglePeople));
            builder.AddContent(94, _allPeople ? "Show fewer" : MailWords.AndMore(t.People.Count - named));
            builder.CloseElement();
        }
        builder.CloseElement();

        if (t.AwayIdle)
        {
            builder.OpenElement(95, "div");
            builder.AddAttribute(96, "class", "ml-th-copy");
            builder.OpenElement(97, "span");
            builder.AddContent(98, MailWords.AwayIdleNote);
            builder.CloseElement();
            builder.CloseElement();
        }
        // The client note is dropped once the thread is closed, where the closed note takes its
        // place.
        if (t.ClientName is { } clientName && !t.Closed)
        {
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "ml-th-copy");
            builder.OpenElement(101, "span");
            builder.AddContent(102, MailWords.ClientReadsAll(clientName));
            builder.CloseElement();
            builder.CloseElement();
        }
        if (t.Closed)
        {
            builder.OpenElement(103, "div");
            builder.AddAttribute(104, "class", "ml-th-copy");
            builder.OpenElement(105, "span");
            builder.AddContent(106, "This thread is closed. Your organisation does not let clients and staff write to each other here. You can still read it.");
            builder.CloseElement();
            builder.CloseElement();
        }
        // A copy made for the reader only says so; a copy the reader sent also offers a button to
        // open the send and all its copies through OnOpenSend.
        if (t.Send is { } copy)
        {
            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "ml-th-copy");
            if (copy.YouAreFor)
            {
                builder.OpenElement(109, "span");
                builder.AddContent(110, MailWords.CopyForYou(copy));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(111, "span");
                builder.AddContent(112, MailWords.CopyOfSend(copy));
                builder.CloseElement();
                builder.AddMarkupContent(113, " ");
                builder.OpenElement(114, "button");
                builder.AddAttribute(115, "type", "button");
                builder.AddAttribute(116, "class", "pctl");
                builder.AddAttribute(117, "aria-label", MailWords.AllCopiesName(copy.Copies));
                builder.AddAttribute(118, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenSend.InvokeAsync(copy.SendId)));
                builder.AddContent(119, MailWords.AllCopies(copy.Copies));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // At most two asks are shown at the top; HeadMore is given the rest, e.g. five asks show
        // two rows and pass 3, and its line is drawn only when it returns one.
        if (t.AsksYou.Count > 0)
        {
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "ml-th-asks");
            foreach (var ask in t.AsksYou.Take(2))
            {
                builder.OpenElement(122, "div");
                builder.AddAttribute(123, "class", "ml-th-ask");
                builder.SetKey(ask.MessageId);
                builder.OpenElement(124, "span");
                builder.AddContent(125, MailWords.HeadAsk(ask, now));
                builder.CloseElement();
                builder.AddMarkupContent(126, " ");
                builder.OpenElement(127, "button");
                builder.AddAttribute(128, "type", "button");
                builder.AddAttribute(129, "class", "pctl");
                builder.AddAttribute(130, "aria-label", MailWords.GoToItName(ask, now));
                // Go to it only sets _toMessage; the scrolling happens after this render, in
                // OnAfterRenderAsync.
                builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTo(ask.MessageId)));
                builder.AddContent(132, "Go to it");
                builder.CloseElement();
                builder.CloseElement();
            }
            if (MailWords.HeadMore(t.AsksYou.Count - 2) is { } headMore)
            {
                builder.OpenElement(133, "span");
                builder.AddContent(134, headMore);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // Header failures are announced as alerts; the export status is a polite status.
        if (_headFailure is { } headFailure)
        {
            builder.OpenElement(135, "span");
            builder.AddAttribute(136, "class", "ml-k");
            builder.AddAttribute(137, "data-bad", "1");
            builder.AddAttribute(138, "role", "alert");
            builder.AddContent(139, headFailure);
            builder.CloseElement();
        }
        if (_exported is { } exported)
        {
            builder.OpenElement(140, "span");
            builder.AddAttribute(141, "class", "ml-k");
            builder.AddAttribute(142, "role", "status");
            builder.AddContent(143, exported);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(144, " ");

        builder.OpenElement(145, "div");
        builder.AddAttribute(146, "class", "ml-msgs");
        builder.AddAttribute(147, "tabindex", "0");
        builder.AddAttribute(148, "role", "group");
        builder.AddAttribute(149, "aria-label", "Messages");
        // The captured area is what the script scrolls when settling, going to a message or going
        // to the area.
        builder.AddElementReferenceCapture(150, area => _area = area);
        // Rows come in three kinds: a day mark, an event such as someone joining, and a message;
        // the first two end with continue, so everything below is message rendering.
        foreach (var row in _rows)
        {
            // The piece of the line entering and leaving this row; PieceOf turns them into data
            // attributes and leaves the attribute out for any other value.
            var pieceIn = PieceOf(row.In);
            var pieceOut = PieceOf(row.Out);
            if (row.Kind == MailLine.Kind.Day)
            {
                builder.OpenElement(151, "div");
                builder.AddAttribute(152, "class", "ml-ln ml-day");
                builder.AddAttribute(153, "data-in", pieceIn);
                builder.AddAttribute(154, "data-out", pieceOut);
                builder.AddAttribute(155, "data-new", row.NewFromHere ? "1" : null);
                // The key is d, the day as eight digits, and n when the new-from-here mark sits on
                // that day, so the marked and unmarked day mark of the same day are different
                // elements.
                builder.SetKey($"d{row.Day:yyyyMMdd}{(row.NewFromHere ? "n" : "")}");
                builder.AddContent(156, Ties(row.Ties));
                builder.AddMarkupContent(157, " <span class=\"ml-bead\" aria-hidden=\"true\"></span> ");
                builder.OpenElement(158, "span");
                builder.AddContent(159, MailWords.LineMark(row.Day, row.NewFromHere, now));
                builder.CloseElement();
                builder.CloseElement();
                continue;
            }

            var item = row.Item;
            if (row.Kind == MailLine.Kind.Event)
            {
                builder.OpenElement(160, "div");
                builder.AddAttribute(161, "class", "ml-ln ml-event");
                builder.AddAttribute(162, "data-in", pieceIn);
                builder.AddAttribute(163, "data-out", pieceOut);
                // Events have no id of their own, so the key joins their kind, their time in ticks
                // and the person's name.
                builder.SetKey($"e{item.Kind}{item.At.Ticks}{item.PersonName}");
                builder.AddContent(164, Ties(row.Ties));
                builder.AddMarkupContent(165, " ");
                builder.OpenComponent<DsAvatar>(166);
                builder.AddComponentParameter(167, "Name", item.PersonName);
                builder.AddComponentParameter(168, "Size", 22);
                builder.CloseComponent();
                builder.AddMarkupContent(169, " ");
                builder.OpenElement(170, "span");
                builder.AddContent(171, MailWords.Event(item, now));
                builder.CloseElement();
                builder.CloseElement();
                continue;
            }

            // A message row without an id falls back to 0, which is then used as its key, its data
            // attribute and for the busy checks.
            var messageId = item.MessageId.GetValueOrDefault();
            builder.OpenElement(172, "article");
            builder.AddAttribute(173, "class", "ml-ln ml-msg");
            builder.AddAttribute(174, "data-in", pieceIn);
            builder.AddAttribute(175, "data-out", pieceOut);
            // data-you and data-pending are only present when true, as Blazor leaves out
            // attributes whose value is null.
            builder.AddAttribute(176, "data-you", item.IsYours ? "1" : null);
            builder.AddAttribute(177, "data-pending", item.Pending ? "1" : null);
            builder.AddAttribute(178, "data-msg", messageId);
            builder.AddAttribute(179, "tabindex", "-1");
            builder.SetKey($"m{messageId}");
            builder.AddContent(180, Ties(row.Ties));
            builder.AddMarkupContent(181, " ");
            builder.OpenElement(182, "span");
            builder.AddAttribute(183, "class", "ml-knot");
            builder.OpenComponent<DsAvatar>(184);
            builder.AddComponentParameter(185, "Name", item.SenderName);
            builder.AddComponentParameter(186, "Size", 30);
            builder.AddComponentParameter(187, "Muted", item.Pending);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(188, " ");
            builder.OpenElement(189, "div");
            builder.AddAttribute(190, "class", "ml-msg-box");
            builder.OpenElement(191, "div");
            builder.AddAttribute(192, "class", "ml-msg-h");
            builder.OpenElement(193, "b");
            builder.AddContent(194, item.IsYours ? "You" : item.SenderName);
            builder.CloseElement();
            if (!item.IsYours && !string.IsNullOrWhiteSpace(item.SenderPosition))
            {
                builder.OpenElement(195, "i");
                builder.AddContent(196, item.SenderPosition);
                builder.CloseElement();
            }
            if (item.IsNew)
            {
                builder.OpenElement(197, "span");
                builder.AddAttribute(198, "class", "ds-sr");
                builder.AddContent(199, "New");
                builder.AddContent(200, ".");
                builder.CloseElement();
            }
            // Pending wins over asking: a pending message shows only the pending chip, and the ask
            // chip appears once it has left.
            if (item.Pending)
            {
                builder.OpenComponent<DsChip>(201);
                builder.AddComponentParameter(202, "Label", "Pending");
                builder.AddComponentParameter(203, "Tone", "warn");
                builder.CloseComponent();
            }
            else if (item.AsksReply)
            {
                builder.OpenComponent<DsChip>(204);
                builder.AddComponentParameter(205, "Label", item.IsYours ? "You asked for a reply" : "Asks for a reply");
                builder.CloseComponent();
            }
            builder.OpenElement(206, "time");
            builder.AddAttribute(207, "datetime", MailWords.Machine(item.At));
            builder.AddAttribute(208, "title", MailWords.Stamp(item.At, now));
            builder.AddContent(209, MailWords.Clock(item.At));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(210, " ");
            builder.OpenElement(211, "div");
            builder.AddAttribute(212, "class", "ml-msg-b");
            builder.OpenComponent<MailBodyText>(213);
            builder.AddComponentParameter(214, "Body", item.Body);
            builder.AddComponentParameter(215, "LinkClass", "ml-out");
            builder.AddComponentParameter(216, "HiddenClass", "ds-sr");
            builder.CloseComponent();
            builder.CloseElement();
            if (item.Links is { Count: > 0 } links)
            {
                builder.OpenComponent<MailLinkList>(217);
                builder.AddComponentParameter(218, "Links", (IReadOnlyList<MailLinkDto>)links);
                builder.AddComponentParameter(219, "OnOpenThread", EventCallback.Factory.Create<int>(this, OnOpenThread));
                builder.CloseComponent();
            }
            if (item.Files is { Count: > 0 } files)
            {
                builder.OpenComponent<MailFiles>(220);
                builder.AddComponentParameter(221, "Files", (IReadOnlyList<MailFileDto>)files);
                builder.AddComponentParameter(222, "Previews", _previews);
                builder.CloseComponent();
            }
            if (MailWords.ReplyFor(item) is { } replyFor)
            {
                builder.OpenElement(223, "div");
                builder.AddAttribute(224, "class", "ml-msg-n");
                builder.OpenElement(225, "span");
                builder.AddContent(226, replyFor);
                builder.CloseElement();
                builder.CloseElement();
            }
            if (MailWords.AsksWho(item) is { } asksWho)
            {
                builder.OpenElement(227, "div");
                builder.AddAttribute(228, "class", "ml-msg-n");
                builder.OpenElement(229, "span");
                builder.AddContent(230, asksWho);
                builder.CloseElement();
                builder.CloseElement();
            }
            if (MailWords.AskStands(item, now) is { Count: > 0 } stands)
            {
                builder.OpenElement(231, "div");
                builder.AddAttribute(232, "class", "ml-msg-n");
                foreach (var stand in stands)
                {
                    builder.OpenElement(233, "span");
                    builder.AddContent(234, stand);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Who opened it is only shown on the reader's own messages that have left. With the
            // full list open the complete wording and Show fewer are drawn; otherwise OpenedFirst
            // gives a short line, and when it gives none the complete wording is drawn with no
            // button.
            if (item.IsYours && !item.Pending)
            {
                var allOpens = _allOpens.Contains(messageId);
                builder.OpenElement(235, "div");
                builder.AddAttribute(236, "class", "ml-msg-n");
                var firstOpens = allOpens ? null : MailWords.OpenedFirst(item.Opens, now);
                if (firstOpens is not null)
                {
                    // The count beyond the button takes three names as already shown: seven opens
                    // gives 'and 4 more'.
                    var moreOpens = item.Opens.Count - 3;
                    builder.OpenElement(237, "span");
                    builder.AddContent(238, firstOpens);
                    builder.CloseElement();
                    builder.AddMarkupContent(239, " ");
                    builder.OpenElement(240, "button");
                    builder.AddAttribute(241, "type", "button");
                    builder.AddAttribute(242, "class", "pctl");
                    builder.AddAttribute(243, "aria-expanded", "false");
                    builder.AddAttribute(244, "aria-label", MailWords.AndMoreOpened(moreOpens));
                    builder.AddAttribute(245, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowOpens(messageId, true)));
                    builder.AddContent(246, MailWords.AndMore(moreOpens));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(247, "span");
                    builder.AddContent(248, MailWords.Opened(item.Opens, now));
                    builder.CloseElement();
                    if (allOpens)
                    {
                        builder.OpenElement(249, "button");
                        builder.AddAttribute(250, "type", "button");
                        builder.AddAttribute(251, "class", "pctl");
                        builder.AddAttribute(252, "aria-expanded", "true");
                        builder.AddAttribute(253, "aria-label", "Show fewer of the people who opened it");
                        builder.AddAttribute(254, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowOpens(messageId, false)));
                        builder.AddContent(255, "Show fewer");
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }

            // A pending message with a release time gets a countdown and two actions; failing
            // that, a message asking the reader, on an open thread, gets Reply; failing that, one
            // the reader may stop gets Stop asking. The busy message disables its own buttons.
            if (item.Pending && item.ReleaseAt is { } releaseAt)
            {
                builder.OpenElement(256, "div");
                builder.AddAttribute(257, "class", "ml-msg-n");
                builder.AddAttribute(258, "role", "status");
                builder.OpenComponent<MailCountdown>(259);
                builder.AddComponentParameter(260, "ReleaseAt", releaseAt);
                builder.CloseComponent();
                builder.AddMarkupContent(261, " ");
                builder.OpenElement(262, "button");
                builder.AddAttribute(263, "type", "button");
                builder.AddAttribute(264, "class", "pctl");
                builder.AddAttribute(265, "disabled", _busyMessage == messageId);
                builder.AddAttribute(266, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => TakeBackAsync(messageId)));
                builder.AddContent(267, "Take it back");
                builder.CloseElement();
                builder.AddMarkupContent(268, " ");
                builder.OpenElement(269, "button");
                builder.AddAttribute(270, "type", "button");
                builder.AddAttribute(271, "class", "pctl");
                builder.AddAttribute(272, "disabled", _busyMessage == messageId);
                builder.AddAttribute(273, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendNowAsync(messageId)));
                builder.AddContent(274, "Send now");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (item.Asked is { AsksYou: true } && !t.Closed)
            {
                builder.OpenElement(275, "div");
                builder.AddAttribute(276, "class", "ml-msg-n");
                builder.OpenElement(277, "button");
                builder.AddAttribute(278, "type", "button");
                builder.AddAttribute(279, "class", "pctl");
                builder.AddAttribute(280, "aria-label", MailWords.ReplyName(item, now));
                builder.AddAttribute(281, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ReplyTo(messageId)));
                builder.AddContent(282, "Reply");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (item.Asked is { CanStop: true })
            {
                builder.OpenElement(283, "div");
                builder.AddAttribute(284, "class", "ml-msg-n");
                builder.OpenElement(285, "button");
                builder.AddAttribute(286, "type", "button");
                builder.AddAttribute(287, "class", "pctl");
                builder.AddAttribute(288, "title", "Nobody is asked for a reply to it after this. Everyone on the thread sees that you stopped.");
                builder.AddAttribute(289, "aria-label", MailWords.StopAskingName(item, now));
                builder.AddAttribute(290, "disabled", _busyMessage == messageId);
                builder.AddAttribute(291, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StopAskingAsync(messageId)));
                builder.AddContent(292, "Stop asking");
                builder.CloseElement();
                builder.CloseElement();
            }

            // A per-message failure is drawn only under the message it belongs to, and stays until
            // the next per-message action.
            if (_messageFailure is { } failed && failed.Message == messageId)
            {
                builder.OpenElement(293, "div");
                builder.AddAttribute(294, "class", "ml-msg-n");
                builder.AddAttribute(295, "data-bad", "1");
                builder.AddAttribute(296, "role", "alert");
                builder.AddContent(297, failed.Why);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenComponent<DsScrollEnds>(298);
        builder.AddComponentParameter(299, "Label", "Go to the top or the bottom of this thread");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(300, " ");

        builder.OpenComponent<DsFileDrop>(301);
        builder.AddComponentParameter(302, "Paste", true);
        builder.AddComponentParameter(303, "Class", "ml-reply");
        // Dropping or pasting files is only taken while there is someone to write to, the thread
        // is open, nothing is sending and no file is still being attached.
        builder.AddComponentParameter(304, "Enabled", others.Count > 0 && !t.Closed && !_sending && !attaching);
        builder.AddComponentParameter(305, "data-drop-line", "Drop to attach");
        builder.AddAttribute(306, "ChildContent", (RenderFragment)(reply =>
        {
            reply.OpenComponent<MailWire>(307);
            reply.CloseComponent();
            // A closed thread or a thread with nobody else on it gets a single line in place of
            // the whole reply box.
            if (t.Closed)
            {
                reply.OpenElement(308, "span");
                reply.AddAttribute(309, "class", "ml-k");
                reply.AddAttribute(310, "role", "status");
                reply.AddContent(311, "Nobody can write on this thread now.");
                reply.CloseElement();
                return;
            }
            if (others.Count == 0)
            {
                reply.OpenElement(312, "span");
                reply.AddAttribute(313, "class", "ml-k");
                reply.AddContent(314, "Everyone else has left this thread. Add people to write on it.");
                reply.CloseElement();
                return;
            }

            reply.OpenElement(315, "div");
            reply.AddAttribute(316, "class", "ml-reply-top");
            // One checkbox per message the reader may be replying to; ReplyingMore gets the asks
            // beyond those listed, e.g. four asks with two listed passes 2.
            if (listed.Count > 0)
            {
                reply.OpenElement(317, "div");
                reply.AddAttribute(318, "class", "ml-replying");
                reply.AddAttribute(319, "role", "group");
                reply.AddAttribute(320, "aria-label", "Messages asking you for a reply");
                foreach (var waiting in listed)
                {
                    reply.OpenComponent<DsInputCheckbox>(321);
                    reply.AddComponentParameter(322, "Id", ReplyingId(waiting.MessageId));
                    reply.AddComponentParameter(323, "Checked", _draft.RepliesTo.Contains(waiting.MessageId));
                    reply.AddComponentParameter(324, "CheckedChanged", EventCallback.Factory.Create<bool>(this, on => TickReplying(waiting.MessageId, on)));
                    reply.AddAttribute(325, "ChildContent", (RenderFragment)(label =>
                    {
                        label.OpenElement(326, "span");
                        label.AddAttribute(327, "class", "ml-replying-t");
                        label.OpenElement(328, "span");
                        label.AddContent(329, MailWords.ReplyingTo(waiting.AskerName));
                        label.CloseElement();
                        label.AddMarkupContent(330, " ");
                        label.OpenElement(331, "span");
                        label.AddAttribute(332, "class", "ml-replying-q");
                        label.AddContent(333, MailWords.ReplyingToLine(waiting, now));
                        label.CloseElement();
                        label.CloseElement();
                    }));
                    reply.SetKey(waiting.MessageId);
                    reply.CloseComponent();
                }
                if (MailWords.ReplyingMore(t.AsksYou.Count - listed.Count) is { } replyingMore)
                {
                    reply.OpenElement(334, "span");
                    reply.AddAttribute(335, "class", "ml-k");
                    reply.AddContent(336, replyingMore);
                    reply.CloseElement();
                }
                reply.CloseElement();
            }

            reply.OpenElement(337, "div");
            reply.AddAttribute(338, "class", "dfield");
            // The small box and the large writer share the draft text and the Typed handler, so
            // text written in one is in the other; OnSend lets the box send on its own key, which
            // the send button's title gives as Ctrl+Enter.
            reply.OpenComponent<MailWriteBox>(339);
            reply.AddComponentParameter(340, "Class", "ml-box");
            reply.AddComponentParameter(341, "Placeholder", MailWords.ReplyPlaceholder(others));
            reply.AddComponentParameter(342, "Label", MailWords.ReplyLabel(others));
            reply.AddComponentParameter(343, "DescribedBy", "ml-reply-hint");
            reply.AddComponentParameter(344, "Value", _draft.Text);
            reply.AddComponentParameter(345, "ValueChanged", EventCallback.Factory.Create<string>(this, Typed));
            reply.AddComponentParameter(346, "OnSend", EventCallback.Factory.Create(this, SendAsync));
            reply.AddComponentParameter(347, "Tools", MailWriting.ToolsOpen);
            // The reference lets OnAfterRenderAsync put the caret at the end of the text.
            reply.AddComponentReferenceCapture(348, writer => _writer = (MailWriteBox)writer);
            reply.CloseComponent();
            reply.AddMarkupContent(349, " ");
            reply.OpenComponent<DsGrammar>(350);
            reply.AddComponentParameter(351, "Value", _draft.Text);
            reply.AddComponentParameter(352, "Label", MailWords.ReplyLabel(others));
            reply.CloseComponent();
            reply.CloseElement();
            reply.AddMarkupContent(353, " ");
            reply.OpenComponent<MailLinkChips>(354);
            reply.AddComponentParameter(355, "Id", LinkChipsId);
            reply.AddComponentParameter(356, "Links", (IReadOnlyList<MailLinkDto>)_draft.Links);
            reply.AddComponentParameter(357, "AddId", AddLinkId);
            reply.AddComponentParameter(358, "OnRemove", EventCallback.Factory.Create<MailLinkDto>(this, RemoveLink));
            reply.CloseComponent();
            reply.AddMarkupContent(359, " ");
            reply.OpenComponent<MailAttach>(360);
            reply.AddComponentParameter(361, "Rows", true);
            reply.AddComponentParameter(362, "Across", true);
            reply.AddComponentParameter(363, "Draft", (MailDrafts.Draft)_draft);
            reply.AddComponentParameter(364, "Id", FileRowsId);
            reply.AddComponentParameter(365, "AddId", AttachId);
            reply.CloseComponent();
            reply.AddMarkupContent(366, " ");

            reply.OpenElement(367, "div");
            reply.AddAttribute(368, "class", "ml-reply-row");
            reply.OpenComponent<MailWriteButtons>(369);
            reply.AddComponentParameter(370, "ToolsOpen", MailWriting.ToolsOpen);
            reply.AddComponentParameter(371, "OnTools", EventCallback.Factory.Create(this, ToggleTools));
            reply.AddComponentParameter(372, "OnWriteOut", EventCallback.Factory.Create(this, () => OpenWriter(false)));
            // When help may not be offered the button gets an empty callback rather than one that
            // opens the writer.
            var assist = _mayAssist
                ? EventCallback.Factory.Create(this, () => OpenWriter(true))
                : default;
            reply.AddComponentParameter(373, "OnRaldalio", EventCallback.Factory.Create(this, assist));
            reply.CloseComponent();
            // Quick replies are offered only while the text is blank; picking one replaces the
            // text.
            if (!has)
            {
                reply.OpenElement(374, "div");
                reply.AddAttribute(375, "class", "ml-quick");
                reply.AddAttribute(376, "role", "group");
                reply.AddAttribute(377, "aria-label", "Quick replies");
                foreach (var quick in MailWords.Quick)
                {
                    reply.OpenComponent<DsButtonTextPrimary>(378);
                    reply.AddComponentParameter(379, "Label", quick);
                    reply.AddComponentParameter(380, "OnClick", EventCallback.Factory.Create(this, () => PutQuick(quick)));
                    reply.CloseComponent();
                }
                reply.CloseElement();
            }
            reply.OpenComponent<DsButtonControl>(381);
            reply.AddComponentParameter(382, "Label", "Add a link");
            reply.AddComponentParameter(383, "Icon", "link");
            // No more links may be added once the draft is full; aria-controls points at the
            // picker only while it is open.
            reply.AddComponentParameter(384, "Disabled", _draft.LinksFull);
            reply.AddComponentParameter(385, "Title", _draft.LinksFull ? MailWords.LinksFull : "Link a person, plan, form, policy or thread");
            reply.AddComponentParameter(386, "OnClick", EventCallback.Factory.Create(this, ToggleLinks));
            reply.AddComponentParameter(387, "id", AddLinkId);
            reply.AddComponentParameter(388, "aria-expanded", _linking ? "true" : "false");
            reply.AddComponentParameter(389, "aria-controls", _linking ? LinkPanelId : null);
            reply.CloseComponent();
            reply.AddMarkupContent(390, " ");
            // This attach control is the button; the one above lists the files. Both work on the
            // same draft, and only this one calls FilesChanged.
            reply.OpenComponent<MailAttach>(391);
            reply.AddComponentParameter(392, "Draft", (MailDrafts.Draft)_draft);
            reply.AddComponentParameter(393, "Id", AttachId);
            reply.AddComponentParameter(394, "Disabled", _sending);
            reply.AddComponentParameter(395, "OnChanged", EventCallback.Factory.Create(this, FilesChanged));
            reply.CloseComponent();
            reply.AddMarkupContent(396, " <span class=\"ml-reply-gap\"></span> ");
            reply.OpenComponent<DsInputCheckbox>(397);
            reply.AddComponentParameter(398, "Id", AskId);
            reply.AddComponentParameter(399, "Label", "Ask for a reply");
            reply.AddComponentParameter(400, "Checked", _draft.Asks);
            reply.AddComponentParameter(401, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SetAsks));
            reply.CloseComponent();
            reply.CloseElement();

            // The choice of who to ask appears only when asking and at least two others are on the
            // thread; with one other there is nobody to choose between.
            if (_draft.Asks && askable.Count >= 2)
            {
                reply.OpenElement(402, "div");
                reply.AddAttribute(403, "class", "ml-asking");
                reply.AddAttribute(404, "role", "group");
                reply.AddAttribute(405, "aria-labelledby", AskingLabelId);
                reply.OpenElement(406, "span");
                reply.AddAttribute(407, "class", "ml-k");
                reply.AddAttribute(408, "id", AskingLabelId);
                reply.AddContent(409, "Who you are asking");
                reply.CloseElement();
                reply.AddMarkupContent(410, " ");
                reply.OpenComponent<DsInputCheckbox>(411);
                reply.AddComponentParameter(412, "Id", AskEveryoneId);
                reply.AddComponentParameter(413, "Label", "Everyone on this thread");
                // Everyone is ticked when all are asked and shown half-ticked when some are, e.g.
                // three others with one asked.
                reply.AddComponentParameter(414, "Checked", asked == askable.Count);
                reply.AddComponentParameter(415, "Indeterminate", asked > 0 && asked < askable.Count);
                reply.AddComponentParameter(416, "CheckedChanged", EventCallback.Factory.Create<bool>(this, _ => TickEveryone()));
                reply.CloseComponent();
                reply.AddMarkupContent(417, " ");
                reply.OpenElement(418, "div");
                reply.AddAttribute(419, "class", "ml-asking-who");
                // Marked when more than eight could be asked, so the list can be laid out for
                // many.
                reply.AddAttribute(420, "data-many", askable.Count > 8 ? "1" : null);
                foreach (var person in askable)
                {
                    reply.OpenComponent<DsInputCheckbox>(421);
                    reply.AddComponentParameter(422, "Label", person.Name);
                    reply.AddComponentParameter(423, "Checked", _draft.Asked.Contains(person.UserId));
                    reply.AddComponentParameter(424, "CheckedChanged", EventCallback.Factory.Create<bool>(this, on => TickAsked(person.UserId, on)));
                    reply.SetKey(person.UserId);
                    reply.CloseComponent();
                }
                reply.CloseElement();
                reply.CloseElement();
            }
            if (_linking)
            {
                reply.OpenComponent<MailLinkPicker>(425);
                reply.AddComponentParameter(426, "Id", LinkPanelId);
                reply.AddComponentParameter(427, "OpenerId", AddLinkId);
                reply.AddComponentParameter(428, "ThreadId", (int?)ThreadId);
                reply.AddComponentParameter(429, "Links", (IReadOnlyList<MailLinkDto>)_draft.Links);
                reply.AddComponentParameter(430, "Full", _draft.LinksFull);
                reply.AddComponentParameter(431, "OnAdd", EventCallback.Factory.Create<MailLinkDto>(this, AddLink));
                reply.AddComponentParameter(432, "OnClose", EventCallback.Factory.Create(this, CloseLinks));
                reply.CloseComponent();
            }
            reply.CloseElement();
            reply.AddMarkupContent(433, " ");

            reply.OpenElement(434, "div");
            reply.AddAttribute(435, "class", "ml-reply-row");
            // One hint line, always with the id the write box is described by: a send failure
            // first, then whatever SendHint says, then the room left with the note about urgent
            // matters.
            if (_sendFailure is { } sendFailure)
            {
                reply.OpenElement(436, "span");
                reply.AddAttribute(437, "class", "ml-k");
                reply.AddAttribute(438, "id", "ml-reply-hint");
                reply.AddAttribute(439, "data-bad", "1");
                reply.AddAttribute(440, "role", "alert");
                reply.AddContent(441, sendFailure);
                reply.CloseElement();
            }
            else if (MailWords.SendHint(refusal, _draft.LinksFull, attaching) is { } hint)
            {
                reply.OpenElement(442, "span");
                reply.AddAttribute(443, "class", "ml-k");
                reply.AddAttribute(444, "id", "ml-reply-hint");
                reply.AddContent(445, hint);
                reply.CloseElement();
            }
            else
            {
                reply.OpenElement(446, "span");
                reply.AddAttribute(447, "class", "ml-k");
                reply.AddAttribute(448, "id", "ml-reply-hint");
                var room = MailWords.Room(_draft.Text);
                reply.AddContent(449, room is not null
                    ? room + ". Not for anything urgent. Call your manager or the office."
                    : "Not for anything urgent. Call your manager or the office.");
                reply.CloseElement();
            }
            reply.AddMarkupContent(450, "<span class=\"ml-reply-gap\"></span> ");
            reply.OpenComponent<DsButtonOutlinePrimary>(451);
            // While sending, the visible label says so and the spoken name is dropped; the button
            // is disabled whenever the draft is refused, a send is running or a file is still
            // attaching.
            reply.AddComponentParameter(452, "Label", _sending ? "Sending…" : MailWords.SendLabel(others, has, ticked.Count > 0));
            reply.AddComponentParameter(453, "AriaLabel", _sending ? null : MailWords.SendName(ticked, others));
            reply.AddComponentParameter(454, "Title", "Send (Ctrl+Enter)");
            reply.AddComponentParameter(455, "Disabled", refusal is not null || _sending || attaching);
            reply.AddComponentParameter(456, "OnClick", EventCallback.Factory.Create(this, SendAsync));
            reply.CloseComponent();
            reply.CloseElement();
        }));
        builder.CloseComponent();

        // The large writer only exists when a reply can be written; opening and closing it just
        // flips _writing, and it works on the same draft as the small box.
        if (others.Count > 0 && !t.Closed)
        {
            builder.OpenComponent<MailWriter>(457);
            builder.AddComponentParameter(458, "Open", _writing);
            builder.AddComponentParameter(459, "Title", t.Subject);
            builder.AddComponentParameter(460, "Label", MailWords.ReplyLabel(others));
            builder.AddComponentParameter(461, "Placeholder", MailWords.ReplyPlaceholder(others));
            // Names the only other person when there is one, or everyone on the thread otherwise.
            builder.AddComponentParameter(462, "Line", MailWriting.WriterLine(others.Count == 1 ? others[0] : "Everyone on the thread"));
            builder.AddComponentParameter(463, "Value", _draft.Text);
            builder.AddComponentParameter(464, "ValueChanged", EventCallback.Factory.Create<string>(this, Typed));
            builder.AddComponentParameter(465, "SendLabel", MailWords.SendLabel(others, true, ticked.Count > 0));
            builder.AddComponentParameter(466, "CanSend", refusal is null && !attaching);
            builder.AddComponentParameter(467, "Busy", _sending);
            builder.AddComponentParameter(468, "Failure", _sendFailure);
            builder.AddComponentParameter(469, "OnSend", EventCallback.Factory.Create(this, SendFromWriterAsync));
            // Closing keeps the draft as it is; SendFromWriterAsync closes it after a successful
            // send.
            builder.AddComponentParameter(470, "OnClose", EventCallback.Factory.Create(this, () => { _writing = false; }));
            builder.AddComponentParameter(471, "MayAssist", _mayAssist);
            builder.AddComponentParameter(472, "AssistAtStart", _writerAssist);
            builder.AddComponentParameter(473, "DropEnabled", !_sending && !attaching);
            builder.AddComponentParameter(474, "DropLine", "Drop to attach");
            builder.AddAttribute(475, "FootLeft", (RenderFragment)(foot =>
            {
                foot.OpenComponent<DsInputCheckbox>(476);
                foot.AddComponentParameter(477, "Id", "ml-ask-w");
                foot.AddComponentParameter(478, "Label", "Ask for a reply");
                foot.AddComponentParameter(479, "Checked", _draft.Asks);
                foot.AddComponentParameter(480, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SetAsks));
                foot.CloseComponent();
            }));
            // The writer's attach controls use their own ids, ending in -w, so they do not clash
            // with the ones in the small box.
            builder.AddAttribute(481, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenComponent<MailAttach>(482);
                body.AddComponentParameter(483, "Rows", true);
                body.AddComponentParameter(484, "Across", true);
                body.AddComponentParameter(485, "Draft", (MailDrafts.Draft)_draft);
                body.AddComponentParameter(486, "Id", "ml-reply-files-w");
                body.AddComponentParameter(487, "AddId", "ml-reply-attach-w");
                body.CloseComponent();
                body.AddMarkupContent(488, " ");
                body.OpenElement(489, "div");
                body.AddAttribute(490, "class", "ml-reply-row");
                body.OpenComponent<MailAttach>(491);
                body.AddComponentParameter(492, "Draft", (MailDrafts.Draft)_draft);
                body.AddComponentParameter(493, "Id", "ml-reply-attach-w");
                body.AddComponentParameter(494, "Disabled", _sending);
                body.AddComponentParameter(495, "OnChanged", EventCallback.Factory.Create(this, FilesChanged));
                body.CloseComponent();
                body.CloseElement();
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Any piece other than these three gives null, which leaves the data attribute out.
    /// </summary>
    private static string? PieceOf(MailLine.Piece piece) => piece switch
    {
        MailLine.Piece.None => "none",
        MailLine.Piece.New => "new",
        MailLine.Piece.Pending => "pending",
        _ => null,
    };

    /// <summary>
    /// One empty, hidden span per part of the line through a row, with its kind and lane as data;
    /// lane 0 leaves the lane attribute out. Its sequence numbers start at 0 again because it is a
    /// fragment of its own.
    /// </summary>
    private static RenderFragment Ties(IReadOnlyList<MailLine.TiePart> parts) => builder =>
    {
        foreach (var part in parts)
        {
            builder.OpenElement(0, "span");
            builder.AddAttribute(1, "class", "ml-tie");
            builder.AddAttribute(2, "data-t", TieOf(part.Part));
            builder.AddAttribute(3, "data-lane", part.Lane > 0 ? part.Lane.ToString() : null);
            builder.AddAttribute(4, "aria-hidden", "true");
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Every part that is not a start, end, open or branch is drawn as passing through.
    /// </summary>
    private static string TieOf(MailLine.Tie part) => part switch
    {
        MailLine.Tie.Start => "start",
        MailLine.Tie.End => "end",
        MailLine.Tie.Open => "open",
        MailLine.Tie.Branch => "branch",
        _ => "through",
    };

    /// <summary>One per replying checkbox, so each column's label points at its own.</summary>
    private static string ReplyingId(int messageId) => $"ml-replying-{messageId}";

    private void TogglePeople()
        => _allPeople = !_allPeople;

    /// <summary>
    /// Opening adds the message to the set of full lists and closing removes it; the set is not
    /// emptied when the thread changes.
    /// </summary>
    private void ShowOpens(int messageId, bool all)
    {
        if (all) _allOpens.Add(messageId);
        else _allOpens.Remove(messageId);
    }

    /// <summary>Everyone on the thread but the reader.</summary>
    private static List<int> OthersOn(MailThreadDto thread)
        => thread.People.Where(p => !p.IsYou).Select(p => p.UserId).ToList();

    /// <summary>
    /// Listens for other copies touching a reply; DisposeAsync stops listening.
    /// </summary>
    protected override void OnInitialized()
        => Drafts.ReplyTouched += OnReplyTouched;

    /// <summary>Another copy of this page wrote, or let go of, the same reply.</summary>
    private void OnReplyTouched(int threadId, object by, bool written)
    {
        // Only touches to this thread made by another copy matter; this pane's own Touch calls
        // pass this as the sender and are ignored.
        if (threadId != ThreadId || ReferenceEquals(by, this)) return;
        // The event may come from outside the renderer, so the work is moved onto it; ThreadId is
        // checked again there because the pane may have moved to another thread in between.
        _ = InvokeAsync(async () =>
        {
            if (threadId != ThreadId) return;
            // Takes the store's draft for this thread; written means a message went out, so the
            // thread is read again to show it.
            _draft = Drafts.On(threadId);

            if (written) await LoadAsync();
            StateHasChanged();
        });
    }

    /// <summary>Sent up at once: another copy of this page finds what was written here.</summary>
    private void Touched(bool written = false) => Drafts.Touch(ThreadId, this, written);

    /// <summary>
    /// Only a change of ThreadId does anything. Every piece of per-thread state is reset before the
    /// reading, so nothing of the last thread shows while the new one loads.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_shownId == ThreadId) return;
        _shownId = ThreadId;
        _thread = null;
        _failure = null;
        _rows = [];
        _toMessage = null;
        _draft = Drafts.On(ThreadId);
        _linking = false;
        _allPeople = false;
        // The minute timer of the old thread is stopped and let go; StartMinute makes a new one
        // only when called.
        _minute?.Cancel();
        _minute?.Dispose();
        _minute = null;
        _freshnessSource?.Dispose();
        // The tracker's readings use LoadAsync with its defaults, so they never report the thread
        // opened by themselves.
        _freshnessSource = Freshness?.Register(() => LoadAsync());
        _previews?.Clear();
        // The preview loader is handed the service call by id; old previews were cleared just
        // above.
        _previews = new MailFilePreviews(id => Api.OpenMailFilePreviewAsync(id)!);
        _headFailure = null;

        // Read without byReader: new messages wait for the reader to click or type here before
        // being reported.
        await LoadAsync();
        // Only after a successful reading is the caret put at the end of the reply and any old
        // send failure cleared.
        if (_failure is null)
        {
            _linking = false;
            _sendFailure = null;
            _caretToEnd = true;
        }
    }

    /// <summary>Asked again, as the reader would.</summary>
    public async Task RefreshAsync()
    {
        // Reads with byReader, so any new messages are reported opened straight away, then renders
        // from the renderer's own context.
        await LoadAsync(byReader: true);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Asked again without saying the reader opened it.</summary>
    public async Task RefreshQuietlyAsync()
    {
        await LoadAsync(byReader: false);
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The reader clicked or typed here, so the new messages are reported opened.</summary>
    private async Task ReaderIsHereAsync()
    {
        // The flag is cleared before the call, so a second click or key while the report is on its
        // way does not report twice.
        if (!_unreported) return;
        _unreported = false;
        await OpenedAsync(ThreadId);
    }

    /// <summary>
    /// Starts one background loop per pane, since a running one is kept. Every minute it asks
    /// PollTurns for a quiet reading when the connection can be reached, hopping onto the renderer
    /// to do so.
    /// </summary>
    private void StartMinute()
    {
        if (_minute is not null) return;
        _minute = new CancellationTokenSource();
        var token = _minute.Token;
        _ = Task.Run(async () =>
        {
            // This one stops when the pane closes.
            using var timer = new PeriodicTimer(TimeSpan.FromMinutes(1));
            try
            {
                // Cancelling _minute ends the wait with OperationCanceledException; disposing it
                // while the loop waits can throw ObjectDisposedException. Both simply end the
                // loop.
                while (!token.IsCancellationRequested && await timer.WaitForNextTickAsync(token).ConfigureAwait(false))
                    await InvokeAsync(() => PollTurns.WhenReachableAsync(Connection, RefreshQuietlyAsync));
            }
            catch (OperationCanceledException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }, token);
    }

    /// <summary>Shown at once, from the list's own reading, with one check behind it.</summary>
    public void Show(MailThreadDto thread)
    {
        // A reading for another thread is ignored. The one given is shown at once and the view
        // settles with no message to pin, without asking the service here.
        if (thread.Id != ThreadId) return;
        Take(thread);
        _settleTo = 0;
        StateHasChanged();
    }

    /// <summary>
    /// Every reading, from the service or from Show, passes through here: the rows are rebuilt from
    /// the items, the draft is met with the thread, and picture files are handed to the previews.
    /// </summary>
    private void Take(MailThreadDto read)
    {
        _thread = read;
        // Rebuilt whole each time, so rows always match the items of the last reading.
        _rows = MailLine.Rows(read.Items);

        // Met whichever way it came.
        _draft.Meet(read);

        // Pictures on the thread get their previews.
        _previews?.Show(read.Items
            .SelectMany(i => i.Files ?? [])
            .Where(f => MailFileRules.IsPicture(f.ContentType))
            .Select(f => f.Id));
    }

    /// <summary>
    /// Lets go of the unsent reply on a thread that is gone, here and at the service.
    /// </summary>
    private void DropReply(int threadId)
        => MailDrafts.RemoveUnsentAsync(Api, Drafts.DropUnsent(threadId));

    /// <summary>
    /// settle pins the first new message, toEnd settles with no message and wins over settle, and
    /// byReader reports new messages opened; with none set, new messages wait for a click or key.
    /// </summary>
    private async Task LoadAsync(bool settle = false, bool toEnd = false, bool byReader = false)
    {
        var loaded = ThreadId;
        try
        {
            var read = await Api.GetMailThreadAsync(loaded);
            // The pane moved to another thread while this one was read: its answer is dropped.
            if (loaded != ThreadId) return;
            // Null means the thread is gone for this reader: its unsent reply is let go and the
            // parent is told.
            if (read is null)
            {
                DropReply(loaded);
                await OnGone.InvokeAsync();
                return;
            }

            Take(read);
            _failure = null;
            _freshnessSource?.Loaded();
            // Told on every successful reading, so the list can mark the thread read from what was
            // actually read.
            await OnRead.InvokeAsync(read);

            // e.g. a reading with settle whose FirstNewMessageId is 412 settles on message 412;
            // with no new message it settles on 0, which the script is given as no message.
            if (toEnd) _settleTo = 0;
            else if (settle) _settleTo = read.FirstNewMessageId ?? 0;

            // Each reading sets the due timer again from its own pending messages.
            WatchForSending(read);

            // Nothing new means nothing waits to be reported, so any earlier waiting report is
            // dropped too.
            if (!read.Items.Any(i => i.IsNew))
            {
                _unreported = false;
                return;
            }

            // Only a load the reader asked for reports the thread opened; otherwise it waits
            // for them to click or type here.
            if (!byReader)
            {
                _unreported = true;
                return;
            }

            _unreported = false;
            await OpenedAsync(loaded);
        }
        catch (Exception ex)
        {
            // An error for a thread no longer shown is dropped. Otherwise the error is only shown
            // when nothing was on screen.
            if (loaded != ThreadId) return;

            // Keep what is on the screen rather than blanking a thread because a later
            // reading failed.
            if (_thread is null) _failure = ex.ToUserMessage();
        }
    }

    /// <summary>Says the person has read it, once they are facing the messages.</summary>
    private async Task OpenedAsync(int id)
    {
        // Reporting can fail without saying so; the next reading still shows the messages as new.
        try
        {
            await Api.MarkMailOpenedAsync(id);
            await OnChanged.InvokeAsync();
        }
        catch (Exception)
        {
            // Reading it again will say so.
        }
    }

    /// <summary>Reads the thread once more when the pending message is due to leave.</summary>
    private void WatchForSending(MailThreadDto thread)
    {
        // Only one timer runs: the one from the last reading is stopped before anything else.
        _due?.Cancel();
        _due?.Dispose();
        _due = null;

        // The pending message that leaves first decides the wait; items without a release time or
        // an id are not counted.
        var next = thread.Items
            .Where(i => i is not null && i.Pending && i.ReleaseAt.HasValue && i.MessageId.HasValue)
            .OrderBy(i => i.ReleaseAt)
            .FirstOrDefault();
        if (next is null)
        {
            _dueFor = default;
            return;
        }

        // Asked again for the same message: it has not left yet, so look again in twenty seconds.
        var tries = _dueFor.MessageId == next.MessageId!.Value ? _dueFor.Tries + 1 : 0;
        // The first time for a message tries is 0; each time the timer fires and the same message
        // is still first and pending, tries goes up by one.
        _dueFor = (next.MessageId!.Value, tries);

        // The first wait runs to the release time, read as UTC, plus two seconds; later ones are
        // twenty seconds. A release 45 seconds away waits 47 seconds, and one already 10 seconds
        // past works out at minus 8 and is raised to two.
        var wait = tries == 0
            ? DateTime.SpecifyKind(next.ReleaseAt!.Value, DateTimeKind.Utc) - DateTime.UtcNow + TimeSpan.FromSeconds(2)
            : TimeSpan.FromSeconds(20);
        if (wait < TimeSpan.FromSeconds(2)) wait = TimeSpan.FromSeconds(2);

        // A first wait is never longer than MailRules.Hold plus two seconds, so a release time far
        // ahead is looked at again once the hold has run.
        if (tries == 0 && wait > MailRules.Hold + TimeSpan.FromSeconds(2)) wait = MailRules.Hold + TimeSpan.FromSeconds(2);

        // Fired and not awaited; the token is what stops it when a later reading or disposal
        // replaces it.
        _due = new CancellationTokenSource();
        _ = WhenDueAsync(wait, _due.Token);
    }

    /// <summary>
    /// Waits, then reads the thread, tells the parent and renders. Being cancelled during the wait
    /// ends quietly, and the token is checked again on the renderer since a newer timer may have
    /// replaced this one while it queued.
    /// </summary>
    private async Task WhenDueAsync(TimeSpan wait, CancellationToken token)
    {
        try
        {
            await Task.Delay(wait, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }

        await InvokeAsync(async () =>
        {
            if (token.IsCancellationRequested) return;
            await LoadAsync();
            await OnChanged.InvokeAsync();
            StateHasChanged();
        });
    }

    /// <summary>Called by the pane's own links.</summary>
    private void GoTo(int messageId) => _toMessage = (messageId, true);

    /// <summary>
    /// Opens the writer addressed to the people asking for a reply. Sent up at once, so
    /// the column that was showing it turns its place away.
    /// </summary>
    private void ReplyTo(int messageId)
    {
        _draft.Bring(messageId);
        _sendFailure = null;
        _caretToEnd = true;
        // Touching the store tells the other open copies the reply changed, so they take the same
        // draft.
        Touched();
    }

    /// <summary>The people that message is asking, replied to one at a time; the last of them is sent up.</summary>
    private void TickReplying(int messageId, bool on)
    {
        // Ticks or unticks one message this reply answers, then clears the old failure and tells
        // the other copies.
        _draft.ReplyTo(messageId, on);
        _sendFailure = null;
        Touched();
    }

    /// <summary>Sent up at once: the column that was showing the place turns its place away.</summary>
    private void SetAsks(bool on)
    {
        // Turns asking on or off; the small box and the writer's footer both come here.
        _draft.Asks = on;
        _sendFailure = null;
        Touched();
    }

    /// <summary>Sent up at once, for the same reason.</summary>
    private void TickAsked(int userId, bool on)
    {
        // Adds or removes one person from those asked.
        _draft.Ask(userId, on);
        _sendFailure = null;
        Touched();
    }

    /// <summary>
    /// Ticks everyone unless all are already ticked, in which case it unticks everyone: three
    /// others with two asked become all three asked, and all three asked become none.
    /// </summary>
    private void TickEveryone()
    {
        if (_thread is not { } thread) return;
        var everyone = OthersOn(thread);
        var all = everyone.All(_draft.Asked.Contains);
        foreach (var id in everyone) _draft.Ask(id, !all);
        _sendFailure = null;
        Touched();
    }

    /// <summary>Moves the place to what the refusal is about.</summary>
    private void Refuse(string refusal)
    {
        // The refusal is shown in the hint row first; without a thread there is nowhere to move
        // focus.
        _sendFailure = refusal;
        if (_thread is not { } thread) return;

        // A message no longer asking: point at the first one still asking, if any.
        if (refusal == "That message is not asking you for a reply now.")
        {
            // The first replying checkbox still listed gets focus; with none listed the caret goes
            // back to the text.
            var listed = _draft.Listed(thread);
            if (listed is not null && listed.Count >= 1)
            {
                var first = listed[0];
                _focusId = ReplyingId(first.MessageId);
                return;
            }

            _caretToEnd = true;
            return;
        }

        // Any other asking refusal moves focus to the Everyone checkbox when the choice of people
        // is on screen, which matches the condition that draws it, and to the Ask for a reply
        // checkbox otherwise.
        _focusId = _draft.Asks && OthersOn(thread).Count >= 2 ? AskEveryoneId : AskId;
    }

    /// <summary>
    /// Stops a message of the reader's from asking anyone for a reply, then reads the thread and
    /// keeps that message in view.
    /// </summary>
    private async Task StopAskingAsync(int messageId)
    {
        // Returns at once while any per-message action runs.
        if (_busyMessage != 0) return;
        _busyMessage = messageId;
        _messageFailure = null;
        var loaded = ThreadId;
        try
        {
            await Api.StopMailAskAsync(messageId);
            if (loaded != ThreadId) return;
            // Set before reading, so the render after the reading brings the stopped message into
            // view with First false.
            _toMessage = (messageId, false);
            await LoadAsync(byReader: true);
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            // A refusal from the service is shown in its own words; any other error gets the
            // general wording. Neither is shown if the pane has moved on.
            if (loaded == ThreadId)
                _messageFailure = (messageId, ex.IsRefusal() ? ex.Message : "It did not stop. Try again.");
        }
        finally
        {
            // Cleared in every case, so the buttons of every message come back.
            _busyMessage = 0;
        }
    }

    /// <summary>Shared with every other reply page.</summary>
    private void ToggleTools() => MailWriting.ToolsOpen = !MailWriting.ToolsOpen;

    /// <summary>Close leaves the text and the place put away, so opening it again is the draft back.</summary>
    private void OpenWriter(bool assist)
    {
        // Only flips the flags; the writer is drawn from them on the next render.
        _writerAssist = assist;
        _writing = true;
    }

    /// <summary>Leaves only once the send was taken, so a refusal is still here to be read and put right.</summary>
    private async Task SendFromWriterAsync()
    {
        // SendAsync assigns _draft anew only after a successful send on the same thread. The
        // writer closes when that happened or when no thread is held, and stays open with the
        // failure otherwise.
        var before = _draft;
        await SendAsync();
        if (!ReferenceEquals(before, _draft) || _thread is null) _writing = false;
    }

    /// <summary>Asked once whether the writer may offer its help.</summary>
    private async Task KnowAssistAsync()
    {
        // Set before awaiting, so a second call while the first is on its way does not ask again.
        if (_assistAsked) return;
        _assistAsked = true;
        _mayAssist = await MailReader.MayAssistAsync(Api);
    }

    private void Typed(string text)
    {
        // Each edit clears the last send failure, since the draft it was about has changed.
        _draft.Text = text;
        _sendFailure = null;
        Touched();
    }

    private void PutQuick(string quick)
    {
        // The quick reply's wording replaces the text and the caret goes to its end.
        _draft.Text = MailWords.QuickText(quick);
        _sendFailure = null;
        _caretToEnd = true;
        Touched();
    }

    private void ToggleLinks() => _linking = !_linking;

    /// <summary>
    /// Adds the link to the draft, clears the failure and tells the other copies.
    /// </summary>
    private void AddLink(MailLinkDto link)
    {
        _draft.AddLink(link);
        _sendFailure = null;
        Touched();
    }

    private void RemoveLink(MailLinkDto link)
    {
        // Links are removed by kind and record key, so any link with the same kind and key goes.
        _draft.RemoveLink(link.Kind, link.RecordKey);
        _sendFailure = null;
        Touched();
    }

    /// <summary>The panel went away; the person stays where they are.</summary>
    private void CloseLinks()
    {
        // With the draft full the add button is disabled, so focus goes to the end of the text;
        // otherwise it goes back to the add button.
        _linking = false;
        if (_draft.LinksFull) _caretToEnd = true;
        else _focusId = AddLinkId;
    }

    /// <summary>
    /// The attach control changed the draft's files itself; this clears the failure and tells the
    /// other copies.
    /// </summary>
    private void FilesChanged()
    {
        _sendFailure = null;
        Touched();
    }

    /// <summary>
    /// Returns at once while a send runs or before a thread is held.
    /// </summary>
    private async Task SendAsync()
    {
        if (_sending || _thread is not { } thread) return;

        // Like the other reply controls, an attachment in flight is said about where the
        // message is written, not left for the send to refuse.
        if (_draft.Attaching is not null) return;

        // Checked here as well as on the buttons, as the write box can send on its own key. The
        // refusal for an empty message is not shown as a failure; the other refusals are.
        var refusal = MailRules.MessageRefusal(_draft.Text, _draft.Links.Count, _draft.Files.Count);
        if (refusal is not null)
        {
            _sendFailure = refusal == "Write the message first." ? null : refusal;
            return;
        }

        // An asking reply must address someone, and everyone ticked must still be there.
        var others = OthersOn(thread);
        // With asking on, the people asked are checked against those still on the thread. When
        // someone chosen has left, they are unticked before the refusal is shown.
        if (_draft.Asks)
        {
            var ask = MailRules.AskRefusal(others, _draft.Asked);
            if (ask is not null)
            {
                if (ask == "Someone you chose is not on this thread now.")
                    _draft.Asked.RemoveAll(userId => !others.Contains(userId));

                Refuse(ask);
                return;
            }
        }

        // The flag disables both send buttons and drop. The thread id and the draft are noted so
        // the answer is applied to the right thread and the request is built from this draft even
        // if _draft is replaced meanwhile.
        _sending = true;
        _sendFailure = null;
        var loaded = ThreadId;
        var draft = _draft;

        try
        {
            // Null means the thread is gone: its unsent reply is let go and the parent is told.
            var sent = await Api.ReplyToMailAsync(loaded, MailDrafts.Request(draft));
            if (sent is null)
            {
                DropReply(loaded);
                await OnGone.InvokeAsync();
                return;
            }

            // Sent, so the draft is let go.
            Drafts.Forget(loaded);

            // Only when the pane still shows this thread does it take a fresh draft, close the
            // picker and read the thread with the reader there, settling on the end.
            if (loaded == ThreadId)
            {
                _draft = Drafts.On(loaded);
                _linking = false;
                _caretToEnd = true;
                await LoadAsync(settle: false, toEnd: true, byReader: true);
            }

            // The other open copies read it back too.
            Drafts.Touch(loaded, this, written: true);
            // The parent is told even when the pane moved on, since the message did go.
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            // A failure for a thread no longer shown is dropped.
            if (loaded != ThreadId) return;

            // A refusal about the asking: read the thread again and point at it.
            if (ex is ApiException refused && refused.IsRefusal
                && AskRefusals.Contains(refused.Message))
            {
                // The thread is read first, so the lists Refuse looks at show who and what is
                // asking now.
                await LoadAsync(byReader: true);
                Refuse(refused.Message);
                return;
            }

            // A link or a file that cannot go is said as it is.
            if (ex is ApiException requested && requested.IsRefusal &&
                requested.Message is "One of those links cannot be used here." or "A file on this is no longer attached. Remove it, and attach it again.")
            {
                _sendFailure = requested.Message;
                return;
            }

            // When the answer may have been lost after the service took the message, the reader is
            // told to look before sending again, so the same reply is not sent twice.
            _sendFailure = ex.MayHaveLanded()
                ? "The answer did not come back, so it may have been sent. Look at the thread before trying again."
                : "That was not sent. " + ex.ToClause();
        }
        finally
        {
            // Cleared in every case, so the reply can be sent again.
            _sending = false;
        }
    }

    /// <summary>
    /// Takes a pending message back before it leaves, into the writer or the send it came from.
    /// </summary>
    private async Task TakeBackAsync(int messageId)
    {
        // Returns while any per-message action runs or before a thread is held.
        if (_busyMessage != 0 || _thread is not { } thread) return;
        _busyMessage = messageId;
        _messageFailure = null;
        var loaded = ThreadId;
        try
        {
            var takenBack = await Api.TakeMailBackAsync(messageId);
            // With nothing taken back, the reading is refreshed rather than putting anything into
            // a draft.
            if (takenBack is null)
            {
                // Nothing came back, so the thread is only read again to show where that message
                // stands.
                await LoadAsync(byReader: true);
                return;
            }

            // A copy of a send goes back to that send's draft.
            if (takenBack.SendId is not null)
            {
                // A copy of a send goes back to the send's draft; the thread's own reply is let go
                // when the thread went with it, and the send's unsent draft at the service when
                // the send went too.
                var returned = Drafts.PutBack(takenBack);

                if (takenBack.ThreadGone) DropReply(loaded);

                // The send's unsent draft goes from the service too.
                if (takenBack is { SendGone: true, SendId: { } sendId })
                    MailDrafts.RemoveUnsentAsync(Api, Drafts.DropUnsentSend(sendId));
                await OnSendTakenBack.InvokeAsync((takenBack, returned));
                return;
            }

            // The thread ended with the message, so its reply is let go and the parent is handed
            // the thread as last shown with what was taken back.
            if (takenBack.ThreadGone)
            {
                DropReply(loaded);
                await OnEnded.InvokeAsync((thread, takenBack));
                return;
            }

            // Put back ahead of what is in the writer now, or in that thread's draft when the pane
            // has moved to another thread.
            var draft = loaded == ThreadId ? _draft : Drafts.On(loaded);
            // The message goes ahead of anything already written, e.g. a taken-back body of 'See
            // you then' with 'Thanks' in the draft gives 'See you then', a blank line, then
            // 'Thanks'; a blank draft gets the body alone.
            draft.Text = string.IsNullOrWhiteSpace(draft.Text)
                ? takenBack.Body
                : takenBack.Body + "\n\n" + draft.Text;
            // Asking stays on if the draft already asked; the message's links, files, the people
            // it asked and the messages it replied to are added to what is there.
            draft.Asks = draft.Asks || takenBack.AsksReply;
            draft.PutBackLinks(takenBack.Links);
            draft.PutBackFiles(takenBack.Files);
            foreach (var id in takenBack.AskedUserIds) draft.Ask(id, true);
            foreach (var id in takenBack.RepliesTo) draft.ReplyTo(id, true);

            draft.ForgetKey();
            _caretToEnd = true;
            // The caret goes to the end after the reading, and the other copies are told the reply
            // was written.
            await LoadAsync(byReader: true);

            Drafts.Touch(loaded, this, written: true);
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            // The failure is shown under the message, then the thread is read anyway so the
            // pending state shown is the service's.
            if (loaded == ThreadId)
                _messageFailure = (messageId, "It was not taken back. " + ex.ToClause());
            await LoadAsync(byReader: true);
        }
        finally
        {
            _busyMessage = 0;
        }
    }

    /// <summary>
    /// Sends a pending message before its hold runs out, reads the thread and tells the other
    /// copies and the parent.
    /// </summary>
    private async Task SendNowAsync(int messageId)
    {
        if (_busyMessage != 0) return;
        _busyMessage = messageId;
        _messageFailure = null;
        var loaded = ThreadId;
        try
        {
            await Api.SendMailNowAsync(messageId);
            await LoadAsync(byReader: true);
            // LoadAsync drops its own answer for another thread; the caret only moves when this
            // pane still shows the one sent on.
            if (loaded == ThreadId) _caretToEnd = true;

            Drafts.Touch(loaded, this, written: true);
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Shown under the message only while the pane shows that thread.
            if (loaded == ThreadId)
                _messageFailure = (messageId, "It was not sent. " + ex.ToClause());
        }
        finally
        {
            _busyMessage = 0;
        }
    }

    /// <summary>
    /// away puts the thread away and false brings it back; a false answer from the service means
    /// the thread is gone for the reader.
    /// </summary>
    private async Task FileAsync(bool away)
    {
        if (_filing) return;
        _filing = true;
        _headFailure = null;
        var loaded = ThreadId;
        try
        {
            var answered = away
                ? await Api.PutMailAwayAsync(loaded)
                : await Api.BringMailBackAsync(loaded);

            if (!answered)
            {
                await OnGone.InvokeAsync();
                return;
            }

            await LoadAsync(byReader: true);
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            // Shown under the header, and only while the pane shows that thread.
            if (loaded == ThreadId) _headFailure = ex.ToUserMessage();
        }
        finally
        {
            _filing = false;
        }
    }

    /// <summary>
    /// Asks the service for the thread as a file and hands its name and bytes to the saver; a null
    /// file means the thread is gone.
    /// </summary>
    private async Task ExportAsync()
    {
        if (_exporting) return;
        _exporting = true;
        _exported = null;
        _headFailure = null;
        var loaded = ThreadId;
        try
        {
            var file = await Api.ExportMailThreadAsync(loaded);
            if (file is null)
            {
                await OnGone.InvokeAsync();
                return;
            }

            var saved = await Saver.SaveAsync((file.FileName, file.Bytes));
            // The saved-to wording is shown only while the pane shows that thread.
            if (loaded == ThreadId) _exported = MailWords.Exported(saved);
        }
        catch (SaveCancelledException)
        {
        }
        catch (Exception ex)
        {
            if (loaded == ThreadId) _headFailure = "The thread was not exported. " + ex.ToUserMessage();
        }
        finally
        {
            _exporting = false;
        }
    }

    /// <summary>
    /// Does nothing until a thread is held and something was asked for. Each request is copied and
    /// cleared before any await, so it runs once even if another render comes while the script is
    /// busy.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_thread is null || (_settleTo is null && !_caretToEnd && !_toArea && _toMessage is null && _focusId is null))
            return;
        var settleTo = _settleTo;
        var caret = _caretToEnd;
        var toArea = _toArea;
        var toMessage = _toMessage;
        var focusId = _focusId;
        _settleTo = null;
        _caretToEnd = false;
        _toArea = false;
        _toMessage = null;
        _focusId = null;
        try
        {
            // The module is imported once, the first time something is asked for, and reused.
            _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/mail.js");
            if (settleTo is { } pinId)
                await _module.InvokeVoidAsync("settle", _area, pinId == 0 ? null : pinId);
            if (toArea)
                await _module.InvokeVoidAsync("toArea", _area);
            if (toMessage is { } target)
                await _module.InvokeVoidAsync("toMessage", _area, target.MessageId, target.First);
            // The caret goes to the end of the small box when it is drawn; with no box held
            // nothing happens.
            if (caret) _writer?.FocusEnd();
            if (focusId is not null)
                await _module.InvokeVoidAsync("focusOn", focusId);
        }
        catch (Exception ex) when (ex is InvalidOperationException
                                     or JSException
                                     or TaskCanceledException
                                     or JSDisconnectedException)
        {
        }
    }

    /// <summary>
    /// Stops listening to the store, stops both timers, lets go of the tracker registration and the
    /// previews, then disposes the script module.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        Drafts.ReplyTouched -= OnReplyTouched;

        _due?.Cancel();
        _due?.Dispose();
        _minute?.Cancel();
        _minute?.Dispose();
        _freshnessSource?.Dispose();
        _previews?.Clear();
        try
        {
            // The module can only be disposed while the connection is up; the errors raised once
            // it is gone are dropped.
            if (_module is not null)
                await _module.DisposeAsync();
        }
        catch (Exception ex) when (ex is InvalidOperationException or JSException
                                       or TaskCanceledException or JSDisconnectedException)
        {
        }
    }
}

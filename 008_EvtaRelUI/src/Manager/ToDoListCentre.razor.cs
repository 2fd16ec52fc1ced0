/*
 * The To do list page component. It holds the state that the other parts of the class share: the
 * rows in _all, the columns, the saved settings, the banners and the dialog state. It draws the
 * header, the grid, the profile editor drawer, the own-invoice panel, the exit and dismiss
 * dialogs, the follow-up sheet, the priorities drawer and the availability slideout.
 * OnInitializedAsync checks sign-in and access, wires the editor's Saved event and pin changes,
 * then starts the permission and settings reads and loads the rows. Every settings change goes
 * through Copy and SaveSettingsAsync. Every row removal filters _all by Key and passes the new
 * work count to Count.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Core.Manager;
using Raldalio.Core.Time;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Appointments.Availability;
using EvtaRel.UI.Appointments.Own;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms.Surveys;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.ViewAs;
using EvtaRel.UI.Shell;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The To do list, under People: everything waiting for the person who opened it, and nothing else.
/// </summary>
/// <remarks>
/// For a manager or an administrator it is what has been submitted to them; for a client it is what
/// is waiting on them and what they sent. The rows come from
/// <see cref="IRaldalioApiClient.GetManagerToDoListAsync">GetManagerToDoListAsync</see>.
///
/// Its settings live in their own document: the order, the tile, the last visit and the priorities.
/// It has a permission of its own, so an administrator can give or refuse it by position.
/// </remarks>
[Route("/to-do-list")]
[Route("/inbox")]
[Layout(typeof(AppLayout))]
public partial class ToDoListCentre : ComponentBase, IDisposable
{
    /// <summary>
    /// Registered once with the cascading freshness tracker, with RefreshAsync as its callback.
    /// LoadAsync calls Loaded on it whenever rows arrive, and Dispose releases it.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Holds every row from the last load, before the Live and Urgent only filters. Removals assign
    /// a new filtered list rather than editing this one in place.
    /// </summary>
    private List<ToDoListRow> _all = new();
    /// <summary>
    /// Non-null while a load is running. The grid receives it as its Loading parameter.
    /// </summary>
    private GridLoading? _loading;
    /// <summary>
    /// Set from the exception when a load fails. FailureContent turns it into the grid's failure
    /// content.
    /// </summary>
    private string? _failure;
    private List<GridColumn<ToDoListRow>> _columns = new();

    private ProfileEditor? _editor;
    private OwnInvoiceSlide? _ownInvoice;
    /// <summary>
    /// Starts true and is replaced by the permission read. Until that read returns, the invoice
    /// panel offers claims.
    /// </summary>
    private bool _mayAddClaims = true;
    /// <summary>
    /// The "That record did not open" banner. OpenAsync, AddOwnClaimAsync and ClearAsync reset it.
    /// </summary>
    private string? _refusal;
    /// <summary>
    /// The "That did not save" banner, used for pins, settings and clears.
    /// </summary>
    private string? _notSaved;
    private bool _canApproveExits;

    // The prompt the editor leaves after an approved exit, shown on this page.
    private LastLinePrompt? _lastLine;

    // Which of the client's own exit routes are this person's. Read once, with the rest of the page.
    private bool _canExitServices;
    private bool _canWithdrawExits;

    // The permission read, awaited before an exit opens.
    private Task _permissionsRead = Task.CompletedTask;
    private ToDoListSettingsDto _settings = new();
    // False once the saved document could not be read, so a change in this session is not written
    // over it with a fresh default.
    private bool _settingsSaved = true;
    /// <summary>
    /// Row keys whose permission key list is expanded. The set lasts only for this component's
    /// lifetime and is never saved.
    /// </summary>
    private readonly HashSet<string> _allKeys = new();
    /// <summary>
    /// The grid is not drawn until this is true, so its initial sort and tile come from the saved
    /// settings. It becomes true even when the read fails.
    /// </summary>
    private bool _settingsRead;
    // The last visit, so rows added since then read as new.
    private DateTime? _since;
    /// <summary>
    /// The Urgent only toggle in the grid bar. Visible and UrgentOnlyHidesRows both read it.
    /// </summary>
    private bool _urgentOnly;
    /// <summary>
    /// Captured from the grid on render. PickOrderAsync uses it to re-sort at once, and it is null
    /// before the first grid render.
    /// </summary>
    private DsDataGrid<ToDoListRow>? _grid;

    private static readonly IReadOnlyList<DsMenuScope<string>.ScopeItem> OrderItems = ToDoListSettingsRules.Orders
        .Select(o => new DsMenuScope<string>.ScopeItem(o, ToDoListSettingsRules.OrderLabel(o), null))
        .ToList();
    // Forms being followed get a band of their own; the rest follow this person's priorities.
    private GridBands<ToDoListRow> Bands => new()
    {
        Rank = row => row.What == "Followed form" ? 3 : ToDoListPriorities.Rank(row, _settings.Priorities),
        Label = rank => rank == 3
            ? "Following: forms you sent stay until you clear them, and forms you acted on stay until they close"
            : _settings.Priorities.Count == 0 ? "Waiting on you" : ToDoListPriorities.BandLabel(rank),
    };

    /// <summary>
    /// Recomputed on each read from the current rows and saved priorities. The priorities drawer
    /// splits it into queued and unqueued kinds.
    /// </summary>
    private IReadOnlyList<ToDoListPriorityKind> PriorityKinds => ToDoListPriorities.Kinds(_all, _settings.Priorities);

    private static readonly IReadOnlyList<DsSegment.Option> PriorityOptions = ToDoListSettingsRules.Priorities
        .Select(l => new DsSegment.Option(l, ToDoListSettingsRules.PriorityLabel(l)))
        .ToList();

    /// <summary>
    /// The priorities drawer is rendered only while this is true. The header button sets it, and
    /// ClosePriorities clears it.
    /// </summary>
    private bool _prioritiesOpen;
    /// <summary>
    /// Once set it stays for the session: the server sent the priorities back unchanged, so they
    /// last only until Raldalio closes.
    /// </summary>
    private bool _prioritiesNotKept;

    /// <summary>
    /// Non-null opens the dismiss dialog for this row. The unsaved-work tracker also reads it
    /// together with the reason text.
    /// </summary>
    private ToDoListRow? _dismissing;
    private string? _dismissFailure;
    /// <summary>
    /// True while a dismissal is being sent. It blocks new asks and cancels, and makes the reason
    /// box read-only.
    /// </summary>
    private bool _dismissBusy;
    /// <summary>
    /// The row handed to the follow-up sheet. FollowedUp or the sheet's close handler sets it back
    /// to null.
    /// </summary>
    private ToDoListRow? _followingUp;

    // Which audience this is, read from position: the notes and the columns differ.
    private bool _isAdmin;
    /// <summary>
    /// Read by the notes choice in BuildRenderTree, which tests administrator first, then general
    /// manager, then client.
    /// </summary>
    private bool _isGeneral;
    private bool _isClient;

    /// <summary>
    /// The notes and empty notes are chosen in BuildRenderTree by the same order: administrator
    /// first, then general, then client, and anyone else gets the Everyone texts.
    /// </summary>
    private const string EveryoneNote = "What is waiting on you, in the order chosen under Your order, with forms you are following last. Press a row to open it. Payment information you sent sits at the top while a reviewer has it, and opens on the client's Funding tab; once it is approved, press Clear. What you see here follows your position."; private const string EveryoneEmptyNote = "A row appears here when work is yours, such as a service authorisation running out for a client you look after, a plan assessment due in your caseload, a staff review due for somebody you lead, or a form waiting on you. Payment information you send has a row too, until it is approved and you clear it."; private const string SentNote = "Payment information you sent sits at the top while a reviewer has it, and opens on the client's Funding tab; once it is approved, press Clear."; private const string ClientNote = "A service agreement waiting on your signature opens on your Services tab, and goes once you sign it. Payment information you sent is here from the moment you send it. Claims to a payee wait until a reviewer approves it; once it is approved, press Clear. Each opens on your Funding tab."; private const string ClientEmptyNote = "A row appears here when a service agreement is ready for you to sign, or when you add payment information for a support worker, which stays until it is approved and you clear it."; private const string AdminNote = "Everything waiting on you, in the order chosen under Your order. A signed service agreement opens in the Service agreements centre, ready to send to the NASC; an expiring credential opens on the person's Human resources; a final probation review close to the probation's end opens the review; missing records, one row for everybody, open the People centre's Missing tab; and a new permission opens Admin › Positions › Permissions. Expired credentials, expiring credentials and new permissions each take one line: press it to see them, or Open next for the first. Your priorities put the kinds you choose first."; private const string AdminEmptyNote = "A row appears here when a client signs a service agreement that has not been sent to the NASC, when a required credential expires or is about to, when a final probation review is still not signed a week before the probation ends, or when an Raldalio release adds a permission."; private const string EmptyNote = "A row appears here when a support manager submits an assessment for approval, or an exit document for a service ending, when a required credential expires or is about to, or when a final probation review is still not signed a week before the probation ends."; private const string Note = "Everything submitted to you for sign-off, in the order chosen under Your order. A service exit opens here, to approve without leaving the list; an assessment opens in review, where it is read; an expiring credential opens on the person's Human resources; a final probation review close to the probation's end opens the review, for the staff member's manager to record the decision. Expired credentials, expiring credentials and new permissions each take one line: press it to see them, or Open next for the first. Your priorities put the kinds you choose first.";

    // Warns before the window closes while a dismissal reason is half written.
    private IDisposable? _tracked;

    /// <summary>
    /// The key under which the kept load stores the rows. LoadAsync and the kept-load check in
    /// OnInitializedAsync both use it.
    /// </summary>
    private const string ToDoListKey = "to-do-list.rows";
    private KeptLoad? _kept;

    // Requesting time away, for a client who may ask.
    private ApptCentreDto? _askCentre;
    /// <summary>
    /// Set by the Request time away button, it drives the slideout's Request. The slideout's close
    /// handler clears it.
    /// </summary>
    private AvailabilitySlide? _askSlide;

    private readonly GridFolds<ToDoListRow> Folds = new()
    {
        Of = ToDoListQueues.Of,
        Line = (queue, members) => ToDoListQueues.Line(queue, members, DateTime.Today),
        Next = "Open next",
        NextName = ToDoListQueues.NextName,
        Shown = 5,
    };

    /// <summary>
    /// Bound to the dismiss textarea on each input. DismissAsync sends it trimmed and refuses it
    /// when it is only whitespace.
    /// </summary>
    private string _dismissReason = string.Empty;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// The window lifetime's Closed value bounds the unsaved-work tracking set up in
    /// OnInitializedAsync. Without a lifetime, the default is used.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// While view-as is active, SaveSettingsAsync keeps changes on the page and writes nothing to
    /// the server.
    /// </summary>
    [Inject] private ViewAsState ViewAs { get; set; } = default!;
    [Inject] private IHostPlaces Places { get; set; } = default!;
    [Inject] private SurveyInvites Surveys { get; set; } = default!;
    [Inject] private UpNextPins Pins { get; set; } = default!;
    [Inject] private IFileOpener FileOpener { get; set; } = default!;
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private ToDoListCount Count { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private AuthFlow Auth { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    /// <summary>
    /// Created on first use from the service provider, then reused for every later load.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// The tree is built by hand. Each sequence number must stay fixed for its place in the code,
    /// because the renderer diffs on them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost");
        builder.OpenComponent<DsCentreHeader>(2);
        builder.AddComponentParameter(3, "Icon", "tray");
        builder.AddComponentParameter(4, "Title", "To do list");
        // The header subtitle depends only on the client flag, which the permission read sets.
        builder.AddComponentParameter(5, "Meta", _isClient
            ? "What is waiting on you, what you sent, and what has come back"
            : "Everything waiting for you to act on");
        builder.AddComponentParameter(6, "TitleTour", "to-do-list-title");
        builder.AddComponentParameter(7, "Actions", (RenderFragment)(actions =>
        {
            actions.OpenComponent<DsExportMenu>(8);
            actions.CloseComponent();
            // _askCentre is read only for a client with the availability-ask permission. Even
            // then, the button needs the viewer to be able to ask.
            if (_askCentre is { Viewer: { CanAskAvailability: true } viewer })
            {
                actions.OpenComponent<DsButtonControl>(9);
                actions.AddComponentParameter(10, "Label", "Request time away");
                actions.AddComponentParameter(11, "Size", "band");
                actions.AddComponentParameter(12, "OnClick", EventCallback.Factory.Create(this, () =>
                {
                    // Setting the request opens the availability slideout rendered near the end of
                    // this method, for the viewer's own user id.
                    _askSlide = new AvailabilitySlide(viewer.UserId, null);
                }));
                actions.AddComponentParameter(13, "data-tour", "to-do-list-time-away");
                actions.CloseComponent();
            }
            // Only non-clients get priorities. The button label counts the kinds that currently
            // have a non-Normal priority.
            if (!_isClient)
            {
                actions.OpenComponent<DsButtonPrimary>(14);
                actions.AddComponentParameter(15, "Size", "band");
                actions.AddComponentParameter(16, "Label", ToDoListRows.PrioritiesButton(_settings.Priorities.Count));
                actions.AddComponentParameter(17, "OnClick", EventCallback.Factory.Create(this, () =>
                {
                    _prioritiesOpen = true;
                }));
                actions.AddComponentParameter(18, "data-tour", "to-do-list-priorities");
                actions.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "centre-body gm-body");
        // Both banners can show together: the save failure first, then the refusal.
        if (_notSaved is string notSaved)
        {
            builder.OpenComponent<DsStateInlineError>(22);
            builder.AddComponentParameter(23, "Title", "That did not save");
            builder.AddComponentParameter(24, "Message", notSaved);
            builder.CloseComponent();
        }
        if (_refusal is string refusal)
        {
            builder.OpenComponent<DsStateInlineError>(25);
            builder.AddComponentParameter(26, "Title", "That record did not open");
            builder.AddComponentParameter(27, "Message", refusal);
            builder.CloseComponent();
        }
        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "gm-grid");
        // The grid waits for the settings read, so InitialSort and the initial tile are taken from
        // the saved document rather than the defaults.
        if (_settingsRead)
        {
            builder.OpenComponent<DsDataGrid<ToDoListRow>>(30);
            builder.AddComponentParameter(31, "StateKey", "manager.to-do-list");
            builder.AddComponentParameter(32, "Tour", "to-do-list-list");
            builder.AddComponentParameter(33, "Columns", (IReadOnlyList<GridColumn<ToDoListRow>>)_columns);
            // Visible is recomputed on every render, from _all through the live filter, Urgent
            // only and the saved order.
            builder.AddComponentParameter(34, "Rows", Visible);
            builder.AddComponentParameter(35, "Title", "To do list");
            // A client gets the minimal toolbar, with no tiles, bar toggles, order menu, search or
            // bands.
            builder.AddComponentParameter(36, "Toolbar", _isClient ? GridToolbar.Minimal : GridToolbar.Full);
            builder.AddComponentParameter(37, "Tiles", _isClient ? null : Tiles);
            builder.AddComponentParameter(38, "BarToggles", _isClient ? null : Toggles);
            builder.AddComponentParameter(39, "TeamMenu", _isClient ? null : OrderMenu);
            builder.AddComponentParameter(40, "Searchable", !_isClient);
            // Picking a tile or sorting from the grid's own controls is saved straight into the
            // settings document.
            builder.AddComponentParameter(41, "OnTileChange", EventCallback.Factory.Create<string>(this, SaveTileAsync));
            builder.AddComponentParameter(42, "OnSortNoted", EventCallback.Factory.Create<GridSort>(this, SaveOrderAsync));
            builder.AddComponentParameter(43, "SearchPlaceholder", "Search clients, records or reasons");
            builder.AddComponentParameter(44, "InitialSort", ToDoListRows.SortFor(_settings.Order));
            builder.AddComponentParameter(45, "SortLast", (Func<ToDoListRow, bool>)(r => !r.Dated));
            builder.AddComponentParameter(46, "SortFirst", (Func<ToDoListRow, bool>)ToDoListRows.AtTheTop);
            builder.AddComponentParameter(47, "Folds", Folds);
            // Bands rank followed forms as 3, with their own label. Every other row is ranked by
            // the saved priorities, and with no priorities set the band reads "Waiting on you".
            builder.AddComponentParameter(48, "Bands", _isClient ? null : Bands);
            // Rows are keyed by Key, the same value used to remove rows, to pin them and to expand
            // their key lists.
            builder.AddComponentParameter(49, "RowKey", (Func<ToDoListRow, object>)(r => r.Key));
            builder.AddComponentParameter(50, "PopOut", false);
            builder.AddComponentParameter(51, "OnRowClick", EventCallback.Factory.Create<ToDoListRow>(this, OpenAsync));
            builder.AddComponentParameter(52, "RowMenu", (Func<ToDoListRow, IReadOnlyList<GridMenuItem>>)RowMenu);
            builder.AddComponentParameter(53, "Loading", _loading);
            builder.AddComponentParameter(54, "Updating", Kept.Updating);
            // The note follows the audience: administrator, then general manager, then client,
            // then everyone else.
            builder.AddComponentParameter(55, "Note", _isAdmin ? AdminNote : _isGeneral ? Note : _isClient ? ClientNote : EveryoneNote);
            builder.AddComponentParameter(56, "TotalNote", ToDoListRows.TotalNote(Visible));
            builder.AddComponentParameter(57, "EmptyTitle", _isClient
                ? "Nothing is waiting on you"
                : UrgentOnlyHidesRows ? "Nothing urgent is waiting on you" : "Nothing is waiting on you");
            // When Urgent only is on while rows are in scope, an empty grid means the toggle hid
            // them, so the note says to turn it off.
            builder.AddComponentParameter(58, "EmptyNote", UrgentOnlyHidesRows
                ? "Turn off Urgent only to see the rest of your To do list."
                : _isAdmin ? AdminEmptyNote : _isGeneral ? EmptyNote : _isClient ? ClientEmptyNote : EveryoneEmptyNote);
            builder.AddComponentParameter(59, "Failure", FailureContent);
            // The captured grid is what PickOrderAsync calls ApplySort on.
            builder.AddComponentReferenceCapture(60, value => _grid = (DsDataGrid<ToDoListRow>)value);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        // _editor is created in OnInitializedAsync after the access check, so the drawer is absent
        // before then and when the page redirects away.
        if (_editor is not null)
        {
            builder.OpenComponent<ProfileEditDrawer>(61);
            builder.AddComponentParameter(62, "Editor", _editor);
            builder.CloseComponent();
        }

        // The invoice panel is always present, with _ownInvoice as its request. OpenAsync sets
        // that request for own-invoice rows.
        builder.OpenComponent<OwnInvoicePanel>(63);
        builder.AddComponentParameter(64, "Request", _ownInvoice);
        builder.AddComponentParameter(65, "OnClose", EventCallback.Factory.Create(this, () =>
        {
            _ownInvoice = null;
        }));
        // A change made inside the panel reloads the whole list.
        builder.AddComponentParameter(66, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
        builder.AddComponentParameter(67, "OnAddClaim", EventCallback.Factory.Create<OwnInvoiceClaim>(this, AddOwnClaimAsync));
        builder.AddComponentParameter(68, "MayAddClaim", _mayAddClaims);
        builder.CloseComponent();

        // The same _lastLine feeds two dialogs. A runnable prompt opens this confirm, which offers
        // Exit service; any other prompt opens the plain alert further down. Only one is open at a
        // time.
        builder.OpenComponent<DsConfirm>(70);
        builder.AddComponentParameter(71, "Open", _lastLine is { Runnable: true });
        builder.AddComponentParameter(72, "Title", "Exit approved");
        builder.AddComponentParameter(73, "Body", _lastLine?.Body ?? string.Empty);
        builder.AddComponentParameter(74, "CancelLabel", _lastLine?.CloseLabel ?? "Not now");
        builder.AddComponentParameter(75, "ConfirmLabel", "Exit service…");
        builder.AddComponentParameter(76, "Danger", true);
        builder.AddComponentParameter(77, "OnConfirm", EventCallback.Factory.Create(this, ExitServiceFromPromptAsync));
        builder.AddComponentParameter(78, "OnCancel", EventCallback.Factory.Create(this, () =>
        {
            _lastLine = null;
        }));
        builder.CloseComponent();

        // The dismiss dialog is open whenever _dismissing is set. Confirm runs DismissAsync, and
        // cancel is ignored while the dismissal is busy.
        builder.OpenComponent<DsConfirm>(80);
        builder.AddComponentParameter(81, "Open", _dismissing is not null);
        builder.AddComponentParameter(82, "Title", "Dismiss this alert?");
        builder.AddComponentParameter(83, "Body", _dismissing is { } dismissing ? ToDoListRows.DismissBody(dismissing) : string.Empty);
        builder.AddComponentParameter(84, "ConfirmLabel", _dismissBusy ? "Dismissing…" : "Dismiss");
        builder.AddComponentParameter(85, "OnConfirm", EventCallback.Factory.Create(this, DismissAsync));
        builder.AddComponentParameter(86, "OnCancel", EventCallback.Factory.Create(this, CancelDismiss));
        builder.AddComponentParameter(87, "ChildContent", (RenderFragment)(reason =>
        {
            reason.OpenElement(88, "label");
            reason.AddAttribute(89, "class", "tdl-reason");
            reason.AddMarkupContent(90, "<span class=\"tdl-reason-label\">Why are you dismissing it?</span>");
            reason.OpenElement(91, "textarea");
            reason.AddAttribute(92, "class", "tdl-reason-box");
            reason.AddAttribute(93, "rows", "3");
            // The box holds at most 500 characters.
            reason.AddAttribute(94, "maxlength", 500);
            reason.AddAttribute(95, "spellcheck", "true");
            reason.AddAttribute(96, "lang", "en-NZ");
            reason.AddAttribute(97, "readonly", _dismissBusy);
            reason.AddAttribute(98, "value", BindConverter.FormatValue(_dismissReason));
            // The binder writes _dismissReason on every input. SetUpdatesAttributeName tells the
            // renderer that the browser changes value itself, so it keeps the two in step.
            reason.AddAttribute(99, "oninput", EventCallback.Factory.CreateBinder(this, value => _dismissReason = value, _dismissReason));
            reason.SetUpdatesAttributeName("value");
            reason.CloseElement();
            reason.CloseElement();
            // The failure text appears under the box with role alert: either the empty-reason
            // prompt or the error from a failed dismissal.
            if (_dismissFailure is string failure)
            {
                reason.OpenElement(100, "p");
                reason.AddAttribute(101, "class", "tdl-reason-fail");
                reason.AddAttribute(102, "role", "alert");
                reason.AddContent(103, failure);
                reason.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<UrgentFollowUpSheet>(105);
        builder.AddComponentParameter(106, "Row", _followingUp);
        // The sheet reports a recorded follow-up through FollowedUp, which removes the row
        // locally.
        builder.AddComponentParameter(107, "OnFollowedUp", EventCallback.Factory.Create<ToDoListRow>(this, FollowedUp));
        builder.AddComponentParameter(108, "OnClose", EventCallback.Factory.Create<ToDoListRow>(this, _ =>
        {
            _followingUp = null;
        }));
        builder.CloseComponent();

        if (_prioritiesOpen)
        {
            builder.OpenComponent<DsDrawer>(109);
            builder.AddComponentParameter(110, "Open", true);
            builder.AddComponentParameter(111, "OnClose", EventCallback.Factory.Create(this, ClosePriorities));
            builder.AddComponentParameter(112, "Kicker", "To do list");
            builder.AddComponentParameter(113, "Title", "Your priorities");
            builder.AddComponentParameter(114, "ChildContent", (RenderFragment)(sheet =>
            {
                sheet.OpenElement(115, "p");
                sheet.AddAttribute(116, "class", "dnote");
                sheet.AddContent(117, "Only you see these. Every kind starts at Normal, so your To do list reads as it did until you choose. High comes first, then Normal, then Low, and your order applies inside each. Nothing is hidden, and every count stays the same.");
                sheet.CloseElement();
                // Unqueued kinds are listed first, then queued ones. A group with no kinds is
                // skipped, heading and all.
                foreach (bool queues in new[] { false, true })
                {
                    List<ToDoListPriorityKind> kinds = PriorityKinds.Where(n => n.Queue == queues).ToList();
                    if (kinds.Count == 0)
                    {
                        continue;
                    }
                    sheet.OpenElement(118, "div");
                    sheet.AddAttribute(119, "class", "dgroup");
                    sheet.OpenElement(120, "span");
                    sheet.AddContent(121, queues ? "One line each" : "Each its own row");
                    sheet.CloseElement();
                    sheet.OpenElement(123, "span");
                    sheet.AddContent(124, queues ? "The whole kind on one line in your To do list" : "Never merged, each with its own reminder");
                    sheet.CloseElement();
                    sheet.CloseElement();
                    foreach (ToDoListPriorityKind kind in kinds)
                    {
                        sheet.OpenElement(125, "div");
                        sheet.AddAttribute(126, "class", "dfield half");
                        sheet.OpenElement(127, "span");
                        sheet.AddAttribute(128, "class", "dlab");
                        sheet.OpenElement(129, "span");
                        sheet.AddContent(130, kind.Kind);
                        sheet.CloseElement();
                        sheet.OpenElement(131, "span");
                        sheet.AddContent(132, ToDoListRows.WaitingWord(kind.Rows));
                        sheet.CloseElement();
                        sheet.CloseElement();
                        sheet.OpenComponent<DsSegment>(134);
                        sheet.AddComponentParameter(135, "Fill", true);
                        sheet.AddComponentParameter(136, "Options", PriorityOptions);
                        sheet.AddComponentParameter(137, "Value", kind.Priority);
                        // Each choice saves at once through SetPriorityAsync. The lambda captures
                        // this iteration's kind, so every segment saves its own kind.
                        sheet.AddComponentParameter(138, "ValueChanged",
                            EventCallback.Factory.Create<string>(this, v => SetPriorityAsync(kind.Kind, v)));
                        sheet.AddComponentParameter(139, "AriaLabel", kind.Kind + ", your priority");
                        sheet.CloseComponent();
                        sheet.CloseElement();
                    }
                }
                // Shown once SaveSettingsAsync finds the server returned different priorities.
                // From then on the flag stays set.
                if (_prioritiesNotKept)
                {
                    sheet.OpenElement(140, "p");
                    sheet.AddAttribute(141, "class", "dnote");
                    sheet.AddAttribute(142, "data-tone", "warn");
                    sheet.AddContent(143, "The server is older than Your priorities, so they last until you close Raldalio. They are kept once it is updated.");
                    sheet.CloseElement();
                }
            }));
            builder.AddComponentParameter(144, "Foot", (RenderFragment)(foot =>
            {
                foot.OpenElement(145, "div");
                foot.AddAttribute(146, "class", "dfoot");
                foot.OpenElement(147, "div");
                foot.AddAttribute(148, "class", "dfoot-row");
                foot.OpenElement(149, "button");
                foot.AddAttribute(150, "type", "button");
                foot.AddAttribute(151, "class", "dcancel");
                // The reset button is disabled when every kind is already Normal, that is, when
                // the dictionary is empty.
                foot.AddAttribute(152, "disabled", _settings.Priorities.Count == 0);
                foot.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetPrioritiesAsync));
                foot.AddContent(154, "Set every kind back to Normal");
                foot.CloseElement();
                foot.OpenElement(156, "button");
                foot.AddAttribute(157, "type", "button");
                foot.AddAttribute(158, "class", "dsave");
                foot.AddAttribute(159, "data-key", "primary");
                foot.AddAttribute(160, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePriorities));
                foot.AddContent(161, "Done");
                foot.CloseElement();
                foot.CloseElement();
                foot.CloseElement();
            }));
            builder.CloseComponent();
        }

        builder.OpenComponent<DsAlert>(162);
        builder.AddComponentParameter(163, "Open", _lastLine is { Runnable: false });
        builder.AddComponentParameter(164, "Title", "Exit approved");
        builder.AddComponentParameter(165, "Body", _lastLine?.Body ?? string.Empty);
        builder.AddComponentParameter(166, "CloseLabel", _lastLine?.CloseLabel ?? "Close");
        builder.AddComponentParameter(167, "OnClose", EventCallback.Factory.Create(this, () =>
        {
            _lastLine = null;
        }));
        builder.CloseComponent();

        // The slideout is rendered only while the same condition as the header button holds.
        if (_askCentre is { Viewer: { CanAskAvailability: true } } centre)
        {
            builder.OpenElement(168, "div");
            builder.AddAttribute(169, "class", "appt rsh-contents");
            builder.OpenComponent<AvailabilitySlideout>(170);
            builder.AddComponentParameter(171, "Request", _askSlide);
            builder.AddComponentParameter(172, "Centre", centre);
            builder.AddComponentParameter(173, "OnClose", EventCallback.Factory.Create(this, () =>
            {
                _askSlide = null;
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Order matters here. Tracking starts first, then sign-in and access are checked, and only
    /// then are the editor, pins and columns set up. The permission and settings reads start
    /// together before the rows load.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The tracker names unsaved work only while the dismiss dialog is open and its reason has
        // non-space text.
        _tracked = Editors.Track(
            () => _dismissing is null || _dismissReason.Trim().Length <= 0 ? null : "Dismiss a plan alert",
            Lifetime?.Closed ?? default);
        // A visitor who is not signed in is sent home before any API call is made.
        if (Auth.UserAccountId is null)
        {
            Nav.NavigateTo("/", false, false);
            return;
        }
        try
        {
            UserPermissionsDto me = await Api.GetCurrentUserPermissionsAsync();
            // Administrators, and anyone holding TO_DO_LIST_VIEW, stay. Anyone else goes to
            // /people, with the history entry replaced so Back does not return here.
            if (!me.IsAdministrator && !me.HasPermission("TO_DO_LIST_VIEW"))
            {
                Nav.NavigateTo("/people", false, true);
                return;
            }
        }
        catch
        {
            // Without an answer the page still loads; the server refuses what is not allowed.
        }
        // ??= keeps a single registration, even if this runs again.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);
        _editor = new ProfileEditor(Api, FileOpener, null, null);
        // After an editor save, this takes the exit prompt and clears it on the editor so it is
        // shown once, reloads, then reopens an edited exit. A scope of "editexit:42" reopens the
        // row whose ExitDocumentId is 42, provided that row is still in the reloaded list.
        _editor.Saved += () => InvokeAsync(async () =>
        {
            string scope = _editor.SavedScope;
            LastLinePrompt? prompt = _editor.SavedLastLine;
            if (prompt is not null)
            {
                _lastLine = prompt;
                _editor.ClearSavedLastLine();
            }
            await LoadAsync();
            // An exit edited from here opens again on the same document, now as saved.
            if (scope.StartsWith("editexit:", StringComparison.Ordinal)
                && int.TryParse(scope.Substring("editexit:".Length), out int edited))
            {
                ToDoListRow? row = _all.FirstOrDefault(r => r.ExitDocumentId == edited);
                if (row is { ExitServiceLineId: int line })
                {
                    await OpenExitAsync(row, edited, line);
                }
            }
            StateHasChanged();
        });
        // Unsubscribed in Dispose.
        Pins.Changed += OnPinsChanged;
        // This first build uses the default audience flags. ReadPermissionsAsync builds the
        // columns again once the flags are known.
        BuildColumns();
        // Started here and not awaited. OpenExitAsync and ExitServiceFromPromptAsync await this
        // task before using the exit flags.
        _permissionsRead = ReadPermissionsAsync();
        Task settings = ReadSettingsAsync();
        // With a kept load there is something to show at once; otherwise the settings come first.
        if (Kept.Kept?.TryGet<List<ManagerToDoListRowDto>>(ToDoListKey, out _) != true)
        {
            // With no kept rows to show, the settings are awaited first, so the grid appears
            // already ordered. With kept rows, the load goes ahead and the settings are awaited
            // afterwards.
            await settings;
        }
        await LoadAsync();
        await settings;
    }

    /// <summary>
    /// Releases the freshness registration and the unsaved-work tracking, and detaches from pin
    /// changes.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
        Pins.Changed -= OnPinsChanged;
    }

    /// <summary>
    /// A claim added from an own-invoice declaration: opens the claim form on the client's record,
    /// filled from the declaration.
    /// </summary>
    private async Task AddOwnClaimAsync(OwnInvoiceClaim c)
    {
        _refusal = null;
        Raldalio.Application.DTOs.AppointmentCentre.OwnInvoiceDto invoice = c.Invoice;
        // A claim needs the service document on the invoice's funding line. Without one, the panel
        // closes and the refusal explains why.
        if (invoice.Line?.ServiceDocumentId is not int documentId)
        {
            _ownInvoice = null;
            _refusal = "There is no service authorisation in force on this invoice's funding, so its claim cannot be added yet.";
            return;
        }
        try
        {
            UserDetailDto? user = await Api.GetUserByIdAsync(invoice.ClientId);
            if (user is null)
            {
                _refusal = "Your record could not be opened, so the claim was not added.";
                return;
            }
            // Access is worked out for this client through ProfileAccess.Resolve, not taken from
            // the page-wide flags.
            UserPermissionsDto me = await Api.GetCurrentUserPermissionsAsync();
            ProfileAccess access = ProfileAccess.Resolve(user, me);
            _editor!.CanAddClaims = access.CanAddClaims;
            _editor.ManagesClaims = access.ManagesClaims;
            _editor.CanAddPaymentInformation = access.CanAddPaymentInformation;
            _editor.IsAdministrator = access.IsAdministrator;
            _editor.ViewerUserId = access.ViewerUserId;
            _editor.CanEditRecords = access.CanEdit;
            await _editor.SetServiceContextAsync(invoice.ClientId,
                await Api.GetServiceLinesForClientAsync(invoice.ClientId)
                ?? new List<ServiceLineListDto>());
            ServiceDocumentClaimsDto? claims = await Api.GetClaimsForDocumentAsync(documentId);
            if (claims is not null)
            {
                _editor.SetClaims(documentId, claims);
            }
            _editor.SetPayments(await Api.GetPaymentArrangementsAsync(invoice.ClientId)
                ?? new List<PaymentArrangementDto>());
            // Any blocker is checked only after the editor has the claims and payment
            // arrangements, since the check reads them.
            string? blocker = _editor.AddClaimBlocker(documentId);
            if (blocker is not null)
            {
                _refusal = blocker;
                return;
            }
            // When claims are not allowed, the || short-circuits, so the editor is never opened.
            if (!access.CanAddClaims
                || !_editor.Open(user, $"addclaim:{documentId}"))
            {
                _refusal = access.CanAddClaims
                    ? "The claim form did not open. Nothing was changed."
                    : "Your account cannot add claims, so the claim form does not open.";
                return;
            }
            // The panel closes only after the claim form has opened. The form is then filled from
            // the invoice, the file name and the PDF.
            _ownInvoice = null;
            _editor.FillFromOwnInvoice(invoice, c.FileName, c.Pdf);
        }
        catch (Exception exception)
        {
            _refusal = $"The claim form could not be opened. Nothing was changed. {exception.ToUserMessage()}";
        }
        finally
        {
            StateHasChanged();
        }
    }

    /// <summary>
    /// Clears _lastLine before anything else, so the dialog closes even if the steps below fail.
    /// </summary>
    private async Task ExitServiceFromPromptAsync()
    {
        LastLinePrompt? prompt = _lastLine;
        _lastLine = null;
        if (prompt is null)
        {
            return;
        }
        try
        {
            // Permissions are read when the page opens; this can be clicked before that read returns.
            await _permissionsRead;
            UserDetailDto? user = await Api.GetUserByIdAsync(prompt.ClientId);
            // The lines are fetched before the user null check, so that fetch runs even when the
            // record did not open.
            List<ServiceLineListDto> lines =
                await Api.GetServiceLinesForClientAsync(prompt.ClientId)
                ?? new List<ServiceLineListDto>();
            if (user is null)
            {
                _refusal = "The client's record did not open. Open their profile and use Exit service there.";
                return;
            }
            await _editor!.SetServiceContextAsync(prompt.ClientId, lines);
            _editor.CanExitServices = _canExitServices;
            _editor.CanWithdrawExits = _canWithdrawExits;
            _editor.CanEditRecords = user.CanEdit;
            // Open returning false means the editor would not show Exit service for this client.
            if (!_editor.Open(user, "exitservice"))
            {
                _refusal = "Exit service is not available for this client from here. Open their profile to see where it stands.";
            }
        }
        catch (Exception exception)
        {
            _refusal = exception.ToUserMessage();
        }
        finally
        {
            StateHasChanged();
        }
    }

    // The rows a person sees at all, before Urgent only narrows them for display.
    private List<ToDoListRow> InScope => _all
        .Where(r => ToDoListRows.Live(r, NzClock.Now)).ToList();

    /// <summary>
    /// True only when the toggle is on and some rows are in scope. With 4 rows in scope and none
    /// urgent, the grid is empty and the empty texts point at the toggle.
    /// </summary>
    private bool UrgentOnlyHidesRows => _urgentOnly && InScope.Count > 0;

    /// <summary>
    /// Urgent only narrows the in-scope rows, and the survivors are then put in the saved order.
    /// </summary>
    private IReadOnlyList<ToDoListRow> Visible => ToDoListRows
        .InOrder(InScope.Where(r => !_urgentOnly || r.Urgent), _settings.Order)
        .ToList();

    /// <summary>
    /// Null when nothing failed, so the grid gets no failure content.
    /// </summary>
    private RenderFragment? FailureContent => _failure is null
        ? null
        : b =>
        {
            b.OpenComponent<DsStateInlineError>(0);
            b.AddComponentParameter(1, "Title", "The To do list did not load");
            b.AddComponentParameter(2, "Message", _failure);
            b.CloseComponent();
        };

    // The kinds of thing waiting, as tiles over the list.
    private GridTiles<ToDoListRow> Tiles => new()
    {
        Column = "what",
        Value = row => ToDoListRows.TileOf(row.What),
        Label = "What",
        Order = ToDoListRows.TileOrder,
        LabelFor = ToDoListRows.TileLabel,
        Subs = ToDoListRows.TileSubs(InScope, _since),
        Max = 8,
        Initial = ToDoListRows.StoredTile(_settings.Tile),
    };

    /// <summary>
    /// The grid re-sorts straight away through the captured reference. The save follows, and its
    /// failure does not undo the new sort.
    /// </summary>
    private async Task PickOrderAsync(string picked)
    {
        string order = ToDoListSettingsRules.OrderOf(picked);
        _grid?.ApplySort(ToDoListRows.SortFor(order));
        ToDoListSettingsDto next = Copy();
        next.Order = order;
        await SaveSettingsAsync(next);
        StateHasChanged();
    }

    /// <summary>
    /// A new toggle is built on each read, so it always carries the current state. Its callback
    /// flips the flag, and the component re-renders.
    /// </summary>
    private IReadOnlyList<GridToggle> Toggles => new[]
    {
        new GridToggle("Urgent only", _urgentOnly, EventCallback.Factory.Create(this, () => _urgentOnly = !_urgentOnly)),
    };

    /// <summary>
    /// How the list is ordered, offered as one menu.
    /// </summary>
    private RenderFragment OrderMenu => b =>
    {
        b.OpenComponent<DsMenuScope<string>>(0);
        // The menu's value is OrderOf(_settings.Order), the same mapping PickOrderAsync applies to
        // the item picked.
        b.AddComponentParameter(1, nameof(DsMenuScope<>.Items), OrderItems);
        b.AddComponentParameter(2, nameof(DsMenuScope<>.Value), ToDoListSettingsRules.OrderOf(_settings.Order));
        b.AddComponentParameter(3, nameof(DsMenuScope<>.ValueChanged),
            EventCallback.Factory.Create<string>(this, PickOrderAsync));
        b.AddComponentParameter(4, nameof(DsMenuScope<>.Noun), "Your order");
        b.AddComponentParameter(5, nameof(DsMenuScope<>.Title), "How the list is sorted");
        b.AddComponentParameter(6, nameof(DsMenuScope<>.Align), "start");
        b.CloseComponent();
    };

    private async Task SetPriorityAsync(string kind, string level)
    {
        ToDoListSettingsDto next = Copy();
        // Normal is stored as absence. Choosing High sets the kind's entry to high, and choosing
        // Normal removes the entry, so an untouched kind and a reset kind look the same.
        if (level == "normal")
        {
            next.Priorities.Remove(kind);
        }
        else
        {
            next.Priorities[kind] = level;
        }
        await SaveSettingsAsync(next);
    }

    private async Task ResetPrioritiesAsync()
    {
        ToDoListSettingsDto next = Copy();
        // Clearing the copy's dictionary sets every kind back to Normal in one save.
        next.Priorities.Clear();
        await SaveSettingsAsync(next);
    }

    private void ClosePriorities() => _prioritiesOpen = false;

    /// <summary>
    /// LastVisit is captured into _since before the save below stamps a new one. That way, rows
    /// added since the previous visit read as new for this whole session.
    /// </summary>
    private async Task ReadSettingsAsync()
    {
        try
        {
            _settings = await Api.GetToDoListSettingsAsync();
            // A document without priorities gets an empty dictionary, so later code never has to
            // test for null.
            _settings.Priorities ??= new Dictionary<string, string>();
            _since = _settings.LastVisit;
            // Stamps this visit, so the next one anchors on it.
            await SaveSettingsAsync(Copy());
        }
        catch
        {
            // A To do list without its settings is still usable, but nothing is written back over
            // what could not be read.
            _settings = new ToDoListSettingsDto();
            // From here on, SaveSettingsAsync keeps changes on the page only, so the unread saved
            // document is never overwritten.
            _settingsSaved = false;
        }
        finally
        {
            // Set even after a failed read, so the grid still appears with default settings.
            _settingsRead = true;
        }
    }

    private async Task SaveSettingsAsync(ToDoListSettingsDto next)
    {
        // Being seen as someone is look-only: writing from here would change that person's settings.
        if (!_settingsSaved || ViewAs.IsActive)
        {
            // In the local-only case, the change is applied to the page and no request is made.
            _settings = next;
            return;
        }
        _notSaved = null;
        // Every save also stamps the last visit with the current UTC time. _since is not changed
        // by this.
        next.LastVisit = DateTime.UtcNow;
        try
        {
            ToDoListSettingsDto saved = await Api.SetToDoListSettingsAsync(next);
            saved.Priorities ??= new Dictionary<string, string>();
            // A server that predates priorities stores a column it does not read and hands the
            // document back without it; the page keeps what was chosen for the rest of the session
            // rather than taking the reading to mean the person chose Normal for everything.
            if (!ToDoListRows.SamePriorities(saved.Priorities, next.Priorities))
            {
                _prioritiesNotKept = true;
                // The server's answer is kept apart from its priorities, which are replaced by
                // what was chosen, and the warning flag stays set for the rest of the session.
                saved.Priorities = next.Priorities;
            }
            _settings = saved;
        }
        catch (Exception exception)
        {
            // On failure, _settings keeps its earlier value, and only the banner reports the
            // error.
            _notSaved = $"Your To do list settings did not save. {exception.ToUserMessage()}";
            return;
        }
    }

    /// <summary>
    /// Copy makes a new priorities dictionary with ordinal keys, so editing a draft never touches
    /// _settings until a save accepts the draft.
    /// </summary>
    private ToDoListSettingsDto Copy() => new()
    {
        Order = _settings.Order,
        Tile = _settings.Tile,
        LastVisit = _settings.LastVisit,
        Priorities = new Dictionary<string, string>(
            _settings.Priorities ?? new Dictionary<string, string>(), StringComparer.Ordinal),
    };

    private async Task SaveTileAsync(string tile)
    {
        ToDoListSettingsDto next = Copy();
        // An empty tile name means no tile was chosen, and is stored as null.
        next.Tile = tile.Length == 0 ? null : tile;
        await SaveSettingsAsync(next);
    }

    /// <summary>
    /// Remembers the order a person chose from the grid's own controls.
    /// </summary>
    private async Task SaveOrderAsync(GridSort sort)
    {
        // A grid sort that maps to no saved order, or to the order already saved, is not written.
        string? order = ToDoListRows.OrderFor(sort);
        if (order is null || order == _settings.Order)
        {
            return;
        }
        ToDoListSettingsDto next = Copy();
        next.Order = order;
        await SaveSettingsAsync(next);
        StateHasChanged();
    }

    /// <summary>The rows that count towards the To do list's number.</summary>
    private int CountedRows() =>
        _all.Count(ToDoListRows.IsWork);

    /// <summary>
    /// Clears the row through <see cref="ToDoListClears.ClearAsync"/>, then drops it from the list
    /// without waiting on a reload.
    /// </summary>
    private async Task ClearAsync(ToDoListRow row)
    {
        // Only a row with payment information or a form record behind it clears.
        if (row.PaymentInformationId is null && row.FormRecordId is null)
        {
            return;
        }
        _notSaved = null;
        _refusal = null;
        try
        {
            await ToDoListClears.ClearAsync(Api, row);
            // The cleared row is dropped locally by key and the count updated, with no reload.
            _all = _all.Where(r => r.Key != row.Key).ToList();
            Count.Set(CountedRows());
        }
        catch (Exception exception)
        {
            _notSaved = ToDoListClears.Failed(row, exception);
        }
        StateHasChanged();
    }

    /// <summary>
    /// Opens the follow-up sheet for the row; the row leaves once the follow-up is recorded.
    /// </summary>
    private void AskFollowUp(ToDoListRow row)
    {
        _followingUp = row;
        StateHasChanged();
    }

    /// <summary>
    /// Runs once the sheet has recorded the follow-up. It removes the row by key, updates the count
    /// and closes the sheet, with no server call of its own.
    /// </summary>
    private void FollowedUp(ToDoListRow row)
    {
        _all = _all.Where(r => r.Key != row.Key).ToList();
        Count.Set(CountedRows());
        _followingUp = null;
    }
}

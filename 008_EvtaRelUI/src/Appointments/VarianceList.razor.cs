/*
 * Shows one centre's shifts as one-line rows in two modes. With no worker or client it is a team
 * review queue, filtered by status, exception type and the staff picked in a side rail. Otherwise
 * it is one person's timeline over a sliding date window, split into pay-run blocks and day
 * groups. OnParametersSetAsync decides when to call LoadListAsync, which reads through KeptLoad
 * under a key built from the scope and window and drops late answers with a sequence counter.
 * After each render, AfterRenderPassAsync attaches JavaScript helpers, which call back through
 * Wide and Scrolled. Approve, change and undo write through the API, reload the list, raise
 * OnChanged and queue focus moves that the next render pass carries out.
 */
using System.Globalization;
using EvtaRel.UI.Appointments.Detail;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.AppFeedback;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

/// <summary>One centre's shifts, one line each: the team's variance review when no
/// worker or client is given, otherwise that person's timeline grouped by pay run.</summary>
public partial class VarianceList : ComponentBase, IAsyncDisposable
{
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Built from the provider on first use and then reused, so every list read in this component
    /// goes through one KeptLoad instance; its Updating flag also disables the write buttons.
    /// </summary>
    private EvtaRel.UI.Services.KeptLoad Kept => _kept ??= EvtaRel.UI.Services.KeptLoad.For(Provider);
    private EvtaRel.UI.Services.KeptLoad? _kept;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// Supplies the clock (Now) used for today, default anchors and export names, and the kinds
    /// list that Kind and Billable look shifts up in.
    /// </summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;

    /// <summary>
    /// Together with ClientId this picks the mode: when both are null the component is in team
    /// mode, and when either is set it shows a timeline.
    /// </summary>
    [Parameter] public int? WorkerId { get; set; }

    /// <summary>
    /// Passed to the team worker read and, unless a rail pick reaches outside the team, to the team
    /// list read; its order does not matter because TeamsKey sorts it.
    /// </summary>
    [Parameter] public IReadOnlyCollection<int>? TeamIds { get; set; }

    [Parameter] public string? TeamLabel { get; set; }

    [Parameter] public RenderFragment? TeamMenu { get; set; }

    [Parameter] public int? ClientId { get; set; }

    /// <summary>
    /// Raised from Scrolled with the day the scroll list reports, so the parent can keep its own
    /// anchor in step with where the user has scrolled.
    /// </summary>
    [Parameter] public EventCallback<DateTime> OnAnchor { get; set; }

    [Parameter] public EventCallback<int> OnWorker { get; set; }

    [Parameter] public EventCallback<int> OnClient { get; set; }

    /// <summary>
    /// Raised after every write from this list or its detail pane, and after a shift turns out to
    /// be gone, so the parent can refresh whatever depends on these shifts.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// A new value forces a reload: OnParametersSetAsync compares it with _version and reloads when
    /// they differ, even if nothing else changed.
    /// </summary>
    [Parameter] public int Version { get; set; }

    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Sorted and comma-joined so the same team set gives one key whatever the order; for example
    /// {7, 3} and {3, 7} both give "3,7". A null or empty set gives an empty string.
    /// </summary>
    private string TeamsKey => TeamIds is { Count: > 0 } ids ? string.Join(",", ids.Order()) : "";

    [Parameter] public DateTime? Anchor { get; set; }

    [CascadingParameter(Name = "GridExportScope")]
    public string? ExportScope { get; set; }

    /// <summary>
    /// The cascaded export scope is passed down only in team mode; a timeline export always gets an
    /// empty scope.
    /// </summary>
    private string ScopeForExport => Team ? (ExportScope ?? "") : "";

    [Parameter] public string ScopeTitle { get; set; } = "Everyone in your teams";

    /// <summary>
    /// Team mode needs both ids null; Client is true whenever ClientId is set, and Client-only
    /// behaviour (detail reads, export columns) keys off that.
    /// </summary>
    private bool Team => WorkerId is null && ClientId is null;
    private bool Client => ClientId is not null;

    /// <summary>
    /// Identifies whose shifts are shown, for example worker 12 and no client gives "12|". A change
    /// resets picks, undo and the detail pane in OnParametersSetAsync.
    /// </summary>
    private string Subject => WorkerId.ToString() + "|" + ClientId.ToString();

    /// <summary>
    /// Renders a flag as "1" or "0" for the data-* attributes the rows and groups carry.
    /// </summary>
    private static string On(bool on) => on ? "1" : "0";

    /// <summary>
    /// Exception types the user has turned on; an empty set means no exception filter, and with
    /// several on a row shows if its type is any one of them.
    /// </summary>
    private readonly HashSet<string> _fx = [];

    private void ToggleException(string type)
    {
        // Remove returns false when the type was off, so the same call switches it off or on.
        if (!_fx.Remove(type)) _fx.Add(type);
        // Picks are dropped so a bulk approve can never include rows the new filter hides.
        _picked.Clear();
    }

    /// <summary>
    /// Rebuilt on every read from the loaded team workers; before the worker read arrives it is
    /// empty.
    /// </summary>
    private HashSet<int> TeamWorkerIds =>
        [.. (_workers?.Workers ?? []).Select(w => w.Id)];

    /// <summary>
    /// True when a rail pick names a real worker (not 0, which stands for open shifts) who is not
    /// among the team workers. LoadListAsync then reads without the team filter so that person's
    /// rows come back.
    /// </summary>
    private bool ReadsEveryone =>
        Team && _workers is not null &&
        _who.Any(id => id != 0 && !TeamWorkerIds.Contains(id));

    /// <summary>
    /// Staff picked in the rail; empty means the whole team. Id 0 means open shifts, matching
    /// WorkerOf.
    /// </summary>
    private readonly HashSet<int> _who = [];

    /// <summary>
    /// Starts wide so the side pane is used until the width watcher reports otherwise through Wide.
    /// </summary>
    private bool _wide = true;

    private bool SideDetail => _cur != null && _wide;

    /// <summary>
    /// The rail only shows in team mode and is hidden while the side detail pane is open, so the
    /// list keeps room beside the pane.
    /// </summary>
    private bool ShowRail => Team && !SideDetail;

    /// <summary>
    /// Card keys of rows ticked for bulk approval; LoadListAsync prunes keys whose row no longer
    /// has a suggestion or can no longer be decided.
    /// </summary>
    private readonly HashSet<string> _picked = [];

    /// <summary>
    /// Width threshold handed to the JavaScript watchWidth call; the watcher reports back through
    /// Wide.
    /// </summary>
    private const int WideAt = 1150;
    /// <summary>
    /// Most keys sent in one ApproveSuggestedAsync call; for example 1,234 picked shifts go out as
    /// calls of 500, 500 and 234.
    /// </summary>
    private const int ApproveBatch = 500;

    /// <summary>
    /// The TeamsKey of the last team load, null until the first one, so OnParametersSetAsync can
    /// tell a changed team set from a first load.
    /// </summary>
    private string? _teamsSeen;
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;
    private ApptReviewListDto? _list;
    private ApptReviewWorkersDto? _workers;
    private ApptShiftDetailDto? _detail;
    /// <summary>
    /// Set when the list read fails and drawn as an inline error with a retry button in place of
    /// the body. _problem holds errors from actions and is drawn as an alert under the list.
    /// </summary>
    private string? _failure;
    private string? _problem;
    /// <summary>
    /// Null until the user picks a status; Status then falls back to the mode's default.
    /// </summary>
    private string? _status;
    /// <summary>Which shift's detail the side pane is showing — the key, so two
    /// shifts on the same day never look like the same one.</summary>
    private string? _cur;

    private const string GroupReading = "review.group";
    private string? _groupKept;
    /// <summary>
    /// Read once from the saved grid view reading and normalised by ReviewList.Grouping; after that
    /// the cached value is used, and PickGroupAsync replaces it.
    /// </summary>
    private string Grouped => _groupKept ??= ReviewList.Grouping(
        (Provider.GetService(typeof(GridViewStates)) as GridViewStates)
            ?.Reading(GroupReading));

    private async Task PickGroupAsync(string grouping)
    {
        // Setting the cached value first means the screen regroups even when no preferences
        // service is registered or saving it fails; a failed save is ignored.
        if (Grouped == grouping) return;
        _groupKept = grouping;
        if (Provider.GetService(typeof(Services.PersonalPreferences)) is not Services.PersonalPreferences prefs) return;
        try { await prefs.SetReadingAsync(GroupReading, grouping); }
        catch (Exception) { }
    }

    private bool _busy;
    private bool _scrollPending;
    /// <summary>
    /// Set when a timeline read answers 404; nothing is drawn for the body then, and the next
    /// successful read clears it.
    /// </summary>
    private bool _absent;
    /// <summary>
    /// The last approval the bar can undo: the shift ids to undo (approved minus late), the
    /// approved and late counts for the bar text, and each shift's version read from the reloaded
    /// list.
    /// </summary>
    private (List<int> Ids, int Approved, int Late, Dictionary<int, int> Versions)? _undo;
    private CancellationTokenSource? _undoTimer;
    /// <summary>
    /// Each LoadListAsync takes the next number; an answer is applied only if no newer read started
    /// while it was in flight.
    /// </summary>
    private int _seq;
    private DateTime _lo;
    /// <summary>
    /// The timeline's date window, inclusive at both ends. It starts 9 days before and 4 days after
    /// the anchor, grows a week at a time and is capped at 63 days. Team reads do not use it.
    /// </summary>
    private DateTime _hi;
    private DateTime? _anchorSeen;
    /// <summary>
    /// The last day the scroll list reported through Scrolled. When the parent sends that same day
    /// back as Anchor, the list does not scroll to it again.
    /// </summary>
    private DateTime? _reported;
    /// <summary>
    /// Scroll height measured just before a week is added above, so the next render pass can keep
    /// the rows the user was looking at in place.
    /// </summary>
    private double? _keepFrom;
    /// <summary>
    /// A row to move focus to after the next render: the key of the row acted on plus the other
    /// keys in screen order to try after it.
    /// </summary>
    private (string? Key, List<string> Order)? _focusRow;
    private bool _focusSide;
    private ElementReference _root;
    private ElementReference _scroll;
    private ElementReference _rail;
    private ElementReference _side;
    private IJSObjectReference? _js;
    private IJSObjectReference? _widthWatch;
    private IJSObjectReference? _tl;
    private IJSObjectReference? _listApi;
    private IJSObjectReference? _railApi;
    /// <summary>
    /// Element ids the list and rail helpers were attached to; a different id after a render means
    /// the element was drawn afresh and needs a new helper.
    /// </summary>
    private string? _scrollId;
    private string? _railId;
    private DotNetObjectReference<VarianceList>? _self;
    private string? _subject;
    private bool _afterRunning;
    /// <summary>
    /// Re-entry guard for OnAfterRenderAsync: a render during a running pass only sets _afterAgain,
    /// and the running pass then loops once more.
    /// </summary>
    private bool _afterAgain;
    /// <summary>
    /// Set first thing in DisposeAsync; a render pass still in flight checks it and disposes what
    /// it has just attached.
    /// </summary>
    private bool _gone;
    private ApprovalsDuePanel? _approvals;
    /// <summary>
    /// Counts list reads applied in team mode so the approvals panel is refreshed from the second
    /// read on, not on the first.
    /// </summary>
    private int _listReads;
    /// <summary>
    /// Starts at -1 so the first parameter pass differs from a default Version of 0 and loads.
    /// </summary>
    private int _version = -1;

    private static readonly (string Key, string Label)[] Groupings = [("staff", "Staff"), ("type", "Exception"), ("day", "Day")];
    private static readonly (string Key, string Label)[] TeamStatuses = [("check", "Awaiting review"), ("decided", "Decided"), ("all", "All")];
    private static readonly (string Key, string Label)[] WorkerStatuses = [("all", "All shifts"), ("check", "Awaiting review"), ("var", "Variances")];
    private static readonly DsSegment.Option[] WorkerStatusOptions =
        [.. WorkerStatuses.Select(s => new DsSegment.Option(s.Key, s.Label, null, null, false))];
    /// <summary>
    /// Export columns about travel and gaps; a client timeline export leaves these out by label.
    /// </summary>
    private static readonly HashSet<string> JourneyColumns =
        ["Drove in from", "Drive km", "Drive minutes", "Paid travel minutes", "Gap before, minutes", "Gap too short", "Km paid"];

    private string Status
    {
        get
        {
            // With no choice made, team mode opens on "check" (awaiting review) and a timeline on
            // "all".
            if (_status is null) return Team ? "check" : "all";

            return _status;
        }
    }

    /// <summary>
    /// The render tree is built by hand. Each sequence number is fixed to its place in the code so
    /// the diff can match frames between renders, and loop bodies reuse the same numbers for every
    /// item.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "avl");
        builder.AddElementReferenceCapture(2, e => _root = e);
        // Team mode gets a header with the approvals-due panel, the status tabs, the exception
        // filters and the grouping switch.
        if (Team)
        {
            builder.OpenComponent<ApprovalsDuePanel>(3);
            builder.AddComponentParameter(4, "Now", Centre.Now);
            // Opening a shift from the approvals panel goes through SelectAsync, just like
            // clicking its row.
            builder.AddComponentParameter(5, "OnOpen", EventCallback.Factory.Create<string>(this, SelectAsync));
            // Kept so LoadListAsync can ask the panel to refresh after later reads.
            builder.AddComponentReferenceCapture(6, c => _approvals = (ApprovalsDuePanel)c);
            builder.CloseComponent();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "dks");
            builder.AddAttribute(9, "data-compact", "1");
            builder.AddAttribute(10, "data-wrap", "1");

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "dks-row");
            builder.AddAttribute(13, "role", "tablist");
            builder.AddAttribute(14, "aria-label", "Show");
            builder.AddAttribute(15, "data-tour", "review-status");
            // Each tab's count applies the exception and staff filters but its own status, so it
            // shows how many rows that tab would list.
            foreach (var status in StatusSegments)
            {
                builder.OpenComponent<DsStripTab>(16);
                builder.AddComponentParameter(17, "Label", status.Label);
                builder.AddComponentParameter(18, "Count", status.Count?.ToString());
                builder.AddComponentParameter(19, "On", status.Key == Status);
                builder.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create(this, () => SetStatus(status.Key)));
                builder.CloseComponent();
            }
            builder.CloseElement();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "dks-end");
            builder.AddAttribute(23, "data-tour", "review-filter");
            // TypeCounts keeps a type that is turned on even at zero count, so the user can still
            // switch it off.
            foreach (var (exception, count) in TypeCounts)
            {
                builder.OpenComponent<DsStripTab>(24);
                builder.AddComponentParameter(25, "Label", exception);
                builder.AddComponentParameter(26, "Count", count.ToString());
                builder.AddComponentParameter(27, "Pressed", true);
                builder.AddComponentParameter(28, "On", _fx.Contains(exception));
                builder.AddComponentParameter(29, "Title", "Show the shifts with this exception; turn on more than one to add them");
                builder.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create(this, () => ToggleException(exception)));
                builder.CloseComponent();
            }
            if (TypeCounts.Any())
                builder.AddMarkupContent(31, "<span class=\"dks-sep\" aria-hidden=\"true\"></span>");

            builder.OpenElement(32, "div");
            builder.AddAttribute(33, "class", "dks-row");
            builder.AddAttribute(34, "role", "tablist");
            builder.AddAttribute(35, "aria-label", "Group by");
            foreach (var (grouping, label) in Groupings)
            {
                builder.OpenComponent<DsStripTab>(36);
                builder.AddComponentParameter(37, "Label", label);
                builder.AddComponentParameter(38, "On", Grouped == grouping);
                builder.AddComponentParameter(39, "OnClick", EventCallback.Factory.Create(this, () => PickGroupAsync(grouping)));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // A load error replaces the body with a retry button that reruns LoadAsync. When _absent
        // is set nothing is drawn here. Otherwise a loading state shows until the first list
        // arrives.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(40);
            builder.AddComponentParameter(41, "Title", "The shifts did not load");
            builder.AddComponentParameter(42, "Message", failure);
            builder.AddComponentParameter(43, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(0, "button");
                content.AddAttribute(1, "class", "pctl");
                content.AddAttribute(2, "type", "button");
                content.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(4, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (!_absent)
        {
            if (_list is null)
            {
                builder.OpenComponent<DsStateLoading>(44);
                builder.AddComponentParameter(45, "Label", "Loading the shifts");
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(46, "div");
                builder.AddAttribute(47, "class", "avl-body");
                // The layout flag follows the panes drawn: "ld" for list and detail, "rl" for rail
                // and list, "l" for the list alone.
                builder.AddAttribute(48, "data-c", SideDetail ? "ld" : ShowRail ? "rl" : "l");
                if (ShowRail)
                {
                    builder.OpenElement(49, "div");
                    builder.AddAttribute(50, "class", "card avl-rail");
                    builder.AddAttribute(51, "data-tour", "review-whose");
                    builder.AddAttribute(52, "role", "group");
                    builder.AddAttribute(53, "aria-label", "Whose shifts");
                    builder.AddElementReferenceCapture(54, e => _rail = e);
                    builder.OpenComponent<ReviewWhoRail>(55);
                    builder.AddComponentParameter(56, "Staff", WhoRows);
                    builder.AddComponentParameter(57, "TeamWorkers", _workers);
                    builder.AddComponentParameter(58, "Picked", (IReadOnlyCollection<int>)_who);
                    builder.AddComponentParameter(59, "AllLabel", ScopeTitle);
                    builder.AddComponentParameter(60, "TeamLabel", TeamLabel);
                    builder.AddComponentParameter(61, "AllCount", TeamShownCount);
                    builder.AddComponentParameter(62, "TeamMenu", TeamMenu);
                    builder.AddComponentParameter(63, "OnAll", EventCallback.Factory.Create(this, ShowTeamAsync));
                    builder.AddComponentParameter(64, "OnOnly", EventCallback.Factory.Create<int>(this, OnlyAsync));
                    builder.AddComponentParameter(65, "OnTick", EventCallback.Factory.Create<int>(this, TickAsync));
                    builder.AddComponentParameter(66, "OnClient", EventCallback.Factory.Create<int>(this, PickClientAsync));
                    builder.CloseComponent();
                    builder.CloseElement();
                }

                builder.OpenElement(67, "div");
                builder.AddAttribute(68, "class", "card avl-pane");
                builder.OpenElement(69, "div");
                builder.AddAttribute(70, "class", "avl-ph");
                builder.OpenElement(71, "b");
                builder.AddContent(72, Team ? PaneTitle : "Every shift");
                builder.CloseElement();
                builder.OpenElement(73, "span");
                builder.AddAttribute(74, "class", "k");
                builder.AddContent(75, ListLine);
                builder.CloseElement();
                // A link to the timeline appears only when exactly one real worker is picked; a
                // single pick of 0 (open shifts) has no timeline to open.
                if (Team && _who.Count == 1)
                {
                    var only = _who.First();
                    if (only != 0)
                    {
                        builder.OpenElement(76, "button");
                        builder.AddAttribute(77, "type", "button");
                        builder.AddAttribute(78, "class", "tlink");
                        builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickWorkerAsync(only)));
                        builder.AddContent(80, "Open their timeline");
                        builder.CloseElement();
                    }
                }
                if (Team && _list is not null)
                {
                    builder.OpenElement(81, "span");
                    builder.AddAttribute(82, "class", "avl-pay");
                    builder.AddAttribute(83, "data-tour", "review-pay-run");
                    // ReviewList.CardRuns builds the pay-run summaries from the loaded runs and
                    // all rows, not only the shown ones.
                    foreach (var line in ReviewList.CardRuns(_list.PayRuns, Rows, Centre.Now))
                    {
                        builder.OpenElement(84, "span");
                        builder.AddAttribute(85, "class", "avl-pt");
                        if (line.Label is { } runLabel)
                        {
                            builder.OpenElement(86, "b");
                            builder.AddContent(87, runLabel);
                            builder.CloseElement();
                        }
                        builder.OpenElement(88, "span");
                        builder.AddAttribute(89, "class", "avl-ppw");
                        builder.AddAttribute(90, "data-t", line.Tone);
                        builder.AddContent(91, line.Word);
                        builder.CloseElement();
                        builder.OpenElement(92, "span");
                        builder.AddAttribute(93, "class", "k");
                        builder.AddContent(94, line.Line);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // A timeline has no header strip, so its status choice is drawn here as a small
                // segment control.
                if (!Team)
                {
                    builder.AddMarkupContent(95, "<span style=\"flex:1\"></span>");
                    builder.OpenComponent<DsSegment>(96);
                    builder.AddComponentParameter(97, "Options", (IReadOnlyList<DsSegment.Option>)WorkerStatusOptions);
                    builder.AddComponentParameter(98, "Value", Status);
                    builder.AddComponentParameter(99, "ValueChanged", EventCallback.Factory.Create<string>(this, SetStatus));
                    builder.AddComponentParameter(100, "Small", true);
                    builder.AddComponentParameter(101, "AriaLabel", "Show");
                    builder.CloseComponent();
                }
                // Chips appear only in team mode while the side pane hides the rail, so a staff
                // filter stays visible and can be cleared.
                foreach (var (chip, clear) in Chips)
                {
                    builder.OpenElement(102, "span");
                    builder.AddAttribute(103, "class", "avl-chip");
                    builder.AddContent(104, chip);
                    builder.OpenElement(105, "button");
                    builder.AddAttribute(106, "type", "button");
                    builder.AddAttribute(107, "aria-label", "Clear " + chip);
                    builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, clear));
                    builder.AddMarkupContent(109, "✕");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.AddMarkupContent(110, "<span style=\"flex:1\"></span>");
                // The export button receives the export scope through a cascading value;
                // ScopeForExport is empty outside team mode.
                builder.OpenComponent<CascadingValue<string>>(111);
                builder.AddComponentParameter(112, "Name", "GridExportScope");
                builder.AddComponentParameter(113, "Value", ScopeForExport);
                builder.AddComponentParameter(114, "IsFixed", false);
                builder.AddComponentParameter(115, "ChildContent", (RenderFragment)(export =>
                {
                    export.OpenComponent<DsExcelButton>(0);
                    export.AddComponentParameter(1, "Label", Team ? "Variance review" : "Timeline");
                    export.AddComponentParameter(2, "Note", $"{Shown.Count} shifts");
                    export.AddComponentParameter(3, "FileName", ExcelName);
                    // The workbook is built only when the button asks for it, from whatever rows
                    // are shown at that moment.
                    export.AddComponentParameter(4, "Build", (Func<Task<byte[]>>)ExcelAsync);
                    export.AddComponentParameter(5, "Disabled", !Shown.Any());
                    export.AddComponentParameter(6, "Title", "Export the shifts in this list to Excel, one row each with the check-ins, exceptions, decision and travel");
                    export.CloseComponent();
                }));
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(116, "div");
                builder.AddAttribute(117, "class", "avl-scroll");
                builder.AddElementReferenceCapture(118, e => _scroll = e);
                builder.AddMarkupContent(119, "<div class=\"avl-g avl-gh\" aria-hidden=\"true\" data-column-head=\"1\"><span></span><span data-tour=\"review-when\">When</span><span data-tour=\"review-what\">Shift · what happened</span><span data-tour=\"review-times\">Times · travel · km</span><span data-tour=\"review-decision\">Decision</span></div>");
                // A timeline can grow a week at a time at either end; ExtendAsync handles both
                // directions.
                if (!Team)
                {
                    builder.OpenElement(120, "div");
                    builder.AddAttribute(121, "class", "avl-edge");
                    builder.OpenElement(122, "button");
                    builder.AddAttribute(123, "type", "button");
                    builder.AddAttribute(124, "class", "tlink");
                    builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExtendAsync(-1)));
                    builder.AddContent(126, "Show the week before");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                foreach (var block in Blocks)
                {
                    // Only timeline blocks carry a pay run, so team mode draws no run heading.
                    if (block.Run is { } run)
                    {
                        // The heading counts every loaded row still to check whose start date
                        // falls in the run, whatever the filters. It also passes the first
                        // non-null PaidLateIn among them.
                        var still = StillToCheck(run);
                        builder.OpenElement(127, "div");
                        builder.AddAttribute(128, "class", "avl-per");
                        builder.OpenElement(129, "b");
                        builder.AddContent(130, "Pay run ");
                        builder.AddContent(131, run.Label);
                        builder.CloseElement();
                        builder.OpenElement(132, "span");
                        builder.AddAttribute(133, "class", "avl-ppw");
                        builder.AddAttribute(134, "data-t", ReviewList.Tone(run.State));
                        builder.AddContent(135, ReviewList.Word(run.State));
                        builder.CloseElement();
                        builder.OpenElement(136, "span");
                        builder.AddAttribute(137, "class", "k");
                        builder.AddContent(138, ReviewList.HeadingLine(run, still.Count,
                            still.Select(r => r.Shift.PaidLateIn).FirstOrDefault(x => x != null)));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    foreach (var group in block.Groups)
                    {
                        builder.OpenElement(139, "div");
                        builder.AddAttribute(140, "class", "avl-grp");
                        // The day goes out as yyyy-MM-dd, the same form Scrolled parses and the
                        // toDay call receives.
                        builder.AddAttribute(141, "data-day", group.Day?.ToString("yyyy-MM-dd"));
                        builder.AddAttribute(142, "data-today", On(group.Day == Centre.Now.Date));
                        // Only staff grouping sets a worker id, so only those group headings
                        // become buttons that open the person.
                        if (group.WorkerId is { } worker)
                        {
                            builder.OpenElement(143, "button");
                            builder.AddAttribute(144, "type", "button");
                            builder.AddAttribute(145, "class", "avl-lnk");
                            builder.AddAttribute(146, "title", "Open this staff member");
                            builder.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickWorkerAsync(worker)));
                            builder.AddContent(148, group.Name);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(149, "b");
                            builder.AddContent(150, group.Name);
                            builder.CloseElement();
                        }
                        foreach (var figure in group.Figures)
                        {
                            builder.OpenElement(151, "span");
                            builder.AddAttribute(152, "class", "avl-fig");
                            builder.AddContent(153, figure);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        foreach (var row in group.Rows)
                            builder.AddContent(154, Row(row));
                    }
                }
                // The empty text tells apart rows hidden by filters ("Nothing matches") from no
                // rows at all, which reads differently in team and timeline mode.
                if (!Shown.Any())
                {
                    builder.OpenElement(155, "div");
                    builder.AddAttribute(156, "class", "avl-empty");
                    builder.OpenElement(157, "b");
                    builder.AddContent(158, Rows.Any() ? "Nothing matches" : Team ? "Nothing to check" : "No shifts");
                    builder.CloseElement();
                    builder.OpenElement(159, "span");
                    builder.AddAttribute(160, "class", "k");
                    builder.AddContent(161, Rows.Any() ? "Change what is shown to see the rest." : Team ? "Every shift in this pay run is decided." : "Nothing is rostered in these weeks.");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (!Team)
                {
                    builder.OpenElement(162, "div");
                    builder.AddAttribute(163, "class", "avl-edge");
                    builder.OpenElement(164, "button");
                    builder.AddAttribute(165, "type", "button");
                    builder.AddAttribute(166, "class", "tlink");
                    builder.AddAttribute(167, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExtendAsync(1)));
                    builder.AddContent(168, "Show the week after");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();

                // The side pane shows a loading state from the click until LoadDetailAsync fills
                // _detail.
                if (SideDetail)
                {
                    builder.OpenElement(169, "div");
                    builder.AddAttribute(170, "class", "card avl-detail");
                    builder.AddElementReferenceCapture(171, e => _side = e);
                    if (_detail is { } detail)
                    {
                        // The title is built once and used both in the heading and in the record
                        // id label.
                        var title = TimelineList.Title(detail.Card, Kind(detail.Card)?.Name, Client);
                        builder.OpenElement(172, "div");
                        builder.AddAttribute(173, "class", "avl-dh");
                        builder.OpenElement(174, "h2");
                        builder.AddAttribute(175, "class", "avl-dt");
                        builder.AddAttribute(176, "tabindex", "-1");
                        builder.OpenElement(177, "b");
                        builder.AddContent(178, title);
                        builder.CloseElement();
                        builder.OpenElement(179, "span");
                        builder.AddAttribute(180, "class", "k");
                        builder.AddContent(181, detail.Card.Start.ToString("ddd d MMM", RosterView.En));
                        builder.AddMarkupContent(182, " · ");
                        builder.AddContent(183, RosterView.Span(detail.Card.Start, detail.Card.End));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenComponent<DsRecordId>(184);
                        builder.AddComponentParameter(185, "Kind", "Shift");
                        builder.AddComponentParameter(186, "Id", detail.Card.ShiftId);
                        builder.AddComponentParameter(187, "Label", FeedbackBugForm.ShiftLabel(title, detail.Card.Start, detail.Card.End));
                        builder.CloseComponent();
                        builder.AddMarkupContent(188, "<span style=\"flex:1\"></span>");
                        builder.OpenElement(189, "button");
                        builder.AddAttribute(190, "type", "button");
                        builder.AddAttribute(191, "class", "avl-x");
                        builder.AddAttribute(192, "aria-label", "Close the shift");
                        builder.AddAttribute(193, "title", "Close the shift");
                        builder.AddAttribute(194, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDetail));
                        builder.AddMarkupContent(195, "✕");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(196, "div");
                        builder.AddAttribute(197, "class", "avl-dslot");
                        builder.OpenComponent<VisitDetailBody>(198);
                        builder.AddComponentParameter(199, "Detail", detail);
                        builder.AddComponentParameter(200, "Centre", Centre);
                        // The detail body reports a decision, a request to re-read and a shift
                        // that no longer exists through DecidedAsync, RereadDetailAsync and
                        // DetailGoneAsync.
                        builder.AddComponentParameter(201, "OnChanged", EventCallback.Factory.Create<ApptShiftDetailDto>(this, DecidedAsync));
                        builder.AddComponentParameter(202, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, OnSlide));
                        builder.AddComponentParameter(203, "OnReread", EventCallback.Factory.Create(this, RereadDetailAsync));
                        builder.AddComponentParameter(204, "OnGone", EventCallback.Factory.Create(this, DetailGoneAsync));
                        builder.CloseComponent();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenComponent<DsStateLoading>(205);
                        builder.AddComponentParameter(206, "Label", "Loading the shift");
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        // The bar text comes from BarText: the undo message after an approval, otherwise the count
        // and paid hours of the picked rows.
        if (BarText is { } bar)
        {
            builder.OpenElement(207, "div");
            builder.AddAttribute(208, "class", "avl-bar");
            builder.AddAttribute(209, "role", "status");
            builder.OpenElement(210, "span");
            builder.AddContent(211, bar);
            builder.CloseElement();
            if (_undo is { } undo)
            {
                // When every approved shift was late the undo list is empty, so the bar shows the
                // message with no Undo button.
                if (undo.Ids.Count > 0)
                {
                    builder.OpenElement(212, "button");
                    builder.AddAttribute(213, "type", "button");
                    builder.AddAttribute(214, "class", "avl-btn");
                    builder.AddAttribute(215, "disabled", _busy || Kept.Updating);
                    builder.AddAttribute(216, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
                    builder.AddContent(217, "Undo");
                    builder.CloseElement();
                }
            }
            else
            {
                builder.OpenElement(218, "button");
                builder.AddAttribute(219, "type", "button");
                builder.AddAttribute(220, "class", "avl-btn");
                builder.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _picked.Clear()));
                builder.AddContent(222, "Clear");
                builder.CloseElement();
                builder.OpenElement(223, "button");
                builder.AddAttribute(224, "type", "button");
                builder.AddAttribute(225, "class", "avl-btn");
                builder.AddAttribute(226, "data-t", "fill");
                builder.AddAttribute(227, "disabled", _busy || Kept.Updating);
                // Bulk approval passes no row key, so focus afterwards is not tied to one row.
                builder.AddAttribute(228, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApproveAsync(Picked, null)));
                builder.AddContent(229, "Approve ");
                builder.AddContent(230, Picked.Count);
                builder.AddContent(231, " as suggested");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        if (_problem is { } problem)
        {
            builder.OpenElement(232, "div");
            builder.AddAttribute(233, "class", "avl-problem");
            builder.AddAttribute(234, "role", "alert");
            builder.AddContent(235, problem);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    public async ValueTask DisposeAsync()
    {
        // Marked gone before any await so a render pass still running sees it and releases what it
        // attached. The freshness source and undo timer stop here too.
        _gone = true;
        _freshnessSource?.Dispose();
        _undoTimer?.Cancel();
        // JavaScript teardown can fail when the connection is already closed; those errors are
        // ignored so the .NET reference is still released below.
        try
        {
            if (_widthWatch is not null) await _widthWatch.InvokeVoidAsync("dispose");
            if (_listApi is not null) { await _listApi.InvokeVoidAsync("dispose"); await _listApi.DisposeAsync(); }
            if (_railApi is not null) { await _railApi.InvokeVoidAsync("dispose"); await _railApi.DisposeAsync(); }
            if (_js is not null) await _js.DisposeAsync();
            if (_tl is not null) await _tl.DisposeAsync();
        }
        catch (JSDisconnectedException) { }
        catch (ObjectDisposedException) { }
        catch (JSException) { }
        _self?.Dispose();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Registered once, on the first parameter pass that has a tracker. Its callback reloads
        // and then re-renders through InvokeAsync, because the tracker may call it from outside
        // the renderer.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // A different worker or client resets picks, undo, the open detail and the last reported
        // day, since none of them apply to the new subject.
        if (_subject != Subject)
        {
            var first = _subject is null;
            _subject = Subject;
            _picked.Clear();
            _undo = null;
            CloseDetail();
            _reported = null;
            // Switching between people while a timeline is already drawn recentres the window on
            // the anchor. For example, an anchor of 20 March gives 11 March to 24 March; the list
            // is reloaded and scrolled to the anchor. The first load and team mode take the paths
            // below.
            if (!first && !Team && _list is not null)
            {
                var anchor = (Anchor ?? Centre.Now).Date;
                _lo = anchor.AddDays(-9);
                _hi = anchor.AddDays(4);
                _anchorSeen = anchor;
                _scrollPending = true;
                _version = Version;
                await LoadAsync();
                return;
            }
        }

        if (Team)
        {
            // Team mode reloads only when Version or the team set changed, so unrelated parameter
            // passes cost no read.
            if (_version == Version && _teamsSeen == TeamsKey) return;
            // Rail picks belong to the old team set, so they are cleared when it changes, but not
            // on the first load.
            if (_teamsSeen is not null && _teamsSeen != TeamsKey) _who.Clear();
            _version = Version;
            _teamsSeen = TeamsKey;
            await LoadAsync();
            return;
        }

        var anchored = (Anchor ?? Centre.Now).Date;
        // The first timeline load sets the window around the anchor; a Version bump reloads the
        // same window without moving it.
        if (_list is null || _version != Version)
        {
            if (_list is null)
            {
                _lo = anchored.AddDays(-9);
                _hi = anchored.AddDays(4);
                _anchorSeen = anchored;
                _scrollPending = true;
            }
            _version = Version;
            await LoadAsync();
        }
        else if (anchored != _anchorSeen)
        {
            _anchorSeen = anchored;
            if (anchored == _reported) return;
            if (anchored < _lo || anchored > _hi)
            {
                _lo = anchored.AddDays(-9);
                _hi = anchored.AddDays(4);
                await LoadAsync();
            }
            _scrollPending = true;
        }
    }

    /// <summary>
    /// True exactly when the scroll list was drawn, which the list helper needs to attach to.
    /// </summary>
    private bool BodyDrawn => _list is not null && _failure is null && !_absent;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // If a pass is already awaiting JavaScript, this render only asks for another pass. The
        // running one loops until no further render asked, or the component is gone.
        if (_afterRunning) { _afterAgain = true; return; } _afterRunning = true;
        try { do { _afterAgain = false; await AfterRenderPassAsync(); } while (_afterAgain && !_gone); }
        finally { _afterRunning = false; }
    }
    /// <summary>
    /// Order matters: the width watcher comes first, then the list helper, then the rail, then
    /// scroll position, then focus, because each later step needs the earlier helpers attached.
    /// </summary>
    private async Task AfterRenderPassAsync()
    {
        try
        {
            // The width watcher is started once, after the first list arrives; it calls Wide with
            // the result of comparing the width against WideAt.
            if (_list is not null && _js is null)
            {
                _js = await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster.js");
                _self ??= DotNetObjectReference.Create(this);
                _widthWatch = await _js.InvokeAsync<IJSObjectReference>("watchWidth", _root, _self, WideAt);
            }
            if (!BodyDrawn) return;
            _tl ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-timeline.js");
            _self ??= DotNetObjectReference.Create(this);
            // The list helper is re-attached whenever the scroll element was drawn afresh, which
            // shows as a new element id; the old helper is disposed first.
            if (_listApi is null || _scrollId != _scroll.Id)
            {
                if (_listApi is not null) { await _listApi.InvokeVoidAsync("dispose"); await _listApi.DisposeAsync(); }
                _listApi = await _tl.InvokeAsync<IJSObjectReference>("attachList",
                    _scroll, _self, !Team);
                _scrollId = _scroll.Id;
            }
            // Dispose may have run during the awaits above; the helper just attached is then
            // disposed here instead of being left behind.
            if (_gone)
            {
                var late = _listApi; if (late is not null) { _listApi = null; await late.InvokeVoidAsync("dispose"); await late.DisposeAsync(); }
                return;
            }
            if (_listApi is null) return;
            await RailAsync();
            // A kept height from ExtendAsync wins over a pending scroll to the anchor, so adding a
            // week above does not jump the view.
            if (_keepFrom is { } top)
            {
                _keepFrom = null;
                await _listApi.InvokeVoidAsync("keep", top);
            }
            else if (_scrollPending && !Team)
            {
                _scrollPending = false;
                await _listApi.InvokeVoidAsync("toDay", (Anchor ?? Centre.Now).Date.ToString("yyyy-MM-dd"));
            }
            // Focus moves wait for this pass because the element they target is only drawn by the
            // render that came before it.
            if (_focusSide)
            {
                _focusSide = false;
                if (SideDetail && _detail is not null) await _tl!.InvokeVoidAsync("focusIn", _side, ".avl-dt");
            }
            if (_focusRow is { } focus)
            {
                _focusRow = null;
                await _listApi.InvokeVoidAsync("focusRow", focus.Key, focus.Order);
            }
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// Runs before handing a worker or client to the parent; any interop failure is ignored so the
    /// hand-off still happens.
    /// </summary>
    private async Task ArmFocusAsync() { try { _tl ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-timeline.js"); await _tl.InvokeVoidAsync("armFocus"); } catch (JSException) { } catch (JSDisconnectedException) { } catch (InvalidOperationException) { } }

    /// <summary>
    /// Attaches the rail helper when the rail is drawn on a new element, and disposes it when the
    /// rail is hidden, for example while the side pane is open.
    /// </summary>
    private async Task RailAsync()
    {
        if (ShowRail && (_railApi is null || _railId != _rail.Id))
        {
            if (_railApi is not null) { await _railApi.InvokeVoidAsync("dispose"); await _railApi.DisposeAsync(); }
            _railApi = await _tl!.InvokeAsync<IJSObjectReference>("attachRail", _rail); _railId = _rail.Id;
        }
        else if (!ShowRail && _railApi is not null)
        {
            await _railApi.InvokeVoidAsync("dispose"); await _railApi.DisposeAsync(); _railApi = null; _railId = null;
        }
    }

    /// <summary>
    /// Called by the width watcher and run on the renderer through InvokeAsync. Narrowing with a
    /// shift open closes the side pane and reopens the same shift as a slide.
    /// </summary>
    [JSInvokable]
    public Task Wide(bool wide) => InvokeAsync(async () =>
    {
        _wide = wide;
        if (!wide && _cur is { } key) { CloseDetail(); await OpenAsync(key); }
        StateHasChanged();
    });

    /// <summary>
    /// The narrow-screen way to show a shift: the parent receives a slide request for the key, with
    /// the client id when there is one.
    /// </summary>
    private Task OpenAsync(string key) =>
        OnSlide.InvokeAsync(new VisitSlide(key, ClientId, VisitStart.None, null));

    /// <summary>
    /// Called by the list helper with a yyyy-MM-dd day and an edge value. A day that parses and
    /// differs from the last report is passed up through OnAnchor. A non-zero edge grows the window
    /// in that direction unless a write or extension is running.
    /// </summary>
    [JSInvokable]
    public Task Scrolled(string day, int edge) => InvokeAsync(async () =>
    {
        if (DateTime.TryParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
        {
            if (d != _reported)
            {
                _reported = d;
                // Recording the day as seen stops OnParametersSetAsync from scrolling back to it
                // when the parent echoes it as Anchor.
                _anchorSeen = d;
                await OnAnchor.InvokeAsync(d);
            }
        }
        if (edge != 0 && !_busy) await ExtendAsync(edge);
    });

    /// <summary>
    /// The usual reload: the list and, when a shift is open, its detail.
    /// </summary>
    private Task LoadAsync() => LoadListAsync(true);

    /// <summary>
    /// Reads the list for the current mode and applies it only if it is still the latest read. A
    /// 404 in timeline mode marks the subject absent; any other error becomes _failure.
    /// </summary>
    private async Task LoadListAsync(bool withDetail)
    {
        var seq = ++_seq;
        _failure = null;
        try
        {
            // Every input is copied before the first await, so the cache key and the read always
            // describe the same scope even if parameters change meanwhile.
            var everyone = ReadsEveryone;
            var team = Team;
            var teams = everyone ? null : TeamIds;
            var handedClient = ClientId;
            var handedWorker = WorkerId;
            var lo = _lo;
            var hi = _hi;
            var today = Centre.Now.Date;
            // The key covers the mode, team set (empty when reading everyone), client, worker,
            // window and today's date, so a change in any of them is a separate kept read.
            string key = Services.KeptScreens.Key("roster.variance", team, everyone ? "" : TeamsKey, handedClient, handedWorker, lo.ToString("yyyyMMdd"), hi.ToString("yyyyMMdd"), today.ToString("yyyyMMdd"));

            await Kept.RunAsync<VarianceRead>(key,
                async () =>
                {
                    // The worker read starts before the list read is awaited, so the two calls run
                    // at the same time.
                    var workersRead = team ? Api.GetReviewWorkersAsync(TeamIds) : null;
                    ApptReviewListDto list;
                    // Team reads pass today as both bounds and the team filter (null when reading
                    // everyone); timeline reads use the window.
                    if (team)
                        list = await Api.GetReviewListAsync(null, today, today, teams);
                    else if (handedClient is { } client)
                        list = await Api.GetApptClientListAsync(client, lo, hi);
                    else
                        list = await Api.GetReviewListAsync(handedWorker, lo, hi, null);
                    return new VarianceRead(list, workersRead is null ? null : await workersRead);
                },
                async read =>
                {
                    // A newer read has started since this one, so this result is dropped.
                    if (seq != _seq) return;
                    if (read.Workers is not null) _workers = read.Workers;
                    var list = read.List;
                    _list = list;
                    // Picks whose row vanished or can no longer be approved as suggested are
                    // removed, matching what the checkboxes allow.
                    _picked.RemoveWhere(k => !list.Rows.Any(r => r.Shift.Card.Key == k && r.Suggestion is not null && r.Shift.CanDecide));
                    _absent = false;
                    if (Team && _approvals is { } approvals)
                    {
                        // The panel is refreshed on every team read after the first; the refresh
                        // is started and not awaited.
                        if (_listReads++ > 0) approvals.RefreshAsync();
                    }
                    _freshnessSource?.Loaded();

                    // A shift open in the side pane is re-read too, so its detail matches the
                    // refreshed list.
                    if (withDetail && _cur is { } current) await LoadDetailAsync(current);
                }, () => StateHasChanged(), null);
        }
        catch (ApiException outOfScope) when (outOfScope.StatusCode is System.Net.HttpStatusCode.NotFound && !Team) { if (seq == _seq) _absent = true; }
        catch (Exception e) { if (seq == _seq) _failure = e.ToUserMessage(); }
    }

    /// <summary>
    /// Adds a week to one end of the timeline window and caps the span at 63 days by pulling in the
    /// other end. For example, a 60-day window extended backwards becomes 67 days, so _hi moves to
    /// _lo plus 63.
    /// </summary>
    private async Task ExtendAsync(int dir)
    {
        if (Team || _busy) return;
        if (dir < 0)
        {
            _lo = _lo.AddDays(-7);
            if ((_hi - _lo).Days > 63) _hi = _lo.AddDays(63);
            // The height before the prepend is recorded so the render pass can keep the visible
            // rows in place; if the measure fails no position is kept.
            try { _keepFrom = _listApi is null ? null : await _listApi.InvokeAsync<double>("height"); }
            catch (JSDisconnectedException) { }
            catch (JSException) { _keepFrom = null; }
        }
        else
        {
            _hi = _hi.AddDays(7);
            if ((_hi - _lo).Days > 63) _lo = _hi.AddDays(-63);
        }
        // Busy during the reload so Scrolled does not start another extension and the write
        // buttons stay disabled.
        _busy = true;
        try { await LoadAsync(); }
        finally { _busy = false; }
        StateHasChanged();
    }

    private async Task PickWorkerAsync(int id) { await ArmFocusAsync(); await OnWorker.InvokeAsync(id); }

    private async Task PickClientAsync(int id) { await ArmFocusAsync(); await OnClient.InvokeAsync(id); }

    /// <summary>
    /// Changing status also drops picks, for the same reason as toggling an exception.
    /// </summary>
    private void SetStatus(string key) { _status = key; _picked.Clear(); }

    private Task ShowTeamAsync() => SetWhoAsync([]);

    private Task OnlyAsync(int id) => SetWhoAsync([id]);

    /// <summary>
    /// Ticking a picked worker removes them and ticking anyone else adds them; the new set goes
    /// through SetWhoAsync.
    /// </summary>
    private Task TickAsync(int id) =>
        SetWhoAsync(_who.Contains(id) ? _who.Where(x => x != id).ToList() : _who.Append(id).ToList());

    /// <summary>
    /// Replaces the rail picks and clears picks and undo. The list is read again only when the need
    /// to read outside the team changes. For example, with team workers {4, 7}, ticking 9 switches
    /// to an everyone read, while ticking 7 only filters locally.
    /// </summary>
    private async Task SetWhoAsync(IEnumerable<int> ids)
    {
        var wasEveryone = ReadsEveryone;
        var next = ids.ToList();
        _who.Clear();
        _who.UnionWith(next);
        _picked.Clear();
        _undo = null;
        if (ReadsEveryone != wasEveryone) await LoadAsync();
    }

    /// <summary>
    /// While the list holds everyone's rows, a row counts as team only if its worker is a team
    /// worker; otherwise every loaded row is already the team's.
    /// </summary>
    private bool InTeam(ApptReviewRowDto r) => !ReadsEveryone || TeamWorkerIds.Contains(WorkerOf(r));

    /// <summary>
    /// Rail rows take team rows plus rows of anyone picked from outside the team, after the status
    /// and exception filters. They are counted per worker and sorted by count, most first, then by
    /// name.
    /// </summary>
    private IReadOnlyList<ReviewWhoRail.WhoRow> WhoRows => Rows
        .Where(r => (InTeam(r) || _who.Contains(WorkerOf(r))) && ReviewList.Shows(r, Status) && FxShows(r))
        .GroupBy(WorkerOf)
        .Select(g => new ReviewWhoRail.WhoRow(g.Key, WorkerWords(g.First()), g.Count()))
        .OrderByDescending(w => w.Count).ThenBy(w => w.Name)
        .ToList();

    private int TeamShownCount => Rows.Count(r => InTeam(r) && ReviewList.Shows(r, Status) && FxShows(r));

    /// <summary>
    /// With any exception turned on, a row without a type is hidden.
    /// </summary>
    private bool FxShows(ApptReviewRowDto r) => _fx.Count == 0 || (r.Type is { } type && _fx.Contains(type));

    /// <summary>
    /// With picks, only picked workers' rows show; with none, the team's rows show.
    /// </summary>
    private bool WhoShows(ApptReviewRowDto r) => _who.Count != 0 ? _who.Contains(WorkerOf(r)) : InTeam(r);

    /// <summary>
    /// One pick is named from its rows, or from the worker list when the filters leave none, or
    /// with a fallback text; more picks show a count.
    /// </summary>
    private string PaneTitle => _who.Count switch
    {
        0 => ScopeTitle,
        1 => Rows.FirstOrDefault(r => WorkerOf(r) == _who.First()) is { } row
            ? WorkerWords(row)
            : (_workers?.Workers ?? []).FirstOrDefault(w => w.Id == _who.First())?.Name ?? "One staff member",
        var count => count + " staff picked",
    };

    private IReadOnlyList<ApptReviewRowDto> Rows => _list?.Rows ?? [];

    /// <summary>
    /// Timeline mode filters by status alone; team mode also applies the exception and staff
    /// filters.
    /// </summary>
    private IReadOnlyList<ApptReviewRowDto> Shown =>
        Rows.Where(r => ReviewList.Shows(r, Status) && (!Team || FxShows(r) && WhoShows(r))).ToList();

    /// <summary>
    /// Rows that can be approved as suggested: they carry a suggestion and the shift can be
    /// decided. The row checkbox uses the same rule.
    /// </summary>
    private static List<ApptReviewRowDto> Quick(IEnumerable<ApptReviewRowDto> rows) =>
        rows.Where(r => r.Suggestion is not null && r.Shift.CanDecide).ToList();

    /// <summary>
    /// Resolves picked keys against the loaded rows, so a key whose row is gone or lost its
    /// suggestion drops out of the count and the approval.
    /// </summary>
    private List<ApptReviewRowDto> Picked =>
        Rows.Where(r => _picked.Contains(r.Shift.Card.Key) && r.Suggestion is not null).ToList();

    private ApptKindDto? Kind(ApptShiftCardDto c) => Centre.Kinds.FirstOrDefault(k => k.Id == c.KindId);

    /// <summary>
    /// Billable needs a billable kind and at least one client on the shift; an unknown kind counts
    /// as not billable.
    /// </summary>
    private bool Billable(ApptShiftCardDto c) => (Kind(c)?.Billable ?? false) && c.Clients.Count > 0;

    private IReadOnlyList<DsSegmentScope.Segment> StatusSegments => [.. TeamStatuses.Select(s => new DsSegmentScope.Segment(s.Key, s.Label, Rows.Count(r => ReviewList.Shows(r, s.Key) && FxShows(r) && WhoShows(r))))];

    /// <summary>
    /// Exception types in ReviewRules.TypeOrder order, each counted under the current status and
    /// staff filters but not the exception filter itself.
    /// </summary>
    private IEnumerable<(string Type, int Count)> TypeCounts => ReviewRules.TypeOrder.Select(t => (t, Rows.Count(r => r.Type == t && ReviewList.Shows(r, Status) && WhoShows(r)))).Where(x => x.Item2 > 0 || _fx.Contains(x.t));

    /// <summary>
    /// A shift with no worker maps to 0, the id the rail and picks use for open shifts.
    /// </summary>
    private static int WorkerOf(ApptReviewRowDto r) => r.Shift.Card.WorkerId ?? 0;

    private static string WorkerWords(ApptReviewRowDto r) => r.Shift.Card.WorkerId is not null ? r.Shift.Card.WorkerName ?? "" : "Open shift";

    /// <summary>
    /// Both run dates are inclusive, compared on the shift's start date only.
    /// </summary>
    private List<ApptReviewRowDto> StillToCheck(ApptPayRunDto run) => Rows.Where(r => ReviewList.ToCheck(r) && r.Shift.Card.Start.Date >= run.Start && r.Shift.Card.Start.Date <= run.End).ToList();

    private string ListLine
    {
        get
        {
            var shown = Shown;
            // For example, "12 shown · 3 with a suggestion" in team mode; a timeline reads "3 Mar
            // – 16 Mar · 5 to check", with the count left off at zero.
            if (Team) return $"{shown.Count} shown · {Quick(shown).Count} with a suggestion";
            var todo = Rows.Count(ReviewList.ToCheck);

            return _lo.ToString("d MMM", RosterView.En) + " – " + _hi.ToString("d MMM", RosterView.En) + (todo > 0 ? $" · {todo} to check" : "");
        }
    }

    private IEnumerable<(string Label, Action Clear)> Chips
    {
        get
        {
            // Chips exist only while the side pane hides the rail; clearing one starts
            // ShowTeamAsync without awaiting it.
            if (!Team || !SideDetail) yield break;
            if (_who.Count > 0) yield return (PaneTitle, () => _ = ShowTeamAsync());
        }
    }

    /// <summary>
    /// The result of one kept read: the list and, in team mode, the team worker list.
    /// </summary>
    private sealed record VarianceRead(ApptReviewListDto List, ApptReviewWorkersDto? Workers);

    private sealed record Group(string Name, int? WorkerId, DateTime? Day, IReadOnlyList<string> Figures, List<ApptReviewRowDto> Rows);

    private sealed record Block(ApptPayRunDto? Run, List<Group> Groups);

    /// <summary>
    /// Team mode yields a single block with no pay run, grouped by the chosen grouping. A timeline
    /// yields one block per loaded pay run, grouped by day in date order, and skips runs with no
    /// shown rows.
    /// </summary>
    private IEnumerable<Block> Blocks
    {
        get
        {
            var shown = Shown;
            if (Team)
                yield return new(null, ReviewList.TeamGroups(shown, Grouped).Select(rows =>
                {
                    // Exception grouping names each group by the type of its first row, or
                    // "Decided" when that row has no type.
                    if (Grouped == "type") return new Group(rows[0].Type ?? "Decided", null, null, [Figures(rows)], rows);
                    if (Grouped == "day")
                    {
                        var day = rows[0].Shift.Card.Start.Date;
                        return new Group(day.ToString("dddd d MMMM", RosterView.En), null,
                            day, TimelineList.DayFigures(rows, null, day), rows);
                    }
                    return new Group(rows[0].Shift.Card.WorkerName ?? "Staff member", rows[0].Shift.Card.WorkerId ?? 0, null, [Figures(rows)], rows);
                }).ToList());
            else
            {
                // Day records are looked up by date so each day heading can use the day's own
                // figures when the list carries them.
                var days = (_list?.Days ?? []).ToDictionary(d => d.Date.Date);
                foreach (var run in _list?.PayRuns ?? [])
                {
                    var groups = shown.Where(r => r.Shift.Card.Start.Date >= run.Start && r.Shift.Card.Start.Date <= run.End)
                        .GroupBy(r => r.Shift.Card.Start.Date).OrderBy(g => g.Key).Select(g => new Group(g.Key.ToString("dddd d MMMM", RosterView.En), null, g.Key, TimelineList.DayFigures([.. g], days.GetValueOrDefault(g.Key), g.Key), [.. g])).ToList();
                    if (groups.Count > 0) yield return new Block(run, groups);
                }
            }
        }
    }

    /// <summary>The keys in the order the screen shows them, then any shown row not
    /// already placed.</summary>
    private List<string> ScreenOrder
    {
        // Used as a snapshot taken before a write reloads the list, so the next row to check or to
        // focus is found in the order the user last saw.
        get
        {
            var order = Blocks.SelectMany(b => b.Groups).SelectMany(g => g.Rows).Select(r => r.Shift.Card.Key).ToList();
            var seen = order.ToHashSet();
            order.AddRange(Shown.Select(r => r.Shift.Card.Key).Where(seen.Add));
            return order;
        }
    }

    /// <summary>
    /// For example, status "check" with 4 rows, 2 of them quick, gives "4 to check · 2 with a
    /// suggestion"; status "all" with 1 row that still needs checking gives "1 shift · 1 to check".
    /// </summary>
    private string Figures(List<ApptReviewRowDto> rows)
    {
        var late = rows.Count(ReviewList.ToCheck);
        var quick = Quick(rows).Count;
        return rows.Count + (Status == "check" ? " to check" : rows.Count == 1 ? " shift" : " shifts") +
            (late > 0 && Status != "check" ? $" · {late} to check" : "") +
            (quick > 0 ? $" · {quick} with a suggestion" : "");
    }

    /// <summary>
    /// The undo message wins over the selection summary, and no bar shows when neither applies.
    /// </summary>
    private string? BarText => _undo is (_, var approved, var late, _)
        ? ReviewList.ApprovedBar(approved, late)
        : Picked.Count > 0
            ? $"{Picked.Count} selected · {RosterView.HoursText(Picked.Sum(r => r.Suggestion!.PaidHours))} paid"
            : null;

    /// <summary>
    /// Names the export file and title: the team queue, else the first worker name or first client
    /// name found in the rows, else a fallback.
    /// </summary>
    private string ExcelWho
    {
        get
        {
            if (Team) return "team queue";
            if (!Client)
                return Rows.Select(r => r.Shift.Card.WorkerName).FirstOrDefault(n => !string.IsNullOrEmpty(n)) ?? "one staff member";
            return Rows.Select(r => r.Shift.Card.Clients.FirstOrDefault()?.ClientName).FirstOrDefault(n => !string.IsNullOrEmpty(n)) ?? "one client";
        }
    }

    private string ExcelName => Team
        ? $"Variance review {ExcelWho} {Centre.Now:yyyy-MM-dd}"
        : $"Timeline {ExcelWho} {Centre.Now:yyyy-MM-dd}";

    /// <summary>
    /// Builds the workbook synchronously from the shown rows, ordered by start and then worker
    /// name, and wraps it in a finished task for the button.
    /// </summary>
    private Task<byte[]> ExcelAsync()
    {
        var runs = _list?.PayRuns ?? [];
        var rows = Shown.OrderBy(r => r.Shift.Card.Start).ThenBy(r => r.Shift.Card.WorkerName ?? "").ToList();
        IReadOnlyList<GridExportPart<ApptReviewRowDto>> parts =
        [
            XlsxSheet.Column<ApptReviewRowDto>("Date", r => r.Shift.Card.Start.ToString("ddd d MMM yyyy", RosterView.En)),
            XlsxSheet.Column<ApptReviewRowDto>("Rostered start", r => RosterView.Clock(r.Shift.Card.Start)),
            XlsxSheet.Column<ApptReviewRowDto>("Rostered end", r => RosterView.Clock(r.Shift.Card.End)),
            XlsxSheet.Figure<ApptReviewRowDto>("Rostered hours", r => Math.Round((decimal)(r.Shift.Card.End - r.Shift.Card.Start).TotalHours, 2), true),
            XlsxSheet.Column<ApptReviewRowDto>("Staff", r => r.Shift.Card.WorkerName),
            XlsxSheet.Column<ApptReviewRowDto>("Client", r => string.Join(", ", r.Shift.Card.Clients.Select(v => v.ClientName))),
            XlsxSheet.Column<ApptReviewRowDto>("Service type", r => string.Join(", ", r.Shift.Card.Clients.Select(v => v.ServiceType).Where(t => !string.IsNullOrEmpty(t)).Distinct())),
            XlsxSheet.Column<ApptReviewRowDto>("Kind", r => Kind(r.Shift.Card)?.Name ?? r.Type),
            XlsxSheet.Column<ApptReviewRowDto>("Place", r => r.Shift.Card.PlaceName ?? r.Shift.Card.PlaceAddress),
            XlsxSheet.Column<ApptReviewRowDto>("Check-in needed", r => r.Shift.NeedsCheckIn ? "Yes" : "No"),
            XlsxSheet.Column<ApptReviewRowDto>("Checked in", r => ClockOrNull(r.Shift.Attendance?.InAt)),
            XlsxSheet.Column<ApptReviewRowDto>("In, metres away", r => r.Shift.Attendance is { GpsShown: true } a ? a.InMetres : null),
            XlsxSheet.Column<ApptReviewRowDto>("In by GPS", r => r.Shift.Attendance is { GpsShown: true } a ? (a.InGps ? "Yes" : "No") : null),
            XlsxSheet.Column<ApptReviewRowDto>("Checked out", r => ClockOrNull(r.Shift.Attendance?.OutAt)),
            XlsxSheet.Column<ApptReviewRowDto>("Out, metres away", r => r.Shift.Attendance is { GpsShown: true } a ? a.OutMetres : null),
            XlsxSheet.Column<ApptReviewRowDto>("Out by GPS", r => r.Shift.Attendance is { GpsShown: true } a ? (a.OutGps ? "Yes" : "No") : null),
            XlsxSheet.Column<ApptReviewRowDto>("Exceptions", r => string.Join("; ", ShiftRoutines.ExceptionTexts(r.Shift))),
            XlsxSheet.Column<ApptReviewRowDto>("Routines", r => ShiftRoutines.Export(r.Shift.RoutineChecks)),
            XlsxSheet.Column<ApptReviewRowDto>("What happened", r => RosterView.OutcomeWords(r.Shift.Card)),
            XlsxSheet.Column<ApptReviewRowDto>("Staff member said", r =>
                r.Shift.Attendance?.Note is { Length: > 0 } note ? note
                : r.Shift.Attendance?.EarlyReason is { Length: > 0 } reason ? AttendanceFlow.ReviewerWords(reason)
                : null),
            XlsxSheet.Column<ApptReviewRowDto>("Suggested", r => r.Suggestion?.Label),
            XlsxSheet.Figure<ApptReviewRowDto>("Suggested paid hours", r => r.Suggestion is { } s ? Math.Round((decimal)s.PaidHours, 2) : null, true),
            XlsxSheet.Column<ApptReviewRowDto>("Decision", r => ReviewList.DecisionOf(r, Billable(r.Shift.Card), Centre.Now).Words),
            XlsxSheet.Column<ApptReviewRowDto>("Decision detail", r => ReviewList.DecisionOf(r, Billable(r.Shift.Card), Centre.Now).Line),
            XlsxSheet.Column<ApptReviewRowDto>("Drove in from", r => r.LegFrom),
            XlsxSheet.Figure<ApptReviewRowDto>("Drive km", r => r.LegIn?.Km, true),
            XlsxSheet.Column<ApptReviewRowDto>("Drive minutes", r => r.LegIn?.DriveMinutes),
            XlsxSheet.Column<ApptReviewRowDto>("Paid travel minutes", r => r.LegIn?.PaidTravelMinutes),
            XlsxSheet.Column<ApptReviewRowDto>("Gap before, minutes", r => r.GapMinutes),
            XlsxSheet.Column<ApptReviewRowDto>("Gap too short", r => r.GapWarn ? "Yes" : "No"),
            XlsxSheet.Figure<ApptReviewRowDto>("Km paid", r => r.KmPaid, true),
            XlsxSheet.Column<ApptReviewRowDto>("Pay run", r => ReviewList.RunOf(runs, r.Shift.Card.Start)?.Label),
            XlsxSheet.Column<ApptReviewRowDto>("State", r => RosterView.StateWords(r.Shift.Card, r.Shift.Card.End < Centre.Now)),
            XlsxSheet.Column<ApptReviewRowDto>("Pay period closed", r => r.Shift.Locked ? "Yes" : "No"),
            XlsxSheet.Column<ApptReviewRowDto>("Shift id", r => r.Shift.Card.ShiftId),
        ];
        // Client exports leave out the travel and gap columns, matched on their labels.
        if (Client) parts = parts.Where(c => !JourneyColumns.Contains(c.Label)).ToList();
        return Task.FromResult(XlsxSheet.Build(
            Team ? "Variance review · everyone in your teams" : "Timeline · " + ExcelWho,
            ListLine,
            Team ? "Variance review" : "Timeline",
            parts,
            rows));
    }

    internal static string? ClockOrNull(DateTime? t) => t is { } at ? RosterView.Clock(at) : null;

    /// <summary>
    /// Draws one shift row. The row click selects or opens the shift, while the checkbox, routine
    /// list and action button stop the click from reaching the row.
    /// </summary>
    private RenderFragment Row(ApptReviewRowDto r) => builder =>
    {
        var card = r.Shift.Card;
        var key = card.Key;
        // Worker names are left out of the cells only in team mode when not grouped by staff,
        // since a staff group already names the worker.
        var cells = TimelineList.CellsOf(r, Team, Team && Grouped != "staff", Kind(card)?.Name, Centre.Now,
            ReviewList.RunOf(_list?.PayRuns ?? [], card.Start), Client);
        var dec = ReviewList.DecisionOf(r, Billable(card), Centre.Now);
        var decidable = r.Suggestion is not null && r.Shift.CanDecide;
        var picked = _picked.Contains(key);
        var day = card.Start.ToString("ddd d MMM", RosterView.En);
        var pay = r.Shift.PayLine;
        IEnumerable<string> payWords = pay is null
            ? Array.Empty<string>()
            : new List<string> { PayLineWords.Summary(pay) }.Concat(pay.KmFlags.Select(f => "Check: " + f));
        // Everything the row shows, joined with commas and empty parts skipped, becomes the open
        // button's accessible label.
        var spoken = string.Join(", ", new[]
            {
                cells.Title, day + " " + RosterView.Span(card.Start, card.End), cells.Exception,
                ShiftRoutines.Line(r.Shift.RoutineChecks), cells.In, cells.Out, dec.Words, dec.Line,
            }
            .Concat(payWords).Where(x => !string.IsNullOrEmpty(x)));

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "avl-g avl-row");
        builder.AddAttribute(2, "data-sel", On(picked));
        builder.AddAttribute(3, "data-cur", On(_cur == key));
        // A row is dimmed when its decision tone is muted and it does not need checking.
        builder.AddAttribute(4, "data-dim", On(dec.Tone == "muted" && !ReviewList.ToCheck(r)));
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAsync(key)));

        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "avl-open");
        builder.AddAttribute(9, "data-key", key);
        builder.AddAttribute(10, "aria-label", spoken);
        builder.AddAttribute(11, "aria-current", _cur == key ? "true" : null);

        builder.OpenElement(12, "span");
        builder.OpenElement(13, "b");
        builder.AddContent(14, cells.When);
        builder.CloseElement();
        builder.OpenElement(15, "span");
        builder.AddAttribute(16, "class", "s");
        builder.AddContent(17, cells.Rostered);
        builder.CloseElement();
        if (cells.Age is { } age)
        {
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "s");
            builder.AddAttribute(20, "data-m", "1");
            builder.AddContent(21, age);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(22, "span");
        builder.AddAttribute(23, "class", "c");
        builder.OpenElement(24, "b");
        builder.AddContent(25, cells.Title);
        builder.CloseElement();
        builder.OpenElement(26, "span");
        builder.AddAttribute(27, "class", "s");
        builder.AddContent(28, cells.Kind);
        builder.CloseElement();
        if (cells.Exception is { } exception)
        {
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "class", "x");
            builder.AddAttribute(31, "data-n", On(cells.ExceptionNoted));
            builder.AddContent(32, exception);
            builder.CloseElement();
        }
        if (cells.Said is { } said)
        {
            builder.OpenElement(33, "q");
            builder.AddContent(34, said);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(35, "span");
        if (cells.In.Length > 0)
        {
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "s");
            builder.AddAttribute(38, "data-w", On(cells.InWarn));
            builder.AddContent(39, cells.In);
            builder.CloseElement();
        }
        if (cells.Out is { } outText)
        {
            builder.OpenElement(40, "span");
            builder.AddAttribute(41, "class", "s");
            builder.AddAttribute(42, "data-w", On(cells.OutWarn));
            builder.AddContent(43, outText);
            builder.CloseElement();
        }
        if (cells.Leg is { } leg)
        {
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "s tl");
            builder.AddContent(46, leg);
            builder.CloseElement();
        }
        if (cells.Gap is { } gap)
        {
            builder.OpenElement(47, "span");
            builder.AddAttribute(48, "class", "s");
            builder.AddAttribute(49, "data-w", On(cells.GapWarn));
            builder.AddContent(50, gap);
            builder.CloseElement();
        }
        if (cells.Km is { } km)
        {
            builder.OpenElement(51, "span");
            builder.AddAttribute(52, "class", "s");
            builder.AddAttribute(53, "data-m", On(cells.KmMuted));
            builder.AddContent(54, km);
            builder.CloseElement();
        }
        foreach (var flag in pay?.KmFlags ?? [])
        {
            builder.OpenElement(55, "span");
            builder.AddAttribute(56, "class", "s");
            builder.AddAttribute(57, "data-w", "1");
            builder.AddContent(58, "▲ Check: " + flag);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        if (r.Shift.RoutineChecks.Count > 0)
        {
            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "avl-rtn");
            builder.AddEventStopPropagationAttribute(61, "onclick", true);
            builder.OpenComponent<ShiftRoutineList>(62);
            builder.AddComponentParameter(63, "Checks", (IReadOnlyCollection<ApptShiftRoutineDto>)r.Shift.RoutineChecks);
            builder.CloseComponent();
            builder.CloseElement();
        }

        builder.OpenElement(64, "span");
        builder.AddAttribute(65, "class", "avl-cb");
        builder.AddEventStopPropagationAttribute(66, "onclick", true);
        builder.OpenElement(67, "input");
        builder.AddAttribute(68, "type", "checkbox");
        builder.AddAttribute(69, "checked", picked);
        // The checkbox follows the same rule as Quick and is also off while the kept read is
        // updating.
        builder.AddAttribute(70, "disabled", !decidable || Kept.Updating);
        builder.AddAttribute(71, "aria-label", "Select " + cells.Title + " " + day);
        builder.AddAttribute(72, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Toggle(key)));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(73, "span");
        builder.AddAttribute(74, "class", "dc");
        builder.OpenElement(75, "span");
        builder.AddAttribute(76, "class", "q");
        builder.AddAttribute(77, "data-t", dec.Tone);
        builder.AddContent(78, dec.Words);
        builder.CloseElement();
        if (dec.Line is { } decLine)
        {
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "s");
            builder.AddContent(81, decLine);
            builder.CloseElement();
        }
        if (pay is not null)
        {
            builder.OpenElement(82, "span");
            builder.AddAttribute(83, "class", "s");
            builder.AddAttribute(84, "data-w", On(PayLineWords.CodeWrong(pay)));
            builder.AddContent(85, PayLineWords.Summary(pay));
            builder.CloseElement();
        }
        // The action button follows the decision: Approve is accented, and Change or Open is
        // plain.
        if (dec.Act != ReviewList.Act.None)
        {
            builder.OpenElement(86, "button");
            builder.AddAttribute(87, "type", "button");
            builder.AddAttribute(88, "class", "avl-btn");
            builder.AddAttribute(89, "data-t", dec.Act == ReviewList.Act.Approve ? "accent" : "");
            builder.AddAttribute(90, "disabled", _busy || Kept.Updating);
            builder.AddEventStopPropagationAttribute(91, "onclick", true);
            builder.AddAttribute(92, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActAsync(r, dec.Act)));
            builder.AddContent(93, ActWords(dec.Act));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Act.None never reaches here because no button is drawn for it; every other value not named
    /// reads "Open".
    /// </summary>
    private static string ActWords(ReviewList.Act act) => act switch
    {
        ReviewList.Act.Approve => "Approve",
        ReviewList.Act.Change => "Change",
        _ => "Open",
    };

    private void Toggle(string key)
    {
        if (!_picked.Remove(key)) _picked.Add(key);
        // A new pick hides the undo message so the bar shows the selection again.
        _undo = null;
    }

    private async Task ActAsync(ApptReviewRowDto r, ReviewList.Act act)
    {
        switch (act)
        {
            case ReviewList.Act.Approve:
                // A single approval passes the row's key so focus moves on from this row
                // afterwards.
                await ApproveAsync([r], r.Shift.Card.Key);
                break;
            case ReviewList.Act.Change:
                await ChangeAsync(r);
                break;
            default:
                await SelectAsync(r.Shift.Card.Key);
                break;
        }
    }

    /// <summary>
    /// Focus goes to the next rows in screen order and then back up through the earlier ones. For
    /// example, order [a, b, c, d] with key c gives [d, b, a]; a key not in the order gives an
    /// empty list.
    /// </summary>
    private void FocusRowAfter(string? key, IReadOnlyList<string> order)
    {
        var at = key is null ? -1 : order.ToList().IndexOf(key);
        var after = at < 0 ? new List<string>() : order.Skip(at + 1).Concat(order.Take(at).Reverse()).ToList();
        _focusRow = (key, after);
    }

    private async Task SelectAsync(string key)
    {
        // A narrow screen opens the shift as a slide; a wide one toggles the side pane, so
        // clicking the open row closes it.
        if (!_wide) { await OpenAsync(key); return; }
        if (_cur == key) { CloseDetail(); return; }
        _cur = key;
        // Clearing the old detail makes the pane show its loading state until the new shift
        // arrives.
        _detail = null;
        await LoadDetailAsync(key);
    }

    private async Task LoadDetailAsync(string key)
    {
        try
        {
            var detail = await Api.GetApptShiftAsync(key, ClientId);
            // The answer is dropped if the user moved to another shift meanwhile.
            if (_cur == key) _detail = detail;
        }
        catch (Exception e)
        {
            // A failed read shows the error and closes the pane by clearing the open key.
            _problem = e.ToUserMessage();
            _cur = null;
        }
    }

    private void CloseDetail()
    {
        _cur = null;
        _detail = null;
    }

    private async Task RereadDetailAsync()
    {
        // The loaded detail's key is preferred over the open key when both exist.
        var key = _detail?.Card.Key ?? _cur;
        if (key is null) return;
        _cur = key;
        await LoadDetailAsync(key);
    }

    /// <summary>
    /// The shift no longer exists, so the pane closes, the list reloads and the parent is told.
    /// </summary>
    private async Task DetailGoneAsync()
    {
        CloseDetail();
        await LoadAsync();
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Handles a decision made in the detail body. The shift stays open when the list is not on
    /// "check", the shift still awaits review, or DetailReview.MovesOn says not to move on.
    /// Otherwise the list reloads and the next shift to check after the decided one, in the earlier
    /// screen order, opens.
    /// </summary>
    private async Task DecidedAsync(ApptShiftDetailDto fresh)
    {
        var order = ScreenOrder;
        var was = _cur ?? fresh.Card.Key;
        // The open key is rewritten as "s" and the shift id, the same form UndoAsync uses for
        // focus.
        _cur = "s" + fresh.Card.ShiftId;
        if (Status != "check" || fresh.Card.AwaitsReview || !DetailReview.MovesOn(_detail, fresh))
        {
            _detail = fresh;
            _focusSide = true;
            StateHasChanged();
            // The fresh detail is rendered before the reload starts, so the pane updates without
            // waiting for the list.
            await Task.Yield();
            await LoadAsync();
            await OnChanged.InvokeAsync();
            return;
        }
        var decided = _cur;
        // The detail is re-read with the list only on a narrow screen; on a wide one the next
        // shift's detail replaces it below.
        await LoadListAsync(!_wide);
        await OnChanged.InvokeAsync();
        var next = ReviewList.NextToCheck(order, was, Shown.Where(ReviewList.ToCheck).Select(r => r.Shift.Card.Key));
        if (next is not null && !_wide)
        {
            // On a narrow screen SelectAsync opens the next shift as a slide.
            await SelectAsync(next);
            _focusSide = true;
            return;
        }
        ApptShiftDetailDto? nextDetail = null;
        if (next is not null)
        {
            try { nextDetail = await Api.GetApptShiftAsync(next, ClientId); }
            catch (Exception e) { _problem = e.ToUserMessage(); }
        }
        // The user opened another shift while the next one was being read, so their choice is
        // kept.
        if (_cur != decided) return;
        if (nextDetail is null)
        {
            // With nothing left to check, the pane closes and focus goes to the row after the
            // decided one.
            CloseDetail();
            FocusRowAfter(fresh.Card.Key, order);
        }
        else
        {
            _cur = next;
            _detail = nextDetail;
            _focusSide = true;
        }
    }

    /// <summary>
    /// Reopens a decided shift, sending its version. A refusal is shown, and the list reloads if
    /// DetailWrites.IsStale says so; focus then moves on from the row. On success the list reloads,
    /// the parent is told and the reopened shift opens.
    /// </summary>
    private async Task ChangeAsync(ApptReviewRowDto r)
    {
        var key = r.Shift.Card.Key;
        var order = ScreenOrder;
        _busy = true; _problem = null;
        try
        {
            var result = await Api.ReopenVisitAsync(new ApptReopenRequest { Key = key, Version = r.Shift.Card.Version });
            if (result.Problem is { } problem)
            {
                _problem = problem;
                if (DetailWrites.IsStale(problem)) await LoadAsync();
                FocusRowAfter(key, order);
                return;
            }
            if (result.Shift is { } shift)
            {
                await LoadAsync();
                await OnChanged.InvokeAsync();
                // Clearing the open key first stops SelectAsync from treating the reopened key as
                // already open and closing it.
                _cur = null;
                await SelectAsync(shift.Card.Key);
                // When the shift opened in the side pane focus goes there; otherwise, on a narrow
                // screen, focus moves to the next row.
                if (SideDetail) { _focusSide = true; return; }
                FocusRowAfter(shift.Card.Key, order);
            }
        }
        catch (Exception e)
        {
            _problem = e.ToUserMessage();
            FocusRowAfter(key, order);
        }
        finally { _busy = false; }
    }

    /// <summary>
    /// Approves rows as suggested in batches of ApproveBatch distinct keys, sending each key's
    /// version, and adds up the results. Then it clears picks, reloads and offers undo for approved
    /// shifts that were not late. An empty list does nothing.
    /// </summary>
    private async Task ApproveAsync(List<ApptReviewRowDto> rows, string? from = null)
    {
        if (rows.Count == 0) return;
        var order = ScreenOrder;
        _busy = true; _problem = null;
        try
        {
            ApptApproveSuggestedResultDto result = new();
            foreach (var part in rows.DistinctBy(r => r.Shift.Card.Key).Chunk(ApproveBatch))
            {
                var one = await Api.ApproveSuggestedAsync(new() { Keys = [.. part.Select(r => r.Shift.Card.Key)], Versions = part.ToDictionary(r => r.Shift.Card.Key, r => r.Shift.Card.Version) });
                result.Approved.AddRange(one.Approved);
                result.Late.AddRange(one.Late);
                result.Refused.AddRange(one.Refused);
                result.PaidHours += one.PaidHours;
            }
            _picked.Clear();
            // Up to three refusals are shown, then a count; for example, 5 refusals read "r1 · r2
            // · r3 · 2 more".
            if (result.Refused.Count > 0) _problem = string.Join(" · ", result.Refused.Take(3)) + (result.Refused.Count > 3 ? $" · {result.Refused.Count - 3} more" : "");
            await LoadAsync();
            if (result.Approved.Count > 0)
            {
                var ids = result.Approved.Except(result.Late).ToList();
                // Versions come from the reloaded list, keyed by shift id; when the reload failed
                // the map is empty and undo sends no version.
                var was = _failure is null ? Rows.Where(r => r.Shift.Card.ShiftId is int id && ids.Contains(id)).GroupBy(r => r.Shift.Card.ShiftId!.Value).ToDictionary(g => g.Key, g => g.First().Shift.Card.Version) : new Dictionary<int, int>();
                _undo = (ids, result.Approved.Count, result.Late.Count, was);
                StartUndoTimer();
            }
            await OnChanged.InvokeAsync();
        }
        catch (Exception e) { _problem = e.ToUserMessage(); }
        finally { _busy = false; FocusRowAfter(from, order); }
    }

    /// <summary>
    /// Clears the undo offer after 8 seconds. Starting a new timer cancels the previous one, so
    /// only the latest approval's timer clears the offer.
    /// </summary>
    private void StartUndoTimer()
    {
        _undoTimer?.Cancel();
        var cancel = _undoTimer = new CancellationTokenSource();
        _ = Task.Delay(TimeSpan.FromSeconds(8), cancel.Token).ContinueWith(async t =>
        {
            // The continuation runs on the thread pool, so a cancelled delay ends here and a
            // re-render goes through InvokeAsync.
            if (t.IsCanceled) return;
            _undo = null;
            await InvokeAsync(StateHasChanged);
        }, TaskScheduler.Default);
    }

    /// <summary>
    /// Undoes the last approval shift by shift, sending each version from the map or none, and
    /// shows the first refusal. Then it drops the offer, reloads and tells the parent.
    /// </summary>
    private async Task UndoAsync()
    {
        if (_undo is not (var ids, _, _, var was)) return;
        _undoTimer?.Cancel();
        _busy = true; _problem = null;
        try
        {
            List<string> refused = [];
            foreach (var id in ids)
                if (await Api.UndoVisitApprovalAsync(new() { ShiftId = id, Version = was.TryGetValue(id, out var v) ? v : null }) is { Problem: { } p }) refused.Add(p);
            if (refused.Count > 0) _problem = refused.Distinct().First();
            _undo = null;
            await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        catch (Exception e) { _problem = e.ToUserMessage(); }
        finally { _busy = false; _focusRow = (ids.Count > 0 ? "s" + ids[0].ToString(CultureInfo.InvariantCulture) : null, []); }
    }
}

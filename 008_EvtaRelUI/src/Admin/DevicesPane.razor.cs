using Raldalio.Application.DTOs.Access;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Client.People;
using Raldalio.Client.Teams;
using Raldalio.Core.Time;
using EvtaRel.UI.Admin.Workflows;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Sessions: who is signed in and which device they signed in from, one row
/// per <b>person per device</b>.
///
/// <para>A person who signs in on their laptop, on their phone and in a
/// browser is three sessions, so the pane collapses each person's device to
/// the one session that matters there: their <b>open</b> session, else the
/// most recent one refused (<see cref="SessionRow.OnePerDevice"/>).</para>
///
/// <para>The pane re-reads the sessions feed on its own while it is the open
/// tab — that is what the "updated" note means — and a load failure does not
/// stop the poll: the poll only stops when the pane is left.</para>
///
/// <para>Columns, order and sort live in DsDataGrid. This holds only the data,
/// the "online now" flag, the current/revoked split and what the grid calls back into.</para>
/// </summary>
public class DevicesPane : ComponentBase, IDisposable
{
    /// <summary>
    /// How often an open Devices tab re-reads the sessions feed, and what the
    /// <b>updated</b> note means.
    /// </summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(30);

    /// <summary>
    /// The grid opens sorted on the Last seen column, which sorts by LastSeenSort, not by the
    /// displayed text.
    /// </summary>
    private static readonly GridSort _initialSort = new("seen", true);

    /// <summary>
    /// Channel tiles appear in this fixed order; a channel missing from the list has no fixed
    /// place.
    /// </summary>
    private static readonly GridTiles<SessionRow> _tiles = new()
    {
        Column = "channel", Label = "Channel",
        Order = ["Desktop", "Phone", "Web", "Terminal", "Visitor log"]
    };

    /// <summary>Whether the signed-in admin holds a permission — the Sign out button's gate.</summary>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;
    /// <summary>The teams in scope.</summary>
    [Parameter] public IReadOnlyList<string> Scope { get; set; } = Array.Empty<string>();

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    private FreshnessSource? _freshnessSource;

    [Inject] private IConnectionState Connection { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The freshness pill's refresh: the same re-read as a Version bump, then a render from the
    /// renderer's thread.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        // The open record re-reads with the list.
        if (_record is { } open) await ReadRecordAsync(open.UserId, open.FullName);
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Bumped by the host to have the pane re-read the sessions, and the open
    /// access record with them, on the next parameter pass.
    /// </summary>
    [Parameter] public int Version { get; set; }

    /// <summary>The badge's count — the sessions shown, after the filters; null when the load failed.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    /// <summary>Hands a workflow, such as ending a session, to the host.</summary>
    [Parameter] public EventCallback<AdminWorkflow> OnFlow { get; set; }
    /// <summary>Open the person's profile.</summary>
    [Parameter] public EventCallback<int> OnOpenProfile { get; set; }

    /// <summary>Opens the host's <b>Access history</b>.</summary>
    [Parameter] public EventCallback OnOpenHistory { get; set; }

    /// <summary>
    /// False while another admin tab is open. Becoming visible starts the
    /// polling; becoming hidden stops it.
    /// </summary>
    [Parameter] public bool IsVisible { get; set; }

    /// <summary>
    /// The team this workspace is pinned to, if there is one — rendered at
    /// the head of the grid's list menu.
    /// </summary>
    [Parameter] public RenderFragment? TeamMenu { get; set; }

    /// <summary>Whose teams the grid is scoped to — only meaningful while <see cref="TeamMenu"/> is set.</summary>
    [Parameter] public string? TeamLabel { get; set; }

    private List<SessionRow> _all = new();
    /// <summary>The rows shown: the scope's sessions, one per person per device, after the filters.</summary>
    private List<SessionRow> _rows = new();
    /// <summary>
    /// The sessions of people outside the team scope. Empty when no scope is set.
    /// </summary>
    private List<SessionRow> _outside = new();
    private string _note = string.Empty;
    private GridLoading? _loading;
    private string? _failure;
    private bool _onlineOnly;
    private bool _showRevoked;
    private int _onlineNow;
    private int _activeSessions;
    private int _current, _revoked;
    /// <summary>
    /// Starts at -1 so the first parameter pass always counts as a bump, even when the host's
    /// Version is 0.
    /// </summary>
    private int _loadedVersion = -1;
    private IReadOnlyList<string> _appliedScope = Array.Empty<string>();
    private IReadOnlyList<GridColumn<SessionRow>> _columns = Array.Empty<GridColumn<SessionRow>>();

    private IReadOnlyList<GridToggle> Toggles =>
    [
        new GridToggle("Online now only", _onlineOnly, EventCallback.Factory.Create(this, ToggleOnlineOnly), _onlineNow,
            "Called the API in the last five minutes"),
    ];

    private IReadOnlyList<GridToggle> Lifecycle =>
    [
        new GridToggle("Current", !_showRevoked, EventCallback.Factory.Create(this, () => ShowRevoked(false)), _current),
        new GridToggle("Revoked", _showRevoked, EventCallback.Factory.Create(this, () => ShowRevoked(true)), _revoked),
    ];

    private string EmptyTitle =>
        _onlineOnly ? "Nobody is online" : "No sessions";

    private string EmptyNote => _onlineOnly
        ? "No device or desktop has called the API in the last five minutes. Clear the filter to see sessions that are active but idle."
        : "A session appears the first time a registered device calls the API, or the first time the desktop signs in.";

    private string? _recordFailure;

    /// <summary>
    /// Why the sessions did not load, with a retry.
    /// </summary>
    private RenderFragment? FailureContent => _failure is null ? null : b =>
    {
        // The sequence numbers are fixed per position in the source, as Blazor's diff requires; a
        // new element needs a new number, not a reused one.
        b.OpenComponent<DsStateInlineError>(38);
        b.AddComponentParameter(39, "Title", "The sessions did not load");
        b.AddComponentParameter(40, "Message", _failure);
        b.AddAttribute(41, "ChildContent", (RenderFragment)(c =>
        {
            c.OpenElement(42, "button");
            c.AddAttribute(43, "class", "pctl");
            c.AddAttribute(44, "type", "button");
            // The retry is the same LoadAsync the poll uses, so it clears the failure before it
            // reads again.
            c.AddAttribute(45, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, LoadAsync));
            c.AddContent(46, "Try again");
            c.CloseElement();
        }));
        b.CloseComponent();
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An open record takes the pane's whole surface; the grid is not rendered and the return
        // skips it.
        if (_record is { } record)
        {
            builder.OpenComponent<AccessRecord>(0);
            builder.AddComponentParameter(1, "Record", record);
            builder.AddComponentParameter(2, "Holds", Holds);
            builder.AddComponentParameter(3, "Version", Version);
            builder.AddComponentParameter(4, "OnFlow", EventCallback.Factory.Create<AdminWorkflow>(this, OnFlow));
            builder.AddComponentParameter(5, "OnOpenProfile", EventCallback.Factory.Create<int>(this, OnOpenProfile));
            builder.AddComponentParameter(6, "OnOpenHistory", EventCallback.Factory.Create(this, OnOpenHistory));
            builder.AddComponentParameter(7, "OnBack", EventCallback.Factory.Create(this, CloseRecord));
            builder.AddComponentParameter(8, "BackTitle", "Back to sessions");
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "tm-admin");
        // Shown above the grid, so the list stays usable after a record fails to open.
        if (_recordFailure is { } recordFailure)
        {
            builder.OpenComponent<DsStateInlineError>(11);
            builder.AddComponentParameter(12, "Title", "That person's access record did not open");
            builder.AddComponentParameter(13, "Message", recordFailure);
            builder.CloseComponent();
        }
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "tm-gridslot");
        builder.OpenComponent<DsDataGrid<SessionRow>>(16);
        builder.AddComponentParameter(17, "Toolbar", GridToolbar.Full);
        // The key the grid stores its layout and sort under; changing it drops what admins have
        // saved.
        builder.AddComponentParameter(18, "StateKey", "admin.devices");
        builder.AddComponentParameter(19, "TeamMenu", TeamMenu);
        builder.AddComponentParameter(20, "OutsideTeam", (IReadOnlyList<SessionRow>)_outside);
        builder.AddComponentParameter(21, "TeamLabel", TeamLabel);
        builder.AddComponentParameter(22, "Columns", _columns);
        builder.AddComponentParameter(23, "Rows", (IReadOnlyList<SessionRow>)_rows);
        builder.AddComponentParameter(24, "Tiles", _tiles);
        builder.AddComponentParameter(25, "Title", "Sessions");
        // Rows are keyed by session id, so a poll that reorders rows keeps each row's grid state
        // with its session.
        builder.AddComponentParameter(26, "RowKey", new Func<SessionRow, object>(r => r.Id));
        builder.AddComponentParameter(27, "OnRowClick", EventCallback.Factory.Create<SessionRow>(this, OpenRecordAsync));
        builder.AddComponentParameter(28, "SearchPlaceholder", "Search person, device, PC or IP");
        builder.AddComponentParameter(29, "InitialSort", _initialSort);
        builder.AddComponentParameter(30, "Loading", _loading);
        builder.AddComponentParameter(31, "Failure", FailureContent);
        builder.AddComponentParameter(32, "Note", _note);
        builder.AddComponentParameter(33, "CountNoun", new GridCountNoun("session", "sessions"));
        builder.AddComponentParameter(34, "EmptyTitle", EmptyTitle);
        builder.AddComponentParameter(35, "EmptyNote", EmptyNote);
        builder.AddComponentParameter(36, "BarToggles", Toggles);
        builder.AddComponentParameter(37, "BarLifecycle", Lifecycle);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // A bumped version re-reads the sessions and the open record.
        bool reload = _loadedVersion != Version;
        _loadedVersion = Version;

        // Same, not !=: a fresh copy of the same teams is not a move.
        bool scopeMoved = !TeamScopeRules.Same(_appliedScope, Scope);
        _appliedScope = Scope;

        // Only a change of visibility starts or stops the poll, so repeated parameter passes never
        // start a second loop.
        if (IsVisible != _wasVisible)
        {
            _wasVisible = IsVisible;
            if (IsVisible) StartPolling();
            else StopPolling();
        }

        // The open record is re-read before the list, so the record and the grid come from the
        // same refresh.
        if (reload && _record is { } open) await ReadRecordAsync(open.UserId, open.FullName);

        // Loads on a bumped Version, or the first time the pane is visible with nothing read yet
        // (an empty read counts as read). A standing failure does not reload on every parameter
        // pass; only the poll or "Try again" retries it.
        if (reload || (IsVisible && _lastRefresh == default && _failure is null))
            await LoadAsync();
        else if (scopeMoved && _failure is null) ApplyFilter();
    }

    private bool _wasVisible;
    private CancellationTokenSource? _poll;

    private void StartPolling()
    {
        // Cancels any running loop first, so at most one poll is ever live.
        StopPolling();
        // The loop checks its own local token, not _poll, so a loop cancelled by StopPolling ends
        // even after a new one has replaced the field.
        var cts = new CancellationTokenSource();
        _poll = cts;

        // Off the renderer's thread; cancelled with the tab and on disposal.
        _ = Task.Run(async () =>
        {
            try
            {
                while (!cts.IsCancellationRequested)
                {
                    // Waits before the first read: the load on becoming visible comes from
                    // OnParametersSetAsync, so the loop does not read twice at once.
                    await Task.Delay(PollInterval, cts.Token);
                    // Reloads only once the API is reachable.
                    await Connection.WhenReachableAsync(() => InvokeAsync(LoadAsync));
                }
            }
            catch (OperationCanceledException) { }
        }, cts.Token);
    }

    private void StopPolling()
    {
        // Cancel before Dispose, so the loop's pending Delay ends with OperationCanceledException,
        // which is swallowed.
        _poll?.Cancel();
        _poll?.Dispose();
        _poll = null;
    }

    public void Dispose()
    {
        // Ends the poll on disposal, so no reload runs against a pane that has been removed.
        StopPolling();
        _freshnessSource?.Dispose();
    }

    /// <summary>Reloads the sessions.</summary>
    private async Task LoadAsync()
    {
        // The loading state shows only while nothing has loaded yet, so a poll or a retry keeps
        // the old rows on screen instead of blanking the grid.
        if (_all.Count == 0) _loading = new GridLoading("Loading the sessions");
        _failure = null;

        try
        {
            // Taken before the call, so every row's online state and the "updated" stamp are
            // measured against the same instant.
            var now = NzClock.Now;
            var read = await Api.GetAccessMobileSessionsAsync();
            _freshnessSource?.Loaded();
            // The whole list is replaced on each read, so a session gone from the feed drops out
            // here too.
            _all = read.Select(s => SessionRow.From(s, now)).ToList();
            _lastRefresh = now;
            // The badge is the number of sessions shown, after the team
            // filter — so ApplyFilter owns it.
            ApplyFilter();
        }
        catch (Exception ex)
        {
            // On failure _all keeps the previous read, so a later scope or toggle change still
            // filters the old rows.
            _failure = ex.ToUserMessage();
            // Null rather than a count tells the host the badge has no number to show.
            await CountChanged.InvokeAsync(null);
        }
        finally
        {
            _loading = null;
            // In finally so the loading state clears on both paths; the poll reaches here through
            // InvokeAsync, so this runs on the renderer.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Applies the team scope, the current/revoked split and the "online now"
    /// filter to the loaded sessions and recounts the badge and the toggle counts.
    /// </summary>
    private void ApplyFilter()
    {
        // The team scope is applied first; the one-per-device collapse then runs separately on the
        // open and the revoked sessions, so a device with both shows up once in each split.
        var inScope = _all.Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList();
        var current = SessionRow.OnePerDevice(inScope.Where(r => !r.IsRevoked)).ToList();
        var revokedRows = SessionRow.OnePerDevice(inScope.Where(r => r.IsRevoked)).ToList();
        // "Online now" filters only the rows shown; the lifecycle counts below stay whole.
        var active = _showRevoked ? revokedRows : current;
        _rows = active.Where(r => !_onlineOnly || r.IsOnline).ToList();
        // The sessions of people outside the scope, under the same split and filter.
        _outside = _appliedScope.Count == 0
            ? []
            : SessionRow.OnePerDevice(_all.Where(r => !TeamScopeRules.InScope(r.TeamIds, _appliedScope) && r.IsRevoked == _showRevoked))
                .Where(r => !_onlineOnly || r.IsOnline).ToList();

        // Counted before the online filter, so the toggle still shows how many are online while it
        // is off. For example, 12 current rows with 3 online give a toggle count of 3 whichever
        // way it is set.
        _onlineNow = active.Count(r => r.IsOnline);
        // Counted from the open sessions whatever split is shown, so the export line reads the
        // same from either tab.
        _activeSessions = current.Count(r => r.IsActive);
        _current = current.Count;
        _revoked = revokedRows.Count;
        _note = "One row per person per device: their open session, or their last · the rest are on the "
            + "person's record · refreshes every 30 seconds while this tab is open · updated "
            + Elapsed(_lastRefresh);
        // Not awaited, so ApplyFilter stays synchronous for the toggles that call it.
        _ = CountChanged.InvokeAsync(_rows.Count);
    }

    private DateTime _lastRefresh;

    /// <summary>
    /// How long ago the sessions were re-read.
    /// </summary>
    private static string Elapsed(DateTime at)
    {
        // default means no read has succeeded yet.
        if (at == default) return "never";
        // Clamped at 0 so a clock that steps back never shows a negative age. For example, 42.7
        // seconds gives "42 seconds ago"; anything under 5 gives "just now".
        var age = (int)Math.Max(0, (NzClock.Now - at).TotalSeconds);
        return age >= 5 ? $"{age} seconds ago" : "just now";
    }

    private void ToggleOnlineOnly()
    {
        _onlineOnly = !_onlineOnly;
        ApplyFilter();
    }

    private void ShowRevoked(bool revoked)
    {
        // Clicking the split already shown does nothing and skips the refilter.
        if (_showRevoked == revoked) return;
        _showRevoked = revoked;
        ApplyFilter();
    }

    /// <summary>
    /// Opens the person's access record in place, looked up by the user id
    /// on the session row.
    /// </summary>
    private Task OpenRecordAsync(SessionRow row) => ReadRecordAsync(row.UserId, row.Person);

    private async Task ReadRecordAsync(int userId, string person)
    {
        _recordFailure = null;
        try
        {
            // Reads the full user list and picks by id. If the person is no longer listed, the
            // record closes with a message instead of showing stale data.
            var account = (await Api.GetAccessUsersAsync()).FirstOrDefault(u => u.UserId == userId);
            if (account is null)
            {
                _record = null;
                _recordFailure = $"{person} has no login record any more, so there is no access record to open.";
                return;
            }
            _record = account;
        }
        catch (Exception ex)
        {
            // A failed read leaves any open record as it was and shows the error above the grid.
            _recordFailure = ex.ToUserMessage();
        }
    }

    /// <summary>
    /// Only closes the record; the list behind it was kept up to date by the poll, so it is not
    /// re-read.
    /// </summary>
    private void CloseRecord() => _record = null;

    // ── The record this pane opens ──────────────────────────────────
    //
    // The same access record Access opens, through the same component, so a
    // session read here can be ended here too.

    private AccessUserDto? _record;

    /// <summary>The sessions shown, as a CSV export.</summary>
    public CsvExport BuildExport() => new(
        "Sessions",
        $"{_rows.Count:N0} sessions · {_onlineNow} online, {_activeSessions} active, {_revoked} revoked · one row per person per device",
        ["Person", "Position", "Channel", "Device", "Device id", "Platform", "App version", "Last IP", "Status", "Reason", "Last seen"],
        _rows.Select(r => (IReadOnlyList<string>)[r.Person, r.Role, r.Channel, r.Device,
            r.DeviceId, r.Platform, r.AppVersion, r.LastIp, r.Badge, r.Reason, r.LastSeen]).ToList());

    protected override void OnInitialized()
    {
        // ??= registers with the freshness tracker once, even if initialisation runs again; the
        // source is released in Dispose.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        _columns =
        [
            new GridColumn<SessionRow>
            {
                Key = "person", Label = "Person", Width = "minmax(152px,1.4fr)",
                Value = r => r.Person, Sub = r => r.Role, Noun = "person",
                SubField = new GridSubField("role", "Role", "role", "Any role", true, null, true),
                Render = r => b =>
                {
                    b.AddMarkupContent(47, "\r\n                    ");
                    b.OpenElement(48, "span");
                    b.AddAttribute(49, "class", "dsg-v");
                    b.AddAttribute(50, "title", r.Person);
                    b.AddContent(51, r.Person);
                    b.CloseElement();
                    b.AddMarkupContent(52, "\r\n                    ");
                    b.OpenElement(53, "span");
                    b.AddAttribute(54, "class", "dsg-k");
                    b.AddAttribute(55, "title", r.Role);
                    b.AddContent(56, r.Role);
                    // The band is optional; the separator is written only with it, so a role
                    // without a band has no trailing dot.
                    if (r.Band is { } sb)
                    {
                        b.AddMarkupContent(57, "· ");
                        b.OpenElement(58, "span");
                        b.AddAttribute(59, "class", "ds-band");
                        b.AddAttribute(60, "data-band", sb.Token);
                        b.AddContent(61, sb.Label);
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.AddMarkupContent(62, "\r\n                ");
                }
            },
            new GridColumn<SessionRow>
            {
                Key = "channel", FilterSection = "What", Label = "Channel", Width = "112px",
                Value = r => r.Channel, Filter = true, Groupable = true, Noun = "channel", AllLabel = "App and desktop"
            },
            new GridColumn<SessionRow>
            {
                Key = "device", Label = "Device", Width = "minmax(138px,1.1fr)",
                Value = r => r.Device, Sub = r => r.DeviceId, Noun = "device"
            },
            new GridColumn<SessionRow>
            {
                Key = "platform", FilterSection = "What", Label = "Platform", Width = "118px", Value = r => r.Platform,
                Filter = true, Groupable = true, Tone = "muted"
            },
            new GridColumn<SessionRow>
            {
                Key = "app", FilterSection = "What", Label = "App", Width = "80px", Value = r => r.AppVersion,
                Tone = "muted", Filter = true, AllLabel = "Any version", SortLabels = ("oldest version first", "newest version first"),
                Noun = "app version"
            },
            new GridColumn<SessionRow>
            {
                Key = "ip", Label = "Last IP", Width = "118px", Value = r => r.LastIp,
                Mono = true, Tone = "muted",
                SortLabels = ("0–9", "9–0"), Noun = "last IP"
            },
            new GridColumn<SessionRow>
            {
                // The status dot, with the revoke reason beneath it.
                Key = "status", FilterSection = "Status", Label = "Status", Width = "130px",
                Value = r => r.Badge, Sub = r => r.Reason, Filter = true, Groupable = true, Noun = "status",
                Render = r => b =>
                {
                    b.AddMarkupContent(63, "\r\n                        ");
                    b.OpenComponent<DsStatusDot>(64);
                    b.AddComponentParameter(65, "Tone", r.StatusTone);
                    b.AddComponentParameter(66, "Label", r.Badge);
                    b.CloseComponent();
                    // An empty reason adds no sub-line, so open sessions show the dot alone.
                    if (r.Reason.Length > 0)
                    {
                        b.OpenElement(67, "span");
                        b.AddAttribute(68, "class", "dsg-k");
                        b.AddAttribute(69, "title", r.Reason);
                        b.AddContent(70, r.Reason);
                        b.CloseElement();
                    }
                }
            },
            new GridColumn<SessionRow>
            {
                // The full stamp's sub-line counts the sessions behind this login.
                Key = "seen", Label = "Last seen", Width = "150px", Value = r => r.LastSeen,
                Sub = r => r.SessionsLine,
                Mono = true, Tone = "muted", Noun = "when it was last seen",
                SortValue = r => r.LastSeenSort, SortLabels = ("oldest first", "newest first")
            },
            new GridColumn<SessionRow>
            {
                // The one action this pane owns: signing a session out. A row
                // that has ended shows why instead.
                Key = "act", Label = "", Width = "104px", Align = "end", Sortable = false,
                Value = _ => string.Empty,
                Render = r => b =>
                {
                    b.OpenElement(71, "span");
                    b.AddAttribute(72, "class", "tm-rowacts");
                    // The revoke permission is needed to show anything in this cell. An ended row
                    // then shows its word, and an active row shows Sign out only if MayEnd also
                    // allows it.
                    if (Holds("ACCESS_REVOKE_SESSIONS")
                        && (!r.IsActive || AccessRecordRules.MayEnd(r, Holds)))
                    {
                        if (r.IsActive)
                        {
                            b.OpenElement(73, "button");
                            b.AddAttribute(74, "type", "button");
                            b.AddAttribute(75, "class", "tm-rowbtn");
                            b.AddAttribute(76, "data-t", "danger");
                            // Stops the click from reaching the row, which would otherwise open
                            // the person's record too.
                            b.AddEventStopPropagationAttribute(77, "onclick", true);
                            b.AddAttribute(78, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this,
                                () => OnFlow.InvokeAsync(new SessionRevokeWorkflow(Api, r))));
                            b.AddContent(79, "Sign out");
                            b.CloseElement();
                        }
                        else
                        {
                            b.OpenElement(80, "span");
                            b.AddAttribute(81, "class", "tm-k");
                            b.AddContent(82, r.DeadWord);
                            b.CloseElement();
                        }
                    }
                    b.CloseElement();
                    b.AddContent(83, " ");
                }
            },
            GridColumn<SessionRow>.RecordId(r => r.Id, "ID", true)
        ];
    }
}

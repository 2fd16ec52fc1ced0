/*
 * Loads every login record from the API, splits them into current and terminated staff, and
 * narrows them to the teams in scope for a data grid. Opening a row replaces the whole grid with
 * that login's access record until it is closed. Each load fills _all, and ApplyFilter derives the
 * visible rows, the rows outside scope, the terminated count and the note from it, then reports
 * counts to the parent. A new Version triggers a reload, while a changed Scope alone only
 * refilters. A freshness source, registered on initialisation and released in Dispose, can also
 * trigger a reload and rerender.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Client;
using Raldalio.Client.Admin;
using Raldalio.Client.Export;
using Raldalio.Client.Teams;
using EvtaRel.UI.Admin.Workflows;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>Logins (AccessUser) — the console-access record, one row per login, split into
/// current and terminated staff and narrowed to the teams in scope.</summary>
public partial class LoginsPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    private KeptLoad _kept;
    /// <summary>
    /// Created on first use from the injected provider, so the same instance serves both the grid's
    /// Updating flag and every RunAsync call for the component's lifetime.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    /// <summary>
    /// May be null, in which case no freshness source is registered and the null-conditional calls
    /// on _freshnessSource do nothing.
    /// </summary>
    [CascadingParameter] public FreshnessTracker Freshness { get; set; }
    private FreshnessSource _freshnessSource;

    /// <summary>
    /// Given to the freshness tracker as its reload callback; InvokeAsync runs the rerender on the
    /// component's dispatcher once the load has finished.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Compared with _loadedVersion: a new value reloads from the API, while the same value at most
    /// refilters what is already loaded.
    /// </summary>
    [Parameter] public int Version { get; set; }

    /// <summary>
    /// Passed through unchanged to the access record view; the default answers false for every key.
    /// </summary>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;

    [Parameter] public EventCallback<int?> CountChanged { get; set; }
    [Parameter] public EventCallback<LoginCounts> LoginCountsChanged { get; set; }

    [Parameter] public EventCallback<AdminWorkflow> OnFlow { get; set; }
    [Parameter] public EventCallback<int> OnOpenProfile { get; set; }
    [Parameter] public EventCallback OnOpenHistory { get; set; }

    /// <summary>
    /// An empty Scope leaves _outside empty and drops the "in the teams in scope" wording from the
    /// note.
    /// </summary>
    [Parameter] public IReadOnlyList<string> Scope { get; set; } = Array.Empty<string>();
    [Parameter] public RenderFragment TeamMenu { get; set; }
    [Parameter] public string TeamLabel { get; set; }
    /// <summary>
    /// Rows outside the scope on the same current or terminated side as _rows, handed to the grid
    /// as OutsideTeam.
    /// </summary>
    private List<LoginRow> _outside = [];
    /// <summary>
    /// The Scope seen at the last parameter set, kept so the next one can tell whether the scope
    /// changed.
    /// </summary>
    private IReadOnlyList<string> _appliedScope = Array.Empty<string>();

    private List<LoginRow> _all = [];
    private List<LoginRow> _rows = [];
    private string _note = string.Empty;
    /// <summary>
    /// Starts at -1, so the first parameter set loads whenever Version differs from -1, including
    /// at its default of 0.
    /// </summary>
    private int _loadedVersion = -1;

    private bool _showTerminated;
    /// <summary>
    /// Counts terminated logins in scope whichever side is shown, so the Terminated toggle's badge
    /// stays right while Current is showing.
    /// </summary>
    private int _terminated;
    private static readonly GridSort _initialSort = new("person", Descending: true);

    private static readonly GridTiles<LoginRow> _tiles = new()
    {
        Column = "account", Label = "Account",
        // Terminated is the same lifecycle split as the toolbar's current / terminated sides,
        // not an account state, so it does not count as a group here.
        Order = ["Set up", "Invited", "Invitation ran out", "Not set up"],
        Attention = ["Invitation ran out"],
    };

    private IReadOnlyList<GridColumn<LoginRow>> _columns = [];

    /// <summary>
    /// Rebuilt on each render; the Current count is worked out here from _all and the applied
    /// scope. With 10 logins in scope and 3 of them terminated, the toggles read Current 7 and
    /// Terminated 3.
    /// </summary>
    private IReadOnlyList<GridToggle> Lifecycle => new GridToggle[]
    {
        new("Current", !_showTerminated, EventCallback.Factory.Create(this, () => ShowTerminated(false)), _all.Count(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope) && !r.IsTerminated)),
        new("Terminated", _showTerminated, EventCallback.Factory.Create(this, () => ShowTerminated(true)), _terminated),
    };

    /// <summary>
    /// Null when there is no failure, so the grid shows no error; otherwise an inline error whose
    /// button runs LoadAsync again.
    /// </summary>
    private RenderFragment FailureContent => _failure == null ? null : __builder2 =>
    {
        __builder2.OpenComponent<DsStateInlineError>(0);
        __builder2.AddComponentParameter(1, "Title", "The logins did not load");
        __builder2.AddComponentParameter(2, "Message", _failure);
        __builder2.AddAttribute(3, "ChildContent", (RenderFragment)(__builder3 =>
        {
            __builder3.OpenElement(4, "button");
            __builder3.AddAttribute(5, "class", "pctl");
            __builder3.AddAttribute(6, "type", "button");
            __builder3.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            __builder3.AddContent(8, "Try again");
            __builder3.CloseElement();
        }));
        __builder2.CloseComponent();
    };

    private AccessUserDto _record;
    private string _failure;

    /// <summary>
    /// Only clears the open record; the next render goes back to the grid, whose rows and filters
    /// were left untouched.
    /// </summary>
    private void CloseRecord() => _record = null;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // While a record is open, only the record view is rendered and the method returns early,
        // so the grid is not in the tree at all.
        if (_record is AccessUserDto record)
        {
            __builder.OpenComponent<AccessRecord>(0);
            __builder.AddComponentParameter(1, "Record", record);
            __builder.AddComponentParameter(2, "Holds", Holds);
            __builder.AddComponentParameter(3, "Version", Version);
            __builder.AddComponentParameter(4, "OnFlow", EventCallback.Factory.Create<AdminWorkflow>(this, OpenFlow));
            __builder.AddComponentParameter(5, "OnOpenProfile", EventCallback.Factory.Create<int>(this, OnOpenProfile));
            __builder.AddComponentParameter(6, "OnOpenHistory", EventCallback.Factory.Create(this, OnOpenHistory));
            __builder.AddComponentParameter(7, "OnBack", EventCallback.Factory.Create(this, CloseRecord));
            __builder.AddComponentParameter(8, "BackTitle", "Back to the logins list");
            __builder.CloseComponent();
            return;
        }
        __builder.OpenElement(9, "div");
        __builder.AddAttribute(10, "class", "tm-admin");
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "tm-gridslot");
        __builder.OpenComponent<DsDataGrid<LoginRow>>(13);
        __builder.AddComponentParameter(14, "Toolbar", GridToolbar.Full);
        __builder.AddComponentParameter(15, "StateKey", "admin.logins");
        __builder.AddComponentParameter(16, "TeamMenu", TeamMenu);
        __builder.AddComponentParameter(17, "OutsideTeam", (IReadOnlyList<LoginRow>)_outside);
        __builder.AddComponentParameter(18, "TeamLabel", TeamLabel);
        __builder.AddComponentParameter(19, "Columns", _columns);
        __builder.AddComponentParameter(20, "Rows", (IReadOnlyList<LoginRow>)_rows);
        // Rows are keyed by user id, so the grid can match a row across reloads and refilters.
        __builder.AddComponentParameter(21, "RowKey", new Func<LoginRow, object>(r => r.UserId));
        __builder.AddComponentParameter(22, "OnRowClick", EventCallback.Factory.Create<LoginRow>(this, OpenRecord));
        __builder.AddComponentParameter(23, "SearchPlaceholder", "Search name, sign-in name or position");
        __builder.AddComponentParameter(24, "InitialSort", _initialSort);
        __builder.AddComponentParameter(25, "Loading", _loading);
        __builder.AddComponentParameter(26, "Updating", Kept.Updating);
        __builder.AddComponentParameter(27, "Failure", FailureContent);
        __builder.AddComponentParameter(28, "Note", _note);
        __builder.AddComponentParameter(29, "CountNoun", new GridCountNoun("login", "logins"));
        __builder.AddComponentParameter(30, "EmptyTitle", "No logins");
        __builder.AddComponentParameter(31, "EmptyNote", "Nobody in your organisation has a login record. A login is created with the person.");
        __builder.AddComponentParameter(32, "BarLifecycle", Lifecycle);
        __builder.AddComponentParameter(33, "Tiles", _tiles);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    private GridLoading _loading;

    protected override async Task OnParametersSetAsync()
    {
        // The change is worked out before _appliedScope is overwritten, because the comparison
        // needs the old value.
        var scopeChanged = !TeamScopeRules.Same(_appliedScope, Scope);
        _appliedScope = Scope;
        if (_loadedVersion == Version)
        {
            // Refiltering is skipped after a failure, since _all is then empty, and during a load,
            // whose callback calls ApplyFilter itself and reads _appliedScope when it runs.
            if (scopeChanged && _failure == null && _loading is null)
                ApplyFilter();
            return;
        }
        // Recorded before the await, so a parameter set carrying the same Version that arrives
        // during the load does not start a second one.
        _loadedVersion = Version;
        await LoadAsync();
    }

    /// <summary>Current and terminated come from one load; both sides are split from the same
    /// answer so either side's badge count can be read.</summary>
    private async Task LoadAsync()
    {
        // The grid shows its loading state, and a retry clears the previous error before the call.
        _loading = new GridLoading("Loading the logins");
        _failure = null;
        try
        {
            // The third argument handles the returned users; the fourth clears the loading state
            // and rerenders.
            await Kept.RunAsync("admin.logins", () => Api.GetAccessUsersAsync(), users =>
            {
                _freshnessSource?.Loaded();
                _all = users.Select(LoginRow.From).ToList();
                // A record opened here is re-read from the fresh answer.
                if (_record is AccessUserDto open)
                    _record = _all.FirstOrDefault(r => r.UserId == open.UserId)?.Source;
                ApplyFilter();
            }, () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // A failed load leaves nothing stale on screen, and both callbacks receive null so the
            // parent shows no count.
            _all = [];
            _rows = [];
            _failure = ex.ToUserMessage();
            await CountChanged.InvokeAsync(null);
            await LoginCountsChanged.InvokeAsync(null);
        }
        finally { _loading = null; }
    }

    /// <summary>
    /// Builds everything the grid shows from _all, with no API call. For example, with 12 logins,
    /// 10 of them in scope and 3 of those terminated, showing Current gives 7 rows, _terminated is
    /// 3, and the note reads "Terminated staff hidden — 3 of 10 in the teams in scope" followed by
    /// the one-row-per-login wording.
    /// </summary>
    private void ApplyFilter()
    {
        var inScope = _all
            .Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope))
            .ToList();
        // Current vs terminated is a reading of one flag, so both sides are counted from the
        // loaded answer.
        _rows = [.. inScope.Where(r => r.IsTerminated == _showTerminated)];
        // Out-of-scope rows follow the same lifecycle side, so they match what _rows holds.
        _outside = _appliedScope.Count == 0
            ? []
            : [.. _all.Where(r => !TeamScopeRules.InScope(r.TeamIds, _appliedScope) && r.IsTerminated == _showTerminated)];
        _terminated = inScope.Count(r => r.IsTerminated);
        _note = $"{(_showTerminated ? $"Terminated staff — {_terminated:N0} of {inScope.Count:N0} logins" : $"Terminated staff hidden — {_terminated:N0} of {inScope.Count:N0}")}{(_appliedScope.Count == 0 ? string.Empty : " in the teams in scope")} · one row per login, so a person with no login is not listed here";
        CountChanged.InvokeAsync(_rows.Count);
        // Reports the number of logins in scope, how many of them have PCActive set, and how many
        // are terminated.
        LoginCountsChanged.InvokeAsync(new LoginCounts(inScope.Count, inScope.Count(r => r.Source.PCActive), _terminated));
    }

    private void ShowTerminated(bool terminated)
    {
        // Choosing the side already shown changes nothing, so the refilter and the count callbacks
        // are skipped.
        if (_showTerminated == terminated) return;
        _showTerminated = terminated;
        ApplyFilter();
    }

    /// <summary>Open the access record behind a login.</summary>
    private void OpenRecord(LoginRow row) => _record = row.Source;

    /// <summary>Open one login by user id from another pane. Loads the list first.</summary>
    public async Task OpenAsync(int userId)
    {
        // Always reloads, even when the list is already loaded, so the record opened comes from a
        // fresh answer.
        await LoadAsync();
        var row = _all.FirstOrDefault(r => r.UserId == userId);
        // An unknown user id leaves _record as it was after the load.
        if (row is not null) _record = row.Source;
        // Called directly because OpenAsync is invoked from another pane rather than from this
        // component's own event handling.
        StateHasChanged();
    }

    private Task OpenFlow(AdminWorkflow flow) => OnFlow.InvokeAsync(flow);

    /// <summary>What the grid's download writes: one line per login shown.</summary>
    public CsvExport BuildExport() => new(
        Title: "Logins",
        Footer: $"{_rows.Count:N0} logins · {_note}",
        Header: ["Person", "Position", "Sign-in name", "Account", "Last sent", "For client", "Desktop", "Phone app", "Phones", "Last desktop", "Markers"],
        Rows: _rows.Select(r => (IReadOnlyList<string>)[r.Person, r.Position, r.SignInName, r.Account, r.LastSent, r.ForClient, r.Desktop, r.Phone, r.Phones, r.LastDesktop, r.Markers]).ToList());

    protected override void OnInitialized()
    {
        // ??= registers at most once, even if the component is initialised again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        _columns =
        [
            new GridColumn<LoginRow>
            {
                // Shows the person's name above their position, with the position also offered as
                // a sub-field filter.
                Key = "person", Label = "Person", Width = "minmax(186px,1.5fr)",
                Value = r => r.Person, Sub = r => r.Position, Noun = "person",
                SubField = new GridSubField("position", "Position", "position", "Any position", true),
                Render = r => __builder2 =>
                {
                    __builder2.AddMarkupContent(0, "\n");
                    __builder2.OpenElement(1, "span");
                    __builder2.AddAttribute(2, "class", "dsg-v");
                    __builder2.AddAttribute(3, "title", r.Person);
                    __builder2.AddContent(4, r.Person);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(5, "\n");
                    __builder2.OpenElement(6, "span");
                    __builder2.AddAttribute(7, "class", "dsg-k");
                    __builder2.AddAttribute(8, "title", r.Position);
                    __builder2.AddContent(9, r.Position);
                    // A band, when the row has one, is added after the position with a separator
                    // and carries its token as data-band.
                    if (r.Band is var b && b is not null)
                    {
                        __builder2.AddMarkupContent(10, "· ");
                        __builder2.OpenElement(11, "span");
                        __builder2.AddAttribute(12, "class", "ds-band");
                        __builder2.AddAttribute(13, "data-band", b.Token);
                        __builder2.AddContent(14, b.Label);
                        __builder2.CloseElement();
                    }
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(15, "\n");
                },
            },
            new GridColumn<LoginRow>
            {
                Key = "signin", Label = "Sign-in name", Width = "minmax(142px,1fr)",
                Value = r => r.SignInName, Mono = true,
                SortLabels = ("A–Z", "Z–A"), Noun = "sign-in name",
            },
            new GridColumn<LoginRow>
            {
                Key = "account", FilterSection = "What", Label = "Account", Width = "176px",
                Value = r => r.Account, Sub = r => r.AccountSub, Filter = true, Groupable = true,
                Tone = "muted", AllLabel = "Any account", Noun = "account",
            },
            new GridColumn<LoginRow>
            {
                Key = "lastsent", Label = "Last sent", Width = "minmax(150px,1fr)",
                Value = r => r.LastSent, Sub = r => r.LastSentSub, Tone = "muted",
                Noun = "last code sent", SortValue = r => r.LastSentSort,
                SortLabels = ("oldest first", "newest first"),
            },
            new GridColumn<LoginRow>
            {
                Key = "forclient", FilterSection = "What", Label = "For client", Width = "minmax(140px,1fr)",
                Value = r => r.ForClient, Filter = true, Tone = "muted", AllLabel = "Any client", Noun = "client",
            },
            new GridColumn<LoginRow>
            {
                Key = "desktop", FilterSection = "What", Label = "Desktop", Width = "108px",
                Value = r => r.Desktop, Filter = true, Groupable = true,
                Tone = "muted", AllLabel = "Desktop, either way", Noun = "desktop access",
            },
            new GridColumn<LoginRow>
            {
                Key = "phone", FilterSection = "What", Label = "Phone app", Width = "108px",
                Value = r => r.Phone, Filter = true, Groupable = true,
                Tone = "muted", AllLabel = "Phone app, either way", Noun = "phone app access",
            },
            new GridColumn<LoginRow>
            {
                Key = "app", FilterSection = "What", Label = "Phones", Width = "108px",
                Value = r => r.Phones, Filter = true, Groupable = true,
                Tone = "muted", AllLabel = "Any phones", Noun = "phones", SortValue = r => r.Source.PhoneCount,
            },
            new GridColumn<LoginRow>
            {
                Key = "lastpc", Label = "Last desktop", Width = "176px",
                Value = r => r.LastDesktop, Mono = true, Tone = "muted", Noun = "last desktop sign-in",
                SortValue = r => r.LastDesktopSort, SortLabels = ("oldest first", "newest first"),
                Render = r => __builder2 =>
                {
                    // With no tone the last desktop sign-in is plain text; otherwise it is a
                    // status dot whose tooltip is the words SignInAgeRules gives for that tone.
                    var signInTone = r.LastDesktopTone;
                    if (signInTone is not null)
                    {
                        // A colour read from when a desktop last signed in.
                        __builder2.OpenElement(0, "span");
                        __builder2.AddAttribute(1, "title", SignInAgeRules.Words(signInTone));
                        __builder2.OpenComponent<DsStatusDot>(2);
                        __builder2.AddComponentParameter(3, "Tone", signInTone);
                        __builder2.AddComponentParameter(4, "Label", r.LastDesktop);
                        __builder2.CloseComponent();
                        __builder2.CloseElement();
                    }
                    else
                    {
                        __builder2.OpenElement(5, "span");
                        __builder2.AddAttribute(6, "class", "dsg-v");
                        __builder2.AddAttribute(7, "title", r.LastDesktop);
                        __builder2.AddContent(8, r.LastDesktop);
                        __builder2.CloseElement();
                    }
                },
            },
            new GridColumn<LoginRow>
            {
                Key = "markers", FilterSection = "What", Label = "Markers", Width = "158px",
                Value = r => r.Markers, Filter = true, Groupable = true,
                Tone = "muted", AllLabel = "Any markers", Noun = "markers",
                SortValue = r => r.Markers == "—" ? "\uFFFF" : r.Markers,
                Render = r => __builder2 =>
                {
                    // Every marker is a chip; a login with no markers is a dash.
                    __builder2.OpenElement(0, "span");
                    __builder2.AddAttribute(1, "class", "adm-chips");
                    // A login with no marker chips shows a single dash instead of an empty cell.
                    if (r.MarkerChips.Count == 0)
                    {
                        __builder2.AddMarkupContent(2, "<span class=\"tm-k\">—</span>");
                    }
                    else
                    {
                        // Each marker chip shows only its Text.
                        foreach (var flag in r.MarkerChips)
                        {
                            __builder2.OpenComponent<DsChip>(3);
                            __builder2.AddComponentParameter(4, "Label", flag.Text);
                            __builder2.CloseComponent();
                        }
                    }
                    __builder2.CloseElement();
                    __builder2.AddContent(5, " ");
                },
            },
            GridColumn<LoginRow>.RecordId(r => r.UserId),
        ];
    }

    /// <summary>
    /// Releases the freshness source, so the tracker no longer calls RefreshForPillAsync on this
    /// disposed pane.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}

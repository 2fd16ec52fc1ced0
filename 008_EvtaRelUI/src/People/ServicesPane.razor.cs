using System.Linq;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Teams;
using Raldalio.Core.Enums;
using Raldalio.Core.Services;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.People;

/// <summary>The Services tab — the agency's cross-client register of service lines, current and ended.</summary>
public class ServicesPane : ComponentBase, IDisposable
{
    private const int    _expiringWindowDays = 14;
    private static readonly GridSort _initialSort = new("term", false);

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Parameter] public IReadOnlyList<string> Scope { get; set; } = Array.Empty<string>();

    /// <summary>Lines of the kind shown that fall outside the applied team scope, so the grid can say
    /// what is held back.</summary>
    private List<ServiceLineRow> _outside = new();
    private IReadOnlyList<string> _appliedScope = Array.Empty<string>();
    private List<ServiceLineRow> _all = new();
    private List<ServiceLineRow> _rows = new();
    private List<GridColumn<ServiceLineRow>> _columns = new();
    private List<DsSegmentScope.Segment> _scopes = new();
    private string _scope = "current";
    private GridLoading? _loading;

    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;
    private FreshnessSource? _freshnessSource;

    /// <summary>Set by the parent screen — use the refresh everything else has.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>Re-fetches every service line and redraws. The parent's refresh pill reaches here
    /// through <c>Freshness</c>; the count is reported upward afterwards, since a total that stays
    /// stale would be the one number left disagreeing with the pane.</summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Reports (rows shown, all lines) so the tab can show its count.</summary>
    [Parameter] public EventCallback<(int Shown, int? Total)> CountChanged { get; set; }

    /// <summary>Asks the host screen to open a client's Services tab. The line's own id is carried so
    /// the host can land on that line, not just on the client — one person can carry two lines.</summary>
    [Parameter] public EventCallback<(int ClientId, int LineId)> OpenClientRequested { get; set; }

    /// <summary>The team filter handed to the grid with its filter cluster, and the label of the team
    /// it shows.</summary>
    [Parameter] public RenderFragment? TeamMenu { get; set; }
    [Parameter] public string? TeamLabel { get; set; }

    private bool _showingEnded => _scope == "terminated";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDataGrid<ServiceLineRow>>(0);
        builder.AddComponentParameter(1, "StateKey", "people.services");
        builder.AddComponentParameter(2, "TeamMenu", TeamMenu);
        builder.AddComponentParameter(3, "OutsideTeam", (IReadOnlyList<ServiceLineRow>)_outside);
        builder.AddComponentParameter(4, "TeamLabel", TeamLabel);
        builder.AddComponentParameter(5, "Columns", (IReadOnlyList<GridColumn<ServiceLineRow>>)_columns);
        builder.AddComponentParameter(6, "Rows", (IReadOnlyList<ServiceLineRow>)_rows);
        builder.AddComponentParameter(7, "Title", "Service lines");
        builder.AddComponentParameter(8, "SearchPlaceholder", "Search client, NHI, service or coordinator");
        builder.AddComponentParameter(9, "InitialSort", _initialSort);
        // Rows are keyed by line id, not client id, because one client can have several lines.
        builder.AddComponentParameter(10, "RowKey", new Func<ServiceLineRow, object>(r => r.Id));
        builder.AddComponentParameter(11, "PopOut", false);
        builder.AddComponentParameter(12, "OnRowClick", EventCallback.Factory.Create<ServiceLineRow>(this, OpenLine));
        builder.AddComponentParameter(13, "Loading", _loading);
        builder.AddComponentParameter(14, "EmptyTitle", EmptyTitle);
        builder.AddComponentParameter(15, "EmptyNote", EmptyNote);
        builder.AddComponentParameter(16, "PageSize", 100);
        builder.AddComponentParameter(17, "TotalNote", _openNote);
        builder.AddComponentParameter(18, "Failure", FailureContent);
        // The actions fragment holds the segment control, and its sequence numbers continue on
        // from the grid's.
        builder.AddAttribute(19, "Actions", new RenderFragment(RenderActions));
        builder.CloseComponent();
    }

    private void RenderActions(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsSegmentScope>(20);
        builder.AddComponentParameter(21, "AriaLabel", "Register scope");
        builder.AddComponentParameter(22, "Segments", (IReadOnlyList<DsSegmentScope.Segment>)_scopes);
        builder.AddComponentParameter(23, "Value", _scope);
        builder.AddComponentParameter(24, "ValueChanged", EventCallback.Factory.Create<string>(this, SetScope));
        builder.CloseComponent();
    }

    /// <summary>What the grid shows when the lines did not load: an inline error and no retry button,
    /// since the refresh pill is the way to re-read.</summary>
    private RenderFragment? FailureContent => _loadFailure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(25);
        builder.AddComponentParameter(26, "Title", "The service register did not load");
        builder.AddComponentParameter(27, "Message", _loadFailure);
        builder.CloseComponent();
    };
    private string? _loadFailure;

    protected override async Task OnInitializedAsync()
    {
        // The ??= means only one registration is ever held; Dispose releases it.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        BuildColumns();
        await LoadAsync();
    }

    protected override void OnParametersSet()
    {
        // Only a changed scope is applied.
        if (TeamScopeRules.Same(_appliedScope, Scope))
        {
            return;
        }

        // Stored even when not applied yet, so the next load filters by the newest scope.
        _appliedScope = Scope;

        // Nothing to apply before the first load has landed.
        if (_loadFailure is null && _loading is null)
        {
            Apply();
        }
    }
    private string? _openNote;

    private async Task LoadAsync()
    {
        _loadFailure = null;
        _loading = new GridLoading("Loading service lines");
        StateHasChanged();
        try
        {
            // Every line, kept under one key.
            await Kept.RunAsync(
                "people.services",
                () => Api.GetAllServiceLinesAsync(),
                lines =>
                {
                    // Freshness is marked only when lines actually arrive, not when the load
                    // starts.
                    _freshnessSource?.Loaded();
                    _all = lines.Select(l => new ServiceLineRow(l)).ToList();
                    Apply();
                },
                onFail: () =>
                {
                    _loading = null;
                    StateHasChanged();
                });
            _loading = null;
            StateHasChanged();
        }
        catch (Exception ex)
        {
            _loadFailure = ex.ToUserMessage();
            // Both lists are cleared so that the grid shows the failure, not the rows from the
            // last good load.
            _all = new List<ServiceLineRow>();
            _rows = new List<ServiceLineRow>();
            // A null total tells the tab that no count is known, which differs from a real total
            // of zero.
            await CountChanged.InvokeAsync((0, null));
        }
        finally
        {
            // Cleared here as well as in onFinished, so a throw still leaves the grid out of its
            // loading state.
            _loading = null;
        }
    }

    private void Apply()
    {
        // One place decides what is in scope — the team the panel shows. It runs before the current/
        // ended cut below because the two split within the scope, not the scope within them: the
        // controls above must read against the lines shown.
        var inScope = _all.Where(r => TeamScopeRules.InScope(r.TeamIds, _appliedScope)).ToList();
        var current = inScope.Count(r => !r.HasEnded);
        var ended   = inScope.Count(r => r.HasEnded);
        _scopes = new List<DsSegmentScope.Segment>
        {
            new("current",    "Current", Count: current),
            new("terminated", "Ended",   Count: ended),
        };
        // Rows are always cut from the scoped list using the current/ended toggle. Changing either
        // the scope or the team therefore needs Apply to run again.
        _rows = inScope.Where(r => r.HasEnded == _showingEnded).ToList();

        // Lines of the kind shown that fall outside the team scope; none when no team is applied.
        _outside = _appliedScope.Count == 0
            ? new List<ServiceLineRow>()
            : _all.Where(r => !TeamScopeRules.InScope(r.TeamIds, _appliedScope) && r.HasEnded == _showingEnded).ToList();

        // The count is fired without awaiting, because Apply also runs from synchronous paths.
        // Total is every loaded line, before any team or current/ended cut.
        _ = CountChanged.InvokeAsync((_rows.Count, _all.Count));
    }

    private void SetScope(string scope)
    {
        // Re-choosing the same segment skips a rebuild and an extra count report.
        if (_scope == scope)
        {
            return;
        }

        _scope = scope;

        Apply();
    }

    private string EmptyTitle => _showingEnded ? "No ended lines" : "No lines running";
    private const string EmptyNote =
        "A line is added from a client's own Services tab — a line without a client is not a thing.";

    private void OpenLine(ServiceLineRow row)
    {
        // The line's client, not the line: one person can carry two service lines, and the host gives
        // the client's tab without landing on one of them. The line's id is what lets that host land
        // on the line that was clicked — without it the click opened a client and nothing said which.
        if (OpenClientRequested.HasDelegate)
        {
            _ = OpenClientRequested.InvokeAsync((row.ServiceClientId, row.Id));
            return;
        }

        // Not wired, so say so rather than doing nothing.
        _openNote = $"{row.Client}: open their profile to see this line.";
    }

    private void BuildColumns()
    {
        _columns = new List<GridColumn<ServiceLineRow>>
        {
            new()
            {
                Key = "client", Label = "Client", Width = "minmax(180px,1.3fr)",
                Value = r => r.Client, Sub = r => r.Nhi, Noun = "client",
                Filter = false, Groupable = true, AllLabel = "Any client",
            },
            new()
            {
                Key = "service", FilterSection = "What", Label = "Service", Width = "minmax(170px,1.1fr)",
                Value = r => r.Service, Sub = r => r.ServiceCode,
                Filter = true, Groupable = true, AllLabel = "Any service",
            },
            new()
            {
                Key = "allocation", Label = "Allocation", Width = "minmax(140px,0.9fr)", Align = "end",
                Value = r => r.Allocation, Sub = r => r.AllocationMeasure, Sortable = false,
            },
            new()
            {
                Key = "term", Label = "Authorised until", Width = "150px", Mono = true, Noun = "days left",
                Value = r => r.AuthorisedUntil,
                Sub = r => r.DaysLeft,
                SortLabels = ("soonest first", "furthest away first"),
                SortValue = r => r.SortDaysLeft,
            },
            new()
            {
                Key = "coordinator", FilterSection = "Who", Label = "NASC coordinator", Width = "minmax(160px,1fr)",
                Value = r => r.Coordinator ?? string.Empty, Sub = r => r.Nasc, Tone = "muted",
                Filter = true, Groupable = true, AllLabel = "Any coordinator",
            },
            new()
            {
                Key = "manager", FilterSection = "Who", Label = "Service manager", Width = "minmax(150px,1fr)",
                Value = r => r.ServiceManager ?? string.Empty, Tone = "muted",
                Filter = true, Groupable = true, AllLabel = "Any manager",
            },
            new()
            {
                Key = "status", FilterSection = "Status", Label = "Status", Width = "minmax(150px,0.9fr)",
                Value = r => r.Status, Filter = true, Groupable = true, AllLabel = "Any status",
                Render = row => builder =>
                {
                    builder.OpenElement(28, "span");
                    builder.AddAttribute(29, "class", "svc-st");
                    builder.OpenComponent<DsStatusDot>(30);
                    builder.AddComponentParameter(31, "Tone", row.Tone);
                    builder.AddComponentParameter(32, "Label", row.Status);
                    builder.CloseComponent();
                    if (row.StatusNote is { } note)
                    {
                        builder.OpenElement(33, "span");
                        builder.AddAttribute(34, "class", "svc-st-n");
                        builder.AddContent(35, note);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                },
            },
            GridColumn<ServiceLineRow>.RecordId(r => r.Id),
        };
    }

    /// <summary>The stored status has no expiring state — that is computed from the end date — so the
    /// register needs it spoken the way the client's own tab does, or the two disagree.</summary>
    private static string StatusLabel(ServiceLineListDto dto)
        => IsExpiring(dto.Status, dto.DaysUntilExpiry) ? "Expiring" : dto.StatusDisplay;

    /// <summary>
    /// Expiring means Current with 0 to 14 days left, both ends included. A line already past its
    /// date (negative days) is not expiring, and neither is one with no end date (null).
    /// </summary>
    private static bool IsExpiring(ServiceLineStatus status, int? daysUntilExpiry)
        => status == ServiceLineStatus.Current
           && daysUntilExpiry is { } days && days >= 0 && days <= _expiringWindowDays;

    /// <summary>
    /// Only Current lines split on expiry, so that the tone and StatusLabel agree. Any status not
    /// listed falls back to "neutral" rather than throwing.
    /// </summary>
    private static string ToneOf(ServiceLineStatus status, int? daysUntilExpiry) => status switch
    {
        ServiceLineStatus.Current    => IsExpiring(status, daysUntilExpiry) ? "warn" : "good",
        ServiceLineStatus.Approved    => "warn",
        ServiceLineStatus.PendingExit => "warn",
        ServiceLineStatus.Exited      => "muted",
        _ => "neutral",
    };

    /// <summary>What the line is allocated: its residential band, else weekly hours or money for the
    /// authorised period, with the measure said beneath.</summary>
    private static (string Value, string Measure) AllocationOf(ServiceLineListDto dto)
    {
        // An unfunded line shows no allocation, even when a band, hours or money are still held on
        // the record.
        if (!dto.IsCurrentlyFunded)
        {
            return ("—", "no service authorisation");
        }

        // A residential band wins over hours and money. It shows its numeric value, so a band
        // whose underlying value is 3 reads "Band 3".
        if (dto.CurrentBand is { } band)
        {
            return ($"Band {(int)band}", "residential band");
        }

        // Zero or a negative amount counts as not recorded, so a line with hours of 0 and money of
        // 5000 shows as money.
        var hours = dto.CurrentWeeklyHours is > 0 ? dto.CurrentWeeklyHours : null;
        var money = dto.CurrentAnnualAllocation is > 0 ? dto.CurrentAnnualAllocation : null;

        // With both recorded, a line that allows claims stays money; otherwise it is weekly hours.
        if (hours is { } h && money is { } m)
        {
            return dto.AllowsClaims
                ? Dollars(m)
                : Hours(h);
        }

        if (hours is { } h2)
        {
            return Hours(h2);
        }

        if (money is { } m2)
        {
            return Dollars(m2);
        }

        return ("—", "no measure recorded");
    }

    /// <summary>
    /// The 0.## format drops trailing zeros: 7.50 shows "7.5 hrs / wk" and 10 shows "10 hrs / wk".
    /// </summary>
    private static (string, string) Hours(decimal h) => ($"{h:0.##} hrs / wk", "weekly hours");
    /// <summary>
    /// C0 formats with the current culture's currency symbol and no cents, so 12345.67 shows as a
    /// whole-dollar amount.
    /// </summary>
    private static (string, string) Dollars(decimal m) => ($"{m:C0} / period", "for the authorised period");

    private static string Day(DateTime date) => date.ToString("d MMM yyyy");
    public void Dispose() => _freshnessSource?.Dispose();

    public sealed class ServiceLineRow
    {
        public ServiceLineRow(ServiceLineListDto dto)
        {
            Id = dto.Id;
            ServiceClientId = dto.ServiceClientId;
            // A null team list becomes empty, so TeamScopeRules.InScope always receives an array.
            // Whether an empty array counts as in scope is decided there.
            TeamIds = dto.TeamIds ?? Array.Empty<int>();
            Client = dto.ClientName;
            Nhi = dto.Nhi;
            Service = dto.ServiceTypeName;
            ServiceCode = dto.ServiceTypeCode;
            (Allocation, AllocationMeasure) = AllocationOf(dto);
            // The funded-until date is preferred; a line with no funded date shows when its
            // authorisation ran out instead.
            AuthorisedUntil = (dto.FundedUntil ?? dto.AuthorisationRanOutOn) is { } until ? Day(until) : "—";

            // Days left is positive before the end date and negative after it: a line that ran out
            // 20 days ago gives -20. When both sources are null the result is null, and
            // DaysLeftWords receives null.
            var daysLeft = dto.DaysUntilExpiry ?? -dto.DaysSinceAuthorisationRanOut;

            // A line that never existed outside this record is not "overdue" and has never
            // run at all — saying 390 days overdue of a line added in error is the correction
            // doing exactly what it was built to stop, so the column gets the truth instead.
            var createdInError = dto.Status == ServiceLineStatus.Ended
                && dto.ExitReason == ReasonForExit.CreatedInError;

            DaysLeft = createdInError ? "never ran" : ServiceExpiryRules.DaysLeftWords(daysLeft);
            StatusNote = createdInError ? "added in error" : null;

            // A line with neither days until expiry nor days since run-out sorts as int.MaxValue,
            // so it lands last under "soonest first" and first under "furthest away first".
            // Negative values sort before today's, so overdue lines come first.
            SortDaysLeft = daysLeft ?? int.MaxValue;
            Coordinator = dto.NascCoordinator;
            Nasc = dto.NascName;
            ServiceManager = dto.ServiceManagerName;
            Status = StatusLabel(dto);
            Tone = ToneOf(dto.Status, dto.DaysUntilExpiry);
            // Only the Ended status counts as ended. Exited and PendingExit lines stay under
            // Current.
            HasEnded = dto.Status == ServiceLineStatus.Ended;
        }

        public int Id { get; }
        public int ServiceClientId { get; }
        public int[] TeamIds { get; }
        public string Client { get; }
        public string Nhi { get; }
        public string Service { get; }
        public string ServiceCode { get; }
        public string Allocation { get; }
        public string AllocationMeasure { get; }
        public string AuthorisedUntil { get; }
        public string DaysLeft { get; }
        public int SortDaysLeft { get; }
        public string Coordinator { get; }
        public string Nasc { get; }
        public string ServiceManager { get; }
        public string Status { get; }
        public string? StatusNote { get; }
        public string Tone { get; }
        public bool HasEnded { get; }
    }
}

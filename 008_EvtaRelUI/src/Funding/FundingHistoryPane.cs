/*
 * Shows the funding change log in a data grid and reloads it when the funding record's Version
 * changes, when a cascaded FreshnessTracker calls back, or when staff press "Try again". LoadAsync
 * fetches up to 300 entries through a KeptLoad keyed "funding.history|300" and hands them to
 * ShowLog, which turns them into display rows. A failed load empties the rows and sets _failure,
 * which makes FailureContent give the grid an error banner in place of a blank list. The grid
 * reference captured while rendering is what BuildExport relies on. The freshness registration
 * made in OnInitialized is released in Dispose.
 */
using Raldalio.Application.Interfaces;
using Raldalio.Client;
using Raldalio.Client.Export;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// Funding history - every change to service lines, service
/// authorisations, claims and funders, kept seven years.
///
/// Scoped, as GetFundingLogAsync is: the clients in the teams the
/// user can see, plus funder rows that belong to no client.
/// </summary>
public class FundingHistoryPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Each display string that sorts badly as text has a raw key beside it: WhenSort holds ticks
    /// and AmountSort holds the decimal amount.
    /// </summary>
    public sealed record FundingHistoryRow(
        int Id, string When, long WhenSort, string Action, string What, string Client,
        string Amount, decimal AmountSort, string By);

    private static readonly GridSort _initialSort = new("when", true);

    /// <summary>
    /// The when and amount columns take SortValue from the tick and decimal fields, because
    /// formatted dates and currency strings would not order correctly by their text.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<FundingHistoryRow>> _columns =
    [
        new GridColumn<FundingHistoryRow>
        {
            Key = "when", Label = "When", Width = "145px", Tone = "muted", Mono = true,
            Value = r => r.When,
            Noun = "when it happened",
            SortValue = r => r.WhenSort,
            SortLabels = ("oldest first", "newest first"),
        },
        new GridColumn<FundingHistoryRow>
        {
            Key = "what", Label = "Action", Width = "165px", FilterSection = "What",
            Filter = true, Groupable = true, Value = r => r.Action,
        },
        new GridColumn<FundingHistoryRow>
        {
            Key = "detail", Label = "What changed", Width = "minmax(190px,1.6fr)",
            Value = r => r.What, Noun = "what changed",
        },
        new GridColumn<FundingHistoryRow>
        {
            Key = "client", Label = "Client", Width = "minmax(150px,1fr)",
            FilterSection = "Who", Filter = true, Groupable = true, Tone = "muted",
            Value = r => r.Client,
        },
        new GridColumn<FundingHistoryRow>
        {
            Key = "amount", Label = "Amount", Width = "120px", Mono = true,
            Value = r => r.Amount,
            Noun = "the amount",
            SortValue = r => r.AmountSort,
            SortLabels = ("smallest first", "largest first"),
        },
        new GridColumn<FundingHistoryRow>
        {
            Key = "by", Label = "By", Width = "150px", FilterSection = "Who",
            Filter = true, Groupable = true, Tone = "muted", AllLabel = "Anyone",
            Value = r => r.By,
            Noun = "who made the change",
        },
        GridColumn<FundingHistoryRow>.RecordId(r => r.Id, "ID", true),
    ];

    /// <summary>
    /// Replaced as a whole by ShowLog, or reset to empty on failure; never edited in place.
    /// </summary>
    private List<FundingHistoryRow> _rows = [];
    private GridLoading? _loading;
    private string? _failure;
    /// <summary>
    /// Starts at -1 so the first OnParametersSetAsync loads, unless Version is itself -1.
    /// </summary>
    private int _loadedVersion = -1;
    /// <summary>
    /// Null when no FreshnessTracker is cascaded; ShowLog and Dispose both allow for that.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Set by the reference capture during render, so BuildExport returns null before the first
    /// render.
    /// </summary>
    private DsDataGrid<FundingHistoryRow>? _grid;

    /// <summary>
    /// The funding record's version; a change reloads the history.
    /// </summary>
    [Parameter] public int Version { get; set; }

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tm-admin");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "tm-gridslot");
        __builder.OpenComponent<DsDataGrid<FundingHistoryRow>>(4);
        __builder.AddComponentParameter(5, "StateKey", "funding.history");
        __builder.AddComponentParameter(6, "Columns", _columns);
        __builder.AddComponentParameter(7, "Rows", _rows);
        __builder.AddComponentParameter(8, "Title", "Funding history");
        __builder.AddComponentParameter(9, "RowKey", new Func<FundingHistoryRow, object>(r => r.Id));
        __builder.AddComponentParameter(10, "SearchPlaceholder", "Search the history");
        __builder.AddComponentParameter(11, "InitialSort", _initialSort);
        __builder.AddComponentParameter(12, "Loading", _loading);
        __builder.AddComponentParameter(13, "Failure", FailureContent);
        __builder.AddComponentParameter(14, "Note", "Every change to service lines, service authorisations, claims and funders, kept 7 years. Scoped to the clients in teams you can see; funder changes belong to no client and are shown to everyone.");
        __builder.AddComponentParameter(15, "CountNoun", new GridCountNoun("change", "changes"));
        __builder.AddComponentParameter(16, "EmptyTitle", "No history recorded");
        __builder.AddComponentParameter(17, "EmptyNote", "Changes appear here as they are made. Nothing is written to this log by the system itself.");
        // Keeps the grid instance so that BuildExport can ask it for the rows as shown.
        __builder.AddComponentReferenceCapture(18, value => _grid = (DsDataGrid<FundingHistoryRow>)value);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Hands LoadAsync to the tracker as the reload callback; the returned source later reports
        // each successful load.
        _freshnessSource = Freshness?.Register(LoadAsync);
    }

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The change log as it is read: every row the grid holds, each
    /// cell the same text the row shows.
    /// </summary>
    public CsvExport? BuildExport() => _grid?.BuildExport("Funding history");

    /// <summary>
    /// A load that failed leaves the grid empty. This banner says what
    /// the blank means, so staff do not read it as an empty history.
    /// </summary>
    private RenderFragment? FailureContent =>
        _failure is not null
            ? (RenderFragment)(__b =>
            {
                __b.OpenComponent<DsStateInlineError>(19);
                __b.AddComponentParameter(20, "Title", "The history did not load");
                __b.AddComponentParameter(21, "Message", _failure);
                __b.AddAttribute(22, "ChildContent", (RenderFragment)(__c =>
                {
                    __c.OpenElement(23, "button");
                    __c.AddAttribute(24, "class", "pctl");
                    __c.AddAttribute(25, "type", "button");
                    // Calls LoadAsync directly, which clears _failure before retrying, so the
                    // banner goes away while the load runs.
                    __c.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                    __c.AddContent(27, "Try again");
                    __c.CloseElement();
                }));
                __b.CloseComponent();
            })
            : null;

    protected override async Task OnParametersSetAsync()
    {
        // A parent re-render with the same Version does not refetch; only a changed Version does.
        if (_loadedVersion == Version) return;
        _loadedVersion = Version;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Shows the loading state and hides any earlier error before the fetch starts.
        _loading = new("Loading the history", null);
        _failure = null;
        try
        {
            // The fetch, the ShowLog callback and the completion callback all run under the same
            // cache key, which carries the 300-entry limit.
            await Kept.RunAsync(
                "funding.history|300",
                () => Api.GetFundingLogAsync(300),
                log => ShowLog(log),
                () =>
                {
                    // Clears the loading state and asks for a render from inside the callback,
                    // before RunAsync returns.
                    _loading = null;
                    StateHasChanged();
                },
                null);
        }
        catch (Exception ex)
        {
            // Empties the rows so stale history is not shown next to the error banner.
            _rows = [];
            _failure = ex.ToUserMessage();
        }
        finally
        {
            // Clears the loading state whatever happened, including after a failure.
            _loading = null;
        }
    }

    /// <summary>
    /// Created once on first use from the injected provider, then reused for each reload of this
    /// component.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    /// <summary>
    /// The log as rows: the stored category as its label, the amount
    /// formatted, the actor named, and a local timestamp with its
    /// ticks behind it for sorting.
    /// </summary>
    private void ShowLog(List<FundingAuditDto> log)
    {
        _rows = log.Select(a =>
        {
            // The tick sort key comes from the unconverted OccurredAt, so the order does not
            // depend on the New Zealand time shown.
            var when = NzClock.ToNz(a.OccurredAt);
            return new FundingHistoryRow(
                a.Id,
                when.ToString("d MMM yyyy HH:mm"),
                a.OccurredAt.Ticks,
                Label(a.Category),
                a.Description ?? "",
                a.ClientName is { Length: > 0 } c ? c : "The organisation",
                a.Amount is { } amt ? amt.ToString("C") : "—",
                a.Amount ?? 0,
                a.PerformedByName is { Length: > 0 } who ? who : "Not recorded");
        }).ToList();
        // Reports only a successful mapping; a failed load never reaches this line.
        _freshnessSource?.Loaded();
    }

    /// <summary>The stored category, as the words staff read.</summary>
    private static string Label(string category) => Raldalio.Core.Audit.FundingAuditWords.Label(category);

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
}

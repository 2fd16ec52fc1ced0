using EvtaRel.UI.Components;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

/// <summary>
/// The direct credit queue. A direct credit is the collection of lines the bank is asked to pay
/// in one request, so the grid here is one line per direct credit.
/// A new direct credit collects every confirmed claim that does not already have one, so the pane
/// also shows how many confirmed claims are waiting and the money they hold: without that it reads
/// as an empty queue with no hint that a new direct credit has somewhere to come from.
/// </summary>
public class DirectCreditsPane : ComponentBase, IDisposable
{
    private List<DirectCreditRow> _rows = new();
    private DirectCreditPoolDto _pool = new();
    private KeptLoad? _kept;
    /// <summary>
    /// The kept load is created from the service provider on first use and reused for every later
    /// read.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private DsDataGrid<DirectCreditRow>? _grid;

    // Sorted by reference on mount.
    private static readonly GridSort _initialSort = new("ref", true);

    // One column per line of what a direct credit is: what it is called, what stage it is at,
    // the tally of lines, the total, the claims period it settles, the bank file it belongs to,
    // and when it was paid.
    private static readonly IReadOnlyList<GridColumn<DirectCreditRow>> _columns = new GridColumn<DirectCreditRow>[]
    {
        new()
        {
            // Sorting uses ReferenceSort rather than the shown text, so "oldest first" and "newest
            // first" follow that value.
            Key = "ref", Label = "Direct credit", Width = "200px",
            Value = r => r.Reference,
            Sub = r => r.ReferenceSub,
            Mono = true,
            Noun = "direct credit", SortValue = r => r.ReferenceSort,
            SortLabels = ("oldest first", "newest first"),
        },
        new()
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "150px",
            Value = r => r.Status, Filter = true, Groupable = true, Noun = "status",
            AllLabel = "Any status",
            Render = row => builder =>
            {
                builder.OpenComponent<DsStatusDot>(0);
                // A tone with no mapped key falls back to neutral, so the dot still renders.
                builder.AddComponentParameter(1, "Tone", FundingTones.Key(row.Tone) ?? "neutral");
                builder.AddComponentParameter(2, "Label", row.Status);
                builder.CloseComponent();
            },
        },
        new()
        {
            Key = "lines", Label = "Lines", Width = "150px", Value = r => r.Lines, Sub = r => r.LinesSub,
            Align = "end", Mono = true, Noun = "line count", SortValue = r => r.LinesSort,
            SortLabels = ("fewest first", "most first"),
        },
        new()
        {
            Key = "total", FilterSection = "Money", Label = "Total", Width = "180px",
            Value = r => r.Total, Align = "end", Mono = true, Noun = "total", SortValue = r => r.TotalSort,
            SortLabels = ("smallest first", "largest first"),
            FilterKind = GridFilterKind.Range, RangeKind = GridRangeKind.Number,
            RangeValue = r => r.TotalSort,
            Sum = true, SumLabel = "with GST", SumValue = r => r.TotalSort, SumFormat = n => FundingText.Cents(n),
        },
        new()
        {
            Key = "period", FilterSection = "When", Label = "Claims period", Width = "170px",
            Value = r => r.Period, Mono = true, Tone = "muted", Noun = "claims period", SortValue = r => r.PeriodSort,
            FilterKind = GridFilterKind.Range, RangeValue = r => r.PeriodSort is 0 ? null : r.PeriodSort,
        },
        new()
        {
            Key = "file", FilterSection = "Money", Label = "Bank file", Width = "205px",
            Value = r => r.File, Sub = r => r.FileSub, Mono = true, Tone = "muted",
            Noun = "bank file date", SortValue = r => r.FileSort,
            FilterKind = GridFilterKind.Range, RangeValue = r => r.FileSort is 0 ? null : r.FileSort,
        },
        new()
        {
            Key = "ran", FilterSection = "Status", Label = "Paid", Width = "205px",
            Value = r => r.Ran, Sub = r => r.RanSub, Mono = true, Tone = "muted",
            Noun = "paid date", SortValue = r => r.RanSort,
            FilterKind = GridFilterKind.Range, RangeValue = r => r.RanSort is 0 ? null : r.RanSort,
        },
        GridColumn<DirectCreditRow>.RecordId(r => r.Id),
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An open direct credit replaces the whole queue. The grid is not rendered while a record
        // is open.
        if (_record is { } record)
        {
            builder.OpenComponent<DirectCreditRecordView>(0);
            builder.AddComponentParameter(1, "Record", record);
            builder.AddComponentParameter(2, "CanRun", CanRun);
            builder.AddComponentParameter(3, "OnBack", EventCallback.Factory.Create(this, new Action(Close)));
            builder.AddComponentParameter(4, "OnMoved", EventCallback.Factory.Create(this, new Func<Task>(ReopenAsync)));
            builder.AddComponentParameter(5, "OpenRecord", EventCallback.Factory.Create<string>(this, OpenRecord));
            builder.AddComponentParameter(6, "CanOpenPaymentInformation", CanOpenPaymentInformation);
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "pr");
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "pr-card");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pr-mount");
        builder.OpenComponent<DsDataGrid<DirectCreditRow>>(13);
        // This key names the grid's saved state, so sort and filters are kept under it.
        builder.AddComponentParameter(14, "StateKey", "payments.directcredits");
        builder.AddComponentParameter(15, "Columns", _columns);
        builder.AddComponentParameter(16, "Rows", (IReadOnlyList<DirectCreditRow>)_rows);
        // Rows are keyed by Id so the grid keeps each row's identity across reloads.
        builder.AddComponentParameter(17, "RowKey", new Func<DirectCreditRow, object>(r => r.Id));
        builder.AddComponentParameter(18, "SearchPlaceholder", "Search a direct credit or the person who ran it");
        builder.AddComponentParameter(19, "InitialSort", _initialSort);
        // A click opens the direct credit by Id, fetching it fresh rather than using the row's
        // values.
        builder.AddComponentParameter(20, "OnRowClick", EventCallback.Factory.Create<DirectCreditRow>(this, r => OpenAsync(r.Id)));
        builder.AddComponentParameter(21, "Loading", _loading);
        builder.AddComponentParameter(22, "Failure", FailureContent);
        builder.AddComponentParameter(23, "TotalNote", "direct credits");
        builder.AddComponentParameter(24, "EmptyTitle", EmptyTitle);
        builder.AddComponentParameter(25, "EmptyNote", EmptyNote);
        // Keep the grid reference so BuildExport can ask the grid for exactly the rows it is
        // showing.
        builder.AddComponentReferenceCapture(26, grid => _grid = (DsDataGrid<DirectCreditRow>)grid);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The open error sits outside the grid card, so it shows alongside the queue rather than
        // replacing it.
        if (!string.IsNullOrEmpty(_error))
        {
            builder.OpenComponent<DsStateInlineError>(27);
            builder.AddComponentParameter(28, "Title", "That did not go through");
            builder.AddComponentParameter(29, "Message", _error);
            builder.CloseComponent();
        }

        builder.CloseElement();
    }

    /// <summary>Whether to offer running a direct credit. The page decides.</summary>
    [Parameter] public bool CanRun { get; set; }

    /// <summary>The pending and queue counts the shell's tab pills show.</summary>
    [Parameter] public EventCallback<(int? Pending, int? Count)> CountChanged { get; set; }

    /// <summary>The confirmed claims still waiting, told up so the page can enable Run.</summary>
    [Parameter] public EventCallback<DirectCreditPoolDto> PoolChanged { get; set; }

    /// <summary>Bumps on a payment change; a new value reads the queue again.</summary>
    [Parameter] public int Version { get; set; }

    // -1 to start, because the page's version starts at 0 and the first read must not skip it.
    private int _appliedVersion = -1;

    // Raised once the open direct credit has changed and the queue was read again.
    [Parameter] public EventCallback OnMoved { get; set; }

    /// <summary>A claim or an agreement opened from a direct credit's screen, handed up.</summary>
    [Parameter] public EventCallback<string> OpenRecord { get; set; }

    /// <summary>Whether the person may open the Payment information a line was paid on.</summary>
    [Parameter] public bool CanOpenPaymentInformation { get; set; }

    /// <summary>What the grid is showing, for the page's Export all, or null while a direct credit is open.</summary>
    public Raldalio.Client.Export.CsvExport? BuildExport()
    {
        // With a record open the grid is not on screen, so there is nothing to export.
        if (_record is not null) return null;
        return _grid?.BuildExport("Direct credits");
    }

    // The read that failed, so the queue says why it is empty rather than quietly showing no
    // rows. Null while loading and once a read succeeded.
    private string? _failure;

    private string? Failure => _failure;

    private RenderFragment? FailureContent => _failure is { } failure ? builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "The direct credits did not load");
        builder.AddComponentParameter(2, "Message", failure);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(4, "button");
            content.AddAttribute(5, "class", "pctl");
            content.AddAttribute(6, "type", "button");
            // Try again reruns the same load, which clears this failure before it reads.
            content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            content.AddContent(8, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    } : null;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// LoadAsync already calls StateHasChanged. Calling it again through InvokeAsync puts the final
    /// render on the renderer's context, whatever calls this refresh.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Register with the freshness tracker only once, even though parameters are set many
        // times. Dispose releases this registration. If no tracker cascades in, nothing registers,
        // and a later parameter set will try again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // Each new Version reads the queue once. A parameter set with the Version already applied
        // returns here, so re-renders from the page do not trigger another read.
        if (_appliedVersion == Version) return;
        _appliedVersion = Version;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _loading = new("Loading the direct credits");
        // Reset the failure before reading, so Try again removes the error panel while the new
        // read runs.
        _failure = null;
        StateHasChanged();
        try
        {
            // The read and the apply run under one key. The third callback clears the loading
            // state from inside the kept load, so the grid stops showing loading as soon as the
            // read settles.
            await Kept.RunAsync("payments.direct-credits",
                async () =>
                {
                    // Rows are read first and the pool second, in sequence. If either call throws,
                    // neither is applied and the catch below runs.
                    var rows = await Api.GetDirectCreditsAsync();
                    var pool = await Api.GetDirectCreditPoolAsync();
                    return new DirectCreditsRead(rows, pool);
                },
                async read =>
                {
                    _rows = read.Rows.Select(r => new DirectCreditRow(r)).ToList();
                    _pool = read.Pool;
                    _freshnessSource?.Loaded();
                    // Both pills get the row count. The pane has no separate pending figure of its
                    // own.
                    await CountChanged.InvokeAsync((_rows.Count, _rows.Count));
                    await PoolChanged.InvokeAsync(_pool);
                },
                () =>
                {
                    _loading = null;
                    StateHasChanged();
                });
        }
        catch (Exception error)
        {
            // Clear the rows on failure so the grid shows the failure content instead of rows from
            // an earlier read.
            _rows = new();
            _failure = error.ToUserMessage();
            // Say the queue is empty, because it is. Without this the tab kept its last
            // count and still read as a queue with rows in it.
            await CountChanged.InvokeAsync((null, null));
        }
        finally
        {
            // The loading state is cleared here as well, so the grid never stays in loading after
            // a throw.
            _loading = null;
            StateHasChanged();
        }
    }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    private string? _error;

    /// <summary>What the grid says while the queue loads.</summary>
    private GridLoading? _loading;

    // The direct credit that is open, shown in place of the queue.
    private DirectCreditRecordDto? _record;

    /// <summary>Open a direct credit in place of the queue.</summary>
    public async Task OpenAsync(int id)
    {
        _error = null;
        try
        {
            _record = await Api.GetDirectCreditAsync(id);
            // A null result leaves the queue showing, with the inline error below it instead of an
            // empty record view.
            if (_record is null) _error = "That direct credit could not be opened.";
        }
        catch (Exception error) { _error = error.ToUserMessage(); }
        StateHasChanged();
    }

    /// <summary>Read the queue again and open the same direct credit in its new state.</summary>
    private async Task ReopenAsync()
    {
        // Take the id before reloading so the same direct credit is reopened in its new state. If
        // none was open, this only reloads the queue.
        var id = _record?.Record.Id;
        await LoadAsync();
        // OpenAsync reads the record fresh, so the view shows the state after the move rather than
        // the copy held before it.
        if (id is { } reopened) await OpenAsync(reopened);
        // The page hears of the move only after the queue and the record have both been read
        // again.
        await OnMoved.InvokeAsync();
    }

    /// <summary>Back to the queue.</summary>
    public void Close()
    {
        _record = null;
        StateHasChanged();
    }

    // What the empty queue says depends on whether there is anything to turn into one. Saying
    // "Nothing here" leaves a person waiting for rows that are never coming, when the queue
    // is empty because there are no confirmed claims behind it.
    private string EmptyTitle => _pool.Waiting > 0 ? "No direct credit is open" : "No direct credits yet";

    /// <summary>
    /// For example, with Waiting at 3, the note reads "3 claims are confirmed and waiting",
    /// followed by the pool total formatted as money. With Waiting at 0 it explains that nothing is
    /// confirmed yet.
    /// </summary>
    private string EmptyNote => _pool.Waiting > 0

        ? $"{_pool.Waiting} claims are confirmed and waiting, {FundingText.Cents(_pool.Total)} including GST. "
          + "New direct credit opens one and puts all of them on it, grouped into the rows the bank gets."
        : "A direct credit takes every confirmed claim in the queue. Nothing is confirmed yet, so there is nothing for one to pay.";

    /// <summary>
    /// Pairs the two reads so they are applied together in one step.
    /// </summary>
    private sealed record DirectCreditsRead(List<DirectCreditRowDto> Rows, DirectCreditPoolDto Pool);
}

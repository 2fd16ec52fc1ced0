using Raldalio.Application.DTOs.Payroll;
using EvtaRel.UI.Components;
using EvtaRel.UI.Forms;
using EvtaRel.UI.Services;
using Raldalio.Client.Funding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// The expense claims awaiting pay · the 'payroll.expenses' read (GET /api/payroll/expenses) laid into the
/// workspace's own DsDataGrid, so the block sits above a pay run's pay steps and reads as the worklist it is.
/// Clicking a claim opens the claim inside the block, with a way back, not on a page of its own. Hidden from a
/// viewer the read refuses.
/// </summary>
public class PayrollExpensesPane : ComponentBase, IDisposable
{
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    // The reads a user already has, kept and set down rather than thrown away and remade · created the first
    // time it is used.
    private EvtaRel.UI.Services.KeptLoad Kept => _kept ??= EvtaRel.UI.Services.KeptLoad.For(Provider);
    private EvtaRel.UI.Services.KeptLoad? _kept;

    /// <summary>What the block reports when its list lands, so the page's pill counts the claims waiting ·
    /// including zero.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }
    /// <summary>The block can be open while the thing around it changes · after loading its list it says so,
    /// so the freshness strip can ask it again rather than wait for the page around it.</summary>
    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;

    /// <summary>Worklist narrowing: only the claims approved and not yet carried into a pay run
    /// (Standing = ToBePaid), narrowed from the same read, without the tiles.</summary>
    [Parameter] public bool ToBePaidOnly { get; set; }

    private List<PayrollExpenseDto>? _rows;
    private string? _failure;
    private bool _hidden;
    private GridLoading? _loading = new("Reading the expense claims");
    private static readonly GridSort _initialSort = new("submitted", Descending: true);
    /// <summary>What the grid says about itself when it shows every claim.</summary>
    private const string GridNote = "Each claim with the staff member who made it, what it comes to and where it stands. Waiting for approval names the manager it waits on. To be paid goes on the next pay run, and is paid when the run is closed.";

    /// <summary>The claim open in the block · null when the block shows the claims.</summary>
    private int? _openId;

    // The claims read from GET /api/payroll/expenses · narrowed to those to be paid when asked.
    private IReadOnlyList<PayrollExpenseDto> Rows => ToBePaidOnly
        ? (_rows ?? new()).Where(r => r.Standing == PayrollExpenseStanding.ToBePaid).ToList()
        : _rows ?? new List<PayrollExpenseDto>();
    /// <summary>
    /// Counts for a single standing, taken after any ToBePaidOnly narrowing.
    /// </summary>
    private List<PayrollExpenseDto> Of(PayrollExpenseStanding standing) => Rows.Where(r => r.Standing == standing).ToList();

    /// <summary>
    /// Null when there is no failure, so the grid shows its rows. Otherwise the error carries a Try
    /// again button that reruns the same load.
    /// </summary>
    private RenderFragment? FailureContent => _failure is null ? null : (RenderFragment)(b =>
    {
        b.OpenComponent<DsStateInlineError>(0);
        b.AddComponentParameter(1, nameof(DsStateInlineError.Title), "The expense claims did not load");
        b.AddComponentParameter(2, nameof(DsStateInlineError.Message), _failure);
        b.AddComponentParameter(3, nameof(DsStateInlineError.ChildContent), (RenderFragment)(c =>
        {
            c.OpenElement(0, "button"); c.AddAttribute(1, "class", "pctl"); c.AddAttribute(2, "type", "button");
            c.AddAttribute(3, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, LoadAsync));
            c.AddContent(4, "Try again"); c.CloseElement();
        }));
        b.CloseComponent();
    });

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "pay-pane");
        b.OpenElement(2, "div"); b.AddAttribute(3, "class", "pay-step-pane");
        if (_hidden)
        {
            b.OpenComponent<DsStateInlineError>(4);
            b.AddComponentParameter(5, nameof(DsStateInlineError.Title), "Expenses are payroll's");
            b.AddComponentParameter(6, nameof(DsStateInlineError.Message), "They show to people who can view payroll or view expense claims.");
            b.CloseComponent();
        }
        else
        {
            if (_openId is int id)
            {
                // The open claim, above the grid, which stays in place hidden so its state survives the way back.
                b.OpenElement(7, "div"); b.AddAttribute(8, "class", "pay-claim");
                b.OpenComponent<FormRecordView>(9);
                b.AddComponentParameter(10, nameof(FormRecordView.Id), id);
                b.AddComponentParameter(11, nameof(FormRecordView.BackTo), "Expenses");
                b.AddComponentParameter(12, nameof(FormRecordView.OnBack), EventCallback.Factory.Create(this, CloseClaimAsync));
                // A claim opened from inside the open claim replaces it in the block rather than
                // leaving the block.
                b.AddComponentParameter(13, nameof(FormRecordView.OnOpen), EventCallback.Factory.Create<int>(this, i => _openId = i));
                // Keyed by the claim's id, so opening a different claim, including one reached
                // through OnOpen, builds a fresh view instead of reusing the old one's state.
                b.SetKey(id);
                b.CloseComponent();
                b.CloseElement();
            }
            b.OpenElement(14, "div"); b.AddAttribute(15, "class", "pay-grid");
            // The grid stays in the tree while a claim is open, hidden with display:none rather
            // than removed. Its search, filters and sort are still in place on the way back.
            b.AddAttribute(16, "style", _openId is null ? null : "display:none");
            b.OpenComponent<DsDataGrid<PayrollExpenseDto>>(17);
            // The narrowed list keeps its grid state under its own key, so its filters and sort do
            // not carry over into the full list, and the reverse.
            b.AddComponentParameter(18, "StateKey", ToBePaidOnly ? "payroll.run.expenses-waiting" : "payroll.expenses");
            b.AddComponentParameter(19, "Title", "Expense claims");
            b.AddComponentParameter(20, "Toolbar", GridToolbar.Full);
            // Tiles split claims by where they stand, so they are left off when the list is
            // already narrowed to one standing.
            b.AddComponentParameter(21, "Tiles", ToBePaidOnly ? null : Tiles);
            b.AddComponentParameter(22, "Columns", _columns);
            b.AddComponentParameter(23, "Rows", Rows);
            // Rows are keyed by record id, so a reload that reorders or changes the list keeps
            // each row matched to its own claim.
            b.AddComponentParameter(24, "RowKey", (Func<PayrollExpenseDto, object>)(r => r.RecordId));
            b.AddComponentParameter(25, "OnRowClick", EventCallback.Factory.Create<PayrollExpenseDto>(this, Open));
            b.AddComponentParameter(26, "RowActions", (Func<PayrollExpenseDto, IReadOnlyList<GridMenuItem>>)RowActs);
            b.AddComponentParameter(27, "RowMenu", (Func<PayrollExpenseDto, IReadOnlyList<GridMenuItem>>)RowActs);
            b.AddComponentParameter(28, "SearchPlaceholder", "Search staff, code, client or reference");
            b.AddComponentParameter(29, "InitialSort", _initialSort);
            b.AddComponentParameter(30, "Loading", _loading);
            b.AddComponentParameter(31, "Failure", FailureContent);
            b.AddComponentParameter(32, "CountNoun", new GridCountNoun("claim", "claims"));
            b.AddComponentParameter(33, "Note", ToBePaidOnly ? "The claims approved and waiting for the pay run. Generate reads them into the pay lines, and the run marks them paid when it ends." : GridNote);
            b.AddComponentParameter(34, "EmptyTitle", ToBePaidOnly ? "No expense claims to pay" : "No expense claims");
            b.AddComponentParameter(35, "EmptyNote", ToBePaidOnly ? "No approved claim is waiting for the pay run." : "No claim is with a team leader, waiting for pay approval or waiting for the pay run. Paid claims are in the pay run's history and the Forms centre.");
            b.CloseComponent();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // Registered once even if initialisation runs again, so the tracker never holds two
        // refresh callbacks for this block. With no tracker cascaded, the block still loads but is
        // never asked to refresh.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }
    // Reloads so the count the page reads is the claims the block shows as waiting, then renders again.
    private async Task RefreshForPillAsync() { await LoadAsync(); await InvokeAsync(StateHasChanged); }
    /// <summary>
    /// Unregisters from the tracker, so a block that has gone away is not asked to reload.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Clears any earlier failure first, so a retry from the error's button shows the grid's
    /// loading state rather than the old message. The loading note is only remade when a previous
    /// load has already set it to null.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        _loading ??= new GridLoading("Reading the expense claims");
        try
        {
            // GET /api/payroll/expenses · kept, so a viewer who comes back sees what was read while it refreshes.
            await Kept.RunAsync<List<PayrollExpenseDto>>(
                "payroll.expenses",
                () => Api.GetPayrollExpensesAsync(),
                async rows =>
                {
                    _rows = rows;
                    // Marked as loaded only once rows arrive, so the freshness strip's age is the
                    // age of what the grid is showing.
                    _freshnessSource?.Loaded();
                    // After the claims are in hand · the pill counts the claims waiting on someone.
                    await CountChanged.InvokeAsync(_rows!.Count(r => r.Standing is PayrollExpenseStanding.UnderReview or PayrollExpenseStanding.ToBePaid));
                },
                () => { _loading = null; StateHasChanged(); });
        }
        catch (Raldalio.Client.ApiException ex) when ((int)ex.StatusCode is 403 or 404) { _hidden = true; }
        catch (Exception ex) { _failure = ex is Raldalio.Client.ApiException a ? a.Message : "The server did not answer. Check the connection and try again."; }
        finally { _loading = null; }
    }

    private void Open(PayrollExpenseDto r) => _openId = r.RecordId;
    // Back from an open claim · the claims are read again, because the claim's standing may have moved.
    private async Task CloseClaimAsync() { _openId = null; await LoadAsync(); }
    /// <summary>
    /// Row actions and the row menu share one list, so both offer the same single action.
    /// </summary>
    private IReadOnlyList<GridMenuItem> RowActs(PayrollExpenseDto r) => new[] { new GridMenuItem("Open the claim", () => { Open(r); StateHasChanged(); }) };
    private GridTiles<PayrollExpenseDto> Tiles => new()
    {
        Column = "standing", Label = "Where it stands", AllLabel = "Every claim",
        Order = ExpensesWords.TileOrder, Subs = ExpensesWords.TileSubs(Rows.ToList()),
    };

    /// <summary>Every column the grid can be sorted by, filtered by and asked to group by · declared once.</summary>
    /// <remarks>Cached · a getter that rebuilt the columns each time the grid asked for them would hand it a new
    /// list every render, and it would reconcile the lot.</remarks>
    private IReadOnlyList<GridColumn<PayrollExpenseDto>> _columns => _columnsBuilt ??= new GridColumn<PayrollExpenseDto>[]
    {
        // Filter only · a tile reads and narrows where a claim stands without claiming a column for it.
        new() { Key = "standing", FilterSection = "Status", FilterOnly = true, Label = "Where it stands", Export = false, Value = r => ExpensesWords.Tile(r.Standing), FilterKind = GridFilterKind.List, Groupable = true, Noun = "standing", AllLabel = "Every claim" },
        // The claim's own reference.
        new() { Key = "ref", FilterSection = "What", Label = "Claim", Rank = 9, Width = "110px", Mono = true, Value = r => r.Reference ?? "", Noun = "claim" },
        // When the claim was submitted.
        new() { Key = "submitted", FilterSection = "When", Label = "Submitted", Rank = 10, Width = "110px", Value = r => ExpensesWords.Day(r.SubmittedAt), SortValue = r => r.SubmittedAt ?? DateTime.MinValue, SortLabels = ("oldest first", "newest first"), Noun = "submission date" },
        // Who the claim is for · the name once, code beside it.
        new() { Key = "staff", FilterSection = "Who", Label = "Staff", Rank = 1, Width = "minmax(150px,1fr)", Value = r => r.Name, Sub = r => r.Code, Filter = true, Groupable = true, Noun = "staff member", AllLabel = "Every staff member" },
        // Which client the claim was made about · muted.
        new() { Key = "client", FilterSection = "Who", Label = "Client", Rank = 2, Width = "minmax(140px,1fr)", Tone = "muted", Value = r => r.ClientName ?? "", Filter = true, Noun = "client", AllLabel = "Every client" },
        // The day evidence first reached finance · ranked between the two amounts.
        new() { Key = "receipt", FilterSection = "When", Label = "Date of receipt", Rank = 7, Width = "minmax(120px,0.7fr)", Value = ExpensesWords.Receipts, SortValue = r => r.FirstReceipt ?? DateTime.MinValue, Noun = "date of receipt" },
        // The claim's category · muted, for reading a group by.
        new() { Key = "category", FilterSection = "What", Label = "Category", Rank = 5, Width = "minmax(110px,0.7fr)", Tone = "muted", Value = r => r.Category ?? "", Filter = true, Groupable = true, Noun = "category", AllLabel = "Every category" },
        // What was claimed · summed, so grouping reads what each group is owed without leaving the grid.
        new() { Key = "claimed", Label = "Claimed", Rank = 3, Width = "100px", Align = "end", Mono = true, Value = r => FundingText.Cents(r.Claimed), SortValue = r => r.Claimed, Sum = true, SumValue = r => r.Claimed, SumFormat = FundingText.Cents, Noun = "amount claimed" },
        // What the claim is worth once approved · an unapproved claim sorts below every approved amount and sums as nothing.
        new() { Key = "approved", Label = "Approved", Rank = 6, Width = "110px", Align = "end", Mono = true, Value = ExpensesWords.Approved, Sub = ExpensesWords.ApprovedSub, SortValue = r => r.Approved ?? -1, Sum = true, SumValue = r => r.Approved ?? 0, SumFormat = FundingText.Cents, Noun = "amount approved" },
        // The funding purpose straight off the record.
        new() { Key = "purpose", FilterSection = "What", Label = "Funding purpose", Rank = 11, Width = "minmax(140px,0.8fr)", Tone = "muted", Value = r => r.FundingPurpose ?? "", Filter = true, Groupable = true, Noun = "funding purpose", AllLabel = "Every funding purpose" },
        // The evidence the claim carries, counted.
        new() { Key = "receipts", Label = "Receipts", Rank = 12, Width = "100px", Tone = "muted", Value = r => ExpensesWords.ReceiptsCount(r.Receipts), SortValue = r => r.Receipts, Noun = "receipts" },
        // Standing as its own column, with the status dot.
        new() { Key = "status", Label = "Status", FilterSection = "Status", Rank = 4, Width = "minmax(150px,0.9fr)", Value = r => r.Status, Render = r => b =>
        {
            b.OpenComponent<DsStatusDot>(0);
            b.AddComponentParameter(1, nameof(DsStatusDot.Tone), ExpensesWords.Tone(r.Standing));
            b.AddComponentParameter(2, nameof(DsStatusDot.Label), r.Status);
            b.CloseComponent();
        }, Filter = true, Groupable = true, Noun = "status", AllLabel = "Any status" },
        // Who the claim is with right now, and since when.
        new() { Key = "where", FilterSection = "Who", Label = "With", Rank = 8, Width = "minmax(160px,1fr)", Value = ExpensesWords.Where, Sub = r => r.Since is { } d ? "Since " + ExpensesWords.Day(d) : null!, SortValue = r => r.Since ?? DateTime.MinValue, Filter = true, Groupable = true, Noun = "who it is with", AllLabel = "Anyone" },
        // The record's own ID, last.
        GridColumn<PayrollExpenseDto>.RecordId(r => r.RecordId, "ID"),
    };
    /// <summary>
    /// Stays null until the grid first asks for columns, then the same array is handed back on
    /// every render.
    /// </summary>
    private GridColumn<PayrollExpenseDto>[]? _columnsBuilt;
}

/*
 * Shows funding payment records either as a filterable, sortable grid or, once one is opened, as
 * that record's detail panel in place of the grid. The shared state it reads (Panel, Rows, All,
 * Loading, Failure, the team settings) and the load, open, close and pop-out operations are
 * inherited from FundingPaneBase. This class supplies the columns, the fetch, the "payee" kind and
 * the callback wiring. A row click, a row menu entry, a correction and a request from the shell
 * all end the same way: a new PaymentPanel is built from the row's Source. The grid reference
 * captured during render backs the export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// One row per client and payee — the bank account, reference and rate belong
/// to that pair, not to the person, so the same client paid under two payees
/// has two records.
/// </summary>
public class PaymentsPane : FundingPaneBase<PaymentRow, PaymentPanel>
{
    /// <summary>
    /// The grid's starting sort. "client" must match a column Key in _columns for this to apply.
    /// </summary>
    private static readonly GridSort _initialSort = new("client", false);

    /// <summary>
    /// Static, so one column set serves every instance. Each Key is the handle used by sorting and
    /// filters. A column whose FilterSection is left unset gets no filter section of its own.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<PaymentRow>> _columns =
    [
        new()
        {
            // Only the client column filters through a picker; the others that filter use Filter =
            // true.
            Key = "client", FilterSection = "Who", Label = "Client", Width = "minmax(160px,1.2fr)",
            Value = r => r.Client, Sub = r => r.Codes,
            FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "client",
        },
        new()
        {
            Key = "payee", FilterSection = "Who", Label = "Paid to", Width = "minmax(160px,1.2fr)",
            Value = r => r.Payee, Sub = r => r.Archived ? "retired" : null, Tone = "muted",
            Filter = true, Groupable = true, Noun = "payee", AllLabel = "Any payee",
        },
        new()
        {
            Key = "account", Label = "Bank account", Width = "minmax(170px,1fr)",
            Value = r => r.BankAccount, Sub = r => r.BankSub, Mono = true, Tone = "muted",
            Sortable = false,
        },
        new()
        {
            Key = "purpose", FilterSection = "Money", Label = "Purpose", Width = "minmax(120px,0.8fr)",
            Value = r => r.Purpose, Tone = "muted",
            Filter = true, Groupable = true, Noun = "purpose", AllLabel = "Any purpose",
        },
        new()
        {
            Key = "rate", Label = "Rate", Width = "120px",
            Value = r => r.Rate, Sub = r => r.RateSub,
            Align = "end", Mono = true, SortValue = r => r.RateSort,
            SortLabels = ("lowest first", "highest first"),
            Noun = "rate",
        },
        new()
        {
            Key = "gst", FilterSection = "Money", Label = "GST claimed", Width = "116px",
            Value = r => r.Gst, Tone = "muted",
            Filter = true, Noun = "GST claimed", AllLabel = "Either",
        },
        new()
        {
            Key = "direct", FilterSection = "Money", Label = "Paid direct", Width = "104px",
            Value = r => r.Direct, Tone = "muted",
            Filter = true, Noun = "direct payment", AllLabel = "Either",
        },
        new()
        {
            Key = "status", FilterSection = "Status", Label = "Status", Width = "140px",
            Value = r => r.Status,
            Filter = true, Groupable = true, Noun = "status", AllLabel = "Any status",
            Render = row => builder =>
            {
                // Draws the status as a dot. FundingTones.Key maps the row's tone, and the dot
                // falls back to "neutral" when that returns null.
                builder.OpenComponent<DsStatusDot>(0);
                builder.AddComponentParameter(1, "Tone", FundingTones.Key(row.Tone) ?? "neutral");
                builder.AddComponentParameter(2, "Label", row.Status);
                builder.CloseComponent();
            },
        },
        GridColumn<PaymentRow>.RecordId(r => r.Id),
    ];

    /// <summary>
    /// Set by the reference capture at the end of the grid branch, so it stays null until the grid
    /// has rendered once.
    /// </summary>
    private DsDataGrid<PaymentRow>? _grid;
    protected override string LoadingTitle => "Loading the payment information";

    /// <summary>
    /// One of two trees renders: the open panel or the grid. The return after the panel keeps the
    /// grid from rendering under it. Sequence numbers run on from the panel branch into the grid
    /// branch so no two frames share a number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Panel is { } panel)
        {
            builder.OpenComponent<PaymentPanelView>(0);
            builder.AddComponentParameter(1, "Panel", panel);
            builder.AddComponentParameter(2, "CanOpenContractor", CanOpenContractor);
            builder.AddComponentParameter(3, "CanPopOut", Popout.CanPopOut);
            builder.AddComponentParameter(4, "CanReview", CanReview);
            builder.AddComponentParameter(5, "CanFinance", CanFinance);
            // A decision on the record reloads the whole list through the base LoadAsync.
            builder.AddComponentParameter(6, "OnDecided", EventCallback.Factory.Create(this, LoadAsync));
            // A correction goes through ReopenAsync, which reloads and then opens the same id
            // again.
            builder.AddComponentParameter(7, "OnCorrected", EventCallback.Factory.Create<int>(this, ReopenAsync));
            builder.AddComponentParameter(8, "OnPopOut", EventCallback.Factory.Create(this, () =>
            {
                // The kind "payee" is the same string that Lists and HasOpen accept. With client
                // "A" and payee "B", the window title is "Payment information · A · B".
                PopOut("payee", panel.Id, "Payment information · " + panel.Source.ClientName + " · " + panel.Payee, panel);
            }));
            builder.AddComponentParameter(9, "OnBack", EventCallback.Factory.Create(this, ClosePanel));
            builder.AddComponentParameter(10, "OnOpenContractor", EventCallback.Factory.Create<int>(this, OpenContractor));
            builder.CloseComponent();
            return;
        }

        builder.OpenComponent<DsDataGrid<PaymentRow>>(11);
        builder.AddComponentParameter(12, "StateKey", "funding.payments");
        builder.AddComponentParameter(13, "TeamMenu", TeamMenu);
        builder.AddComponentParameter(14, "OutsideTeam", OutsideTeam);
        builder.AddComponentParameter(15, "TeamLabel", TeamLabel);
        builder.AddComponentParameter(16, "Updating", Updating);
        builder.AddComponentParameter(17, "Columns", _columns);
        builder.AddComponentParameter(18, "Rows", Rows);
        // Rows are keyed by record id, so one client under two payees still gives two distinct
        // rows.
        builder.AddComponentParameter(19, "RowKey", new Func<PaymentRow, object>(r => r.Id));
        builder.AddComponentParameter(20, "SearchPlaceholder", "Search client, payee, account or reference");
        builder.AddComponentParameter(21, "InitialSort", _initialSort);
        builder.AddComponentParameter(22, "OnRowClick", EventCallback.Factory.Create<PaymentRow>(this, r =>
        {
            // Each click builds a fresh panel from the row's source DTO rather than reusing an
            // earlier one.
            Open(new PaymentPanel(r.Source));
        }));
        builder.AddComponentParameter(23, "RowMenu", new Func<PaymentRow, IReadOnlyList<GridMenuItem>>(RowMenuOf));
        builder.AddComponentParameter(24, "Loading", Loading);
        builder.AddComponentParameter(25, "Failure", FailureContent);
        builder.AddComponentParameter(26, "Note", "one record per client and payee — the account, reference and rate are the client's · contact details are on Contractors · paid direct means into the payee's own account");
        builder.AddComponentParameter(27, "TotalNote", "payment information records");
        builder.AddComponentParameter(28, "EmptyTitle", "No payment information recorded");
        builder.AddComponentParameter(29, "EmptyNote", "Without a record here a claim for this client has nowhere to pay.");
        // Keeps the grid instance so BuildExport can ask it for what is currently shown.
        builder.AddComponentReferenceCapture(30, value => _grid = (DsDataGrid<PaymentRow>)value);
        builder.CloseComponent();
    }

    /// <summary>The grid's failure state, with a retry. Null while nothing has failed.</summary>
    private RenderFragment? FailureContent => Failure is null ? null : (RenderFragment)(builder =>
    {
        builder.OpenComponent<DsStateInlineError>(31);
        builder.AddComponentParameter(32, "Title", "The payment information did not load");
        builder.AddComponentParameter(33, "Message", Failure);
        builder.AddAttribute(34, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(35, "button");
            content.AddAttribute(36, "class", "pctl");
            content.AddAttribute(37, "type", "button");
            // Retry is handed to the base RetryAsync; this pane only draws the button.
            content.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
            content.AddContent(39, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    });

    /// <summary>
    /// Passed to the editor so it can open a contractor.
    /// </summary>
    [Parameter] public EventCallback<int> OpenContractor { get; set; }

    /// <summary>What is on screen now, for the export. Null before the grid arrives.</summary>
    public Raldalio.Client.Export.CsvExport? BuildExport() => _grid?.BuildExport("Payment information");

    /// <summary>
    /// Passed straight to the panel view; nothing in this pane checks it.
    /// </summary>
    [Parameter] public bool CanOpenContractor { get; set; }

    // The editor's two action rows, both off by default.
    [Parameter] public bool CanReview { get; set; }
    [Parameter] public bool CanFinance { get; set; }

    /// <summary>
    /// Fetches every payment-information record and wraps each DTO in a PaymentRow, which is the
    /// shape the columns read.
    /// </summary>
    protected override async Task<List<PaymentRow>> FetchAsync() => (await Api.GetFundingPaymentInformationAsync()).Select(r => new PaymentRow(r)).ToList();
    /// <summary>
    /// Team filtering reads each row's TeamIds.
    /// </summary>
    protected override int[] TeamIdsOf(PaymentRow row) => row.TeamIds;
    /// <summary>
    /// This pane answers only for the "payee" kind, the same kind its pop-outs use.
    /// </summary>
    protected override bool Lists(string kind) => kind == "payee";
    /// <summary>
    /// True only when the open panel shows that id. A grid with no panel open answers false.
    /// </summary>
    protected override bool HasOpen(string kind, int id) => kind == "payee" && Panel?.Id == id;

    /// <summary>
    /// After a correction, reloads the list and reopens the record if it is
    /// still there.
    /// </summary>
    private async Task ReopenAsync(int id)
    {
        // The reload comes first so the reopened panel is built from the corrected data. If the id
        // is gone after reloading, nothing is opened.
        await LoadAsync();
        PaymentRow? row = All.FirstOrDefault(r => r.Id == id);
        if (row is not null) Open(new PaymentPanel(row.Source));
    }

    /// <summary>
    /// When popping out is not possible, the row gets an empty menu rather than an entry that
    /// cannot work.
    /// </summary>
    private IReadOnlyList<GridMenuItem> RowMenuOf(PaymentRow row) => !Popout.CanPopOut ? [] :
    [
        new GridMenuItem("Open in a new window", () => PopOut(
            "payee", row.Id, "Payment information · " + row.Client + " · " + row.Payee, new PaymentPanel(row.Source))),
    ];

    /// <summary>
    /// The shell asking for a record to come up without a click on it.
    /// </summary>
    [Parameter] public int? RequestedId { get; set; }
    [Parameter] public EventCallback<bool> RequestHandled { get; set; }

    /// <summary>
    /// The base runs first. After that, any pending request opens its record once the data is
    /// loaded.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        // Without a requested id there is nothing beyond the base behaviour.
        if (RequestedId is not { } id) return;
        // The rows may not have been fetched yet when the request arrives, so loading is awaited
        // before the lookup.
        await EnsureLoadedAsync();
        PaymentRow? row = All.FirstOrDefault(r => r.Id == id);
        if (row is not null) Open(new PaymentPanel(row.Source));
        // Reports true only when the record was found and opened, so the shell can tell a stale id
        // from a success.
        await RequestHandled.InvokeAsync(row is not null);
    }
}

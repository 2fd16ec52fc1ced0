/*
 * Shows the organisation's processed claims for a chosen date range in a data grid, or a single
 * claim's panel in place of the grid when one is open. FetchAsync asks the funding API for the
 * claims between _from and _to, folds them with ClaimSplitFold and wraps each one in a ClaimRow;
 * the inherited base members hold the rows, the open panel and the loading state. Editing the date
 * fields or picking a preset rewrites the range, closes any panel and calls RetryAsync. A parent
 * can ask for one claim by id, which is opened after the rows have loaded, or for a payee filter,
 * which is held until OnAfterRender because the grid reference exists only once the grid has
 * rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Export;
using Raldalio.Client.Funding;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Funding;

/// <summary>
/// The organisation's processed claims across all clients for the selected period. A row
/// opens the claim in a side panel.
/// </summary>
public class ClaimsPane : FundingPaneBase<ClaimRow, ClaimPanel>
{
    /// <summary>
    /// Both callbacks receive an id. OpenClient is invoked with the panel's ServiceClientId, and
    /// OpenContractor is handed unchanged to ClaimPanelView.
    /// </summary>
    [Parameter] public EventCallback<int> OpenClient { get; set; }
    [Parameter] public EventCallback<int> OpenContractor { get; set; }
    /// <summary>
    /// These permission flags are only forwarded to ClaimPanelView, and this class never checks
    /// them itself.
    /// </summary>
    [Parameter] public bool CanOpenContractor { get; set; }
    [Parameter] public bool CanReview { get; set; }
    [Parameter] public bool CanFinance { get; set; }
    [Parameter] public bool CanPay { get; set; }

    /// <summary>
    /// While this is non-null, every OnParametersSetAsync looks the id up again and reports through
    /// RequestHandled whether a matching row was found.
    /// </summary>
    [Parameter] public int? RequestedId { get; set; }
    [Parameter] public EventCallback<bool> RequestHandled { get; set; }
    /// <summary>
    /// A null or empty array is ignored. Any other value closes the panel and is applied to the
    /// "payee" column after the next render.
    /// </summary>
    [Parameter] public string[]? RequestedPayeeFilter { get; set; }
    [Parameter] public EventCallback PayeeFilterHandled { get; set; }

    /// <summary>
    /// The sort key must match a column Key below, here "paid".
    /// </summary>
    private static readonly GridSort _initialSort = new("paid", true);

    /// <summary>Column definitions.</summary>
    private static readonly IReadOnlyList<GridColumn<ClaimRow>> _columns =
    [
        new GridColumn<ClaimRow>
        {
            // Column keys are referenced elsewhere by string: "paid" by _initialSort and "payee"
            // by ApplyFilter in OnAfterRender, so renaming either key breaks those uses.
            Key = "client", Label = "Client", Value = r => r.Client,
            Sub = r => r.Code,
            Width = "minmax(160px,1.2fr)", FilterKind = GridFilterKind.Picker, FilterSection = "Who",
            Groupable = true, Noun = "client",
        },
        new GridColumn<ClaimRow>
        {
            Key = "payee", Label = "Paid to", Value = r => r.Payee,
            Rank = 2, Sub = r => r.Reference,
            Width = "minmax(170px,1.2fr)", Tone = "muted", Filter = true, FilterSection = "Who",
            Groupable = true, Noun = "payee", AllLabel = "Any payee",
        },
        new GridColumn<ClaimRow>
        {
            Key = "route", Label = "Paid into", Value = r => r.RouteWord,
            Rank = 8, Sub = r => r.RouteSub,
            Width = "160px", Tone = "muted", Filter = true, FilterSection = "Money",
            Groupable = true, Noun = "route", AllLabel = "Any route",
        },
        new GridColumn<ClaimRow>
        {
            Key = "purpose", Label = "Purpose", Value = r => r.Purpose,
            Rank = 3, Width = "minmax(120px,0.9fr)", Tone = "muted", Filter = true, FilterSection = "Money",
            Groupable = true, Noun = "purpose", AllLabel = "Any purpose",
        },
        new GridColumn<ClaimRow>
        {
            Key = "period", Label = "Service period", Value = r => r.Period,
            SortValue = r => r.PeriodSort,
            Rank = 4, Width = "170px", Mono = true, Tone = "muted", Noun = "service period",
        },
        new GridColumn<ClaimRow>
        {
            Key = "amount", Label = "Amount", Value = r => r.Amount, Sub = r => r.AmountSub,
            SortValue = r => r.AmountSort, SortLabels = ("smallest first", "largest first"),
            Width = "126px", Align = "end", Mono = true,
            FilterKind = GridFilterKind.Range, RangeKind = GridRangeKind.Number,
            RangeValue = r => r.AmountSort, Rank = 1, Noun = "amount", FilterSection = "Money",
            Sum = true, Average = true, SumValue = r => r.AmountSort, SumFormat = FundingText.Cents, SumLabel = "excl GST",
        },
        new GridColumn<ClaimRow>
        {
            Key = "invoice", Label = "Invoiced", Value = r => r.InvoiceStatus,
            Rank = 7, Width = "minmax(120px,0.7fr)", Filter = true, FilterSection = "Money",
            Groupable = true, Noun = "invoicing", AllLabel = "Any state",
            Render = row =>
                __b => { __b.OpenElement(0, "span"); __b.AddAttribute(1, "class", "finv");
                    // Blazor leaves out an attribute whose value is null, so data-none is present
                    // only when the status is exactly "Not invoiced".
                    __b.AddAttribute(2, "data-none", row.InvoiceStatus == "Not invoiced" ? "1" : null);
                    __b.AddContent(3, row.InvoiceStatus); __b.CloseElement(); __b.AddContent(4, " "); },
        },
        new GridColumn<ClaimRow>
        {
            Key = "paid", Label = "Paid", Value = r => r.Paid,
            SortValue = r => r.PaidSort,
            Rank = 6, Width = "185px", Mono = true, Tone = "muted", Noun = "payment date",
            FilterSection = "Status",
            FilterKind = GridFilterKind.Range, RangeValue = r => r.PaidRange,
        },
        new GridColumn<ClaimRow>
        {
            Key = "enteredon", Label = "Entered", Value = r => r.Entered,
            SortValue = r => r.EnteredSort,
            Rank = 9, Width = "150px", Mono = true, Tone = "muted", Noun = "entered date",
            FilterSection = "Status",
            FilterKind = GridFilterKind.Range, RangeValue = r => r.EnteredRange,
        },
        new GridColumn<ClaimRow>
        {
            Key = "status", Label = "Status", Value = r => r.Status,
            Sub = r => r.StatusSub,
            Rank = 5, Width = "160px", Filter = true, FilterSection = "Status", Noun = "status",
            Groupable = true, AllLabel = "Any status",
            Render = row =>
                __b =>
                {
                    // Processing status, with any sub-line beneath it and a credit chip
                    // beside the dot when the row carries one.
                    __b.OpenElement(0, "span"); __b.AddAttribute(1, "class", "fstack");
                    // The inner line holds the status dot and an optional credit chip. The
                    // optional sub-line goes in a sibling span after it, so it sits beneath the
                    // dot rather than beside it.
                    __b.OpenElement(2, "span"); __b.AddAttribute(3, "class", "fstatus-line");
                    __b.OpenComponent<DsStatusDot>(4);
                    // Falls back to "neutral" whenever FundingTones.Key yields null for the row's
                    // tone.
                    __b.AddComponentParameter(5, nameof(DsStatusDot.Tone), FundingTones.Key(row.Tone) ?? "neutral");
                    __b.AddComponentParameter(6, nameof(DsStatusDot.Label), row.Status);
                    __b.CloseComponent();
                    if (row.CreditTag is { } credit)
                    {
                        __b.OpenComponent<DsChip>(7);
                        __b.AddComponentParameter(8, "Label", credit);
                        __b.CloseComponent();
                    }
                    __b.CloseElement();
                    if (row.StatusSub is { } sub)
                    { __b.OpenElement(9, "span"); __b.AddAttribute(10, "class", "fsub"); __b.AddContent(11, sub); __b.CloseElement(); }
                    __b.CloseElement();
                },
        },
        GridColumn<ClaimRow>.RecordId(r => r.Id),
    ];

    /// <summary>
    /// Set by the reference capture at the end of the grid branch, and null until the grid has
    /// rendered at least once.
    /// </summary>
    private DsDataGrid<ClaimRow>? _grid;
    /// <summary>
    /// Holds a requested payee filter between OnParametersSetAsync and the next OnAfterRender that
    /// finds _grid set.
    /// </summary>
    private string[]? _pendingPayeeFilter;

    protected override void BuildRenderTree(RenderTreeBuilder __b)
    {
        // An open panel replaces the grid entirely. The return skips the grid branch, so no grid
        // is rendered while a claim is shown.
        if (Panel is { } panel)
        {
            __b.OpenComponent<ClaimPanelView>(0);
            __b.AddComponentParameter(1, "Panel", panel);
            __b.AddComponentParameter(2, "CanOpenContractor", CanOpenContractor);
            __b.AddComponentParameter(3, "CanPopOut", Popout.CanPopOut);
            __b.AddComponentParameter(4, "CanReview", CanReview);
            __b.AddComponentParameter(5, "CanFinance", CanFinance);
            __b.AddComponentParameter(6, "CanPay", CanPay);
            // After a decision in the panel, LoadAsync reloads the data so the rows reflect it.
            __b.AddComponentParameter(7, "OnDecided", EventCallback.Factory.Create(this, new Func<Task>(LoadAsync)));
            __b.AddComponentParameter(8, "BackTitle", "Back to processed claims");
            // The window title uses the same "Claim … · client" form as the row menu's pop-out,
            // and the panel itself is passed along with the kind "claim" and the claim id.
            __b.AddComponentParameter(9, "OnPopOut", EventCallback.Factory.Create(this, new Action(() => PopOut(
                "claim", panel.Source.Id,
                $"Claim {ClaimRules.NumberOrId(panel.Source.ReferenceShown, panel.Source.Id)} · {panel.Source.ClientName}",
                panel))));
            __b.AddComponentParameter(10, "OnBack", EventCallback.Factory.Create(this, new Action(ClosePanel)));
            __b.AddComponentParameter(11, "OnOpenClient", EventCallback.Factory.Create(this,
                new Func<Task>(() => OpenClient.InvokeAsync(panel.ServiceClientId))));
            __b.AddComponentParameter(12, "OnOpenContractor", EventCallback.Factory.Create<int>(this, OpenContractor));
            __b.CloseComponent();
            return;
        }

        // Sequence numbers continue from 13 rather than restarting, so the panel branch and the
        // grid branch never share a number.
        __b.OpenComponent<DsDataGrid<ClaimRow>>(13);
        __b.AddComponentParameter(14, "StateKey", "funding.claims");
        __b.AddComponentParameter(15, "TeamMenu", TeamMenu);
        __b.AddComponentParameter(16, "OutsideTeam", OutsideTeam);
        __b.AddComponentParameter(17, "TeamLabel", TeamLabel);
        __b.AddComponentParameter(18, "Updating", Updating);
        __b.AddComponentParameter(19, "Columns", _columns);
        __b.AddComponentParameter(20, "Rows", Rows);
        // Rows are keyed by claim Id, so the grid can match rows across reloads instead of relying
        // on their position.
        __b.AddComponentParameter(21, "RowKey", new Func<ClaimRow, object>(r => r.Id));
        __b.AddComponentParameter(22, "SearchPlaceholder", "Search client, payee or reference");
        __b.AddComponentParameter(23, "InitialSort", _initialSort);
        __b.AddComponentParameter(24, "OnRowClick", EventCallback.Factory.Create<ClaimRow>(this,
            new Action<ClaimRow>(r => Open(new ClaimPanel(r.Source)))));
        __b.AddComponentParameter(25, "RowMenu", new Func<ClaimRow, IReadOnlyList<GridMenuItem>>(RowMenuOf));
        __b.AddComponentParameter(26, "Figures", new Func<IReadOnlyList<ClaimRow>, IReadOnlyList<GridFigure>>(FiguresOf));
        __b.AddComponentParameter(27, "Loading", Loading);
        __b.AddComponentParameter(28, "Failure", FailureContent);
        __b.AddComponentParameter(29, "Note", "Amounts exclude GST; the GST on each claim is stated beneath it. Every claim belongs to one service authorisation, and the client's own Claims tab holds the same rows for that client — this tab shows them for the whole organisation.");
        // PeriodLabel is recomputed on each render, so the total's caption follows any change to
        // the range.
        __b.AddComponentParameter(30, "TotalNote", "claims processed " + PeriodLabel);
        __b.AddComponentParameter(31, "EmptyTitle", "No claims in this period");
        __b.AddComponentParameter(32, "EmptyNote", "Change the period on the toolbar. A claim appears here once it has been processed — pending claims sit on the client's Claims tab until then.");
        __b.AddAttribute(33, "Actions", (RenderFragment)(__a =>
        {
            // The processed-date range, edited directly.
            __a.OpenElement(34, "span"); __a.AddAttribute(35, "class", "fp-range");
            __a.OpenComponent<DsDateField<string>>(36);
            __a.AddComponentParameter(37, "aria-label", "Processed from");
            // The field receives the date as a yyyy-MM-dd string, and edits come back as strings
            // through OnChange.
            __a.AddComponentParameter(38, "Value", _from.ToString("yyyy-MM-dd"));
            __a.AddComponentParameter(39, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                new Func<ChangeEventArgs, Task>(e => SetCustomAsync(e.Value?.ToString(), null))));
            __a.CloseComponent();
            __a.AddMarkupContent(40, "<span>to</span>");
            __a.OpenComponent<DsDateField<string>>(41);
            __a.AddComponentParameter(42, "aria-label", "Processed to");
            __a.AddComponentParameter(43, "Value", _to.ToString("yyyy-MM-dd"));
            __a.AddComponentParameter(44, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                new Func<ChangeEventArgs, Task>(e => SetCustomAsync(null, e.Value?.ToString()))));
            __a.CloseComponent();
            __a.CloseElement();

            // The preset menu.
            __a.OpenElement(45, "span"); __a.AddAttribute(46, "class", "fpm");
            __a.OpenElement(47, "button");
            __a.AddAttribute(48, "type", "button");
            __a.AddAttribute(49, "class", "fpm-btn");
            __a.AddAttribute(50, "title", "Common periods — picking one fills the dates");
            // Reflects the toggle below, which only flips _periodOpen; the re-render caused by the
            // event handler shows or hides the menu.
            __a.AddAttribute(51, "aria-expanded", _periodOpen ? "true" : "false");
            __a.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                new Action(() => _periodOpen = !_periodOpen)));
            __a.AddContent(53, "Presets ");
            __a.AddMarkupContent(54, "<span class=\"fpm-caret\">▾</span>");
            __a.CloseElement();
            if (_periodOpen)
            {
                __a.OpenElement(55, "div");
                // A transparent layer behind the menu: clicking outside the options closes the
                // menu without changing the period.
                __a.AddAttribute(56, "class", "ds-tsm-scrim");
                __a.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    new Action(() => _periodOpen = false)));
                __a.CloseElement();
                __a.OpenElement(58, "div");
                __a.AddAttribute(59, "class", "fpm-menu");
                __a.AddAttribute(60, "role", "menu");
                __a.AddAttribute(61, "aria-label", "Period");
                foreach (var option in ClaimPeriods.Options)
                {
                    // At most one option is marked, the one whose Key equals _periodKey. After a
                    // custom range has been entered, the key is "custom".
                    var on = option.Key == _periodKey;
                    __a.OpenElement(62, "button");
                    __a.AddAttribute(63, "type", "button");
                    __a.AddAttribute(64, "class", "ds-tsm-row");
                    __a.AddAttribute(65, "role", "menuitemradio");
                    __a.AddAttribute(66, "data-on", on ? "1" : "0");
                    __a.AddAttribute(67, "aria-checked", on ? "true" : "false");
                    __a.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        new Func<Task>(() => SetPeriodAsync(option.Key))));
                    __a.OpenElement(69, "span");
                    __a.AddAttribute(70, "class", "ds-tsm-mark");
                    __a.AddAttribute(71, "data-shape", "round");
                    __a.AddContent(72, on ? "●" : "");
                    __a.CloseElement();
                    __a.OpenElement(73, "span");
                    __a.AddAttribute(74, "class", "ds-tsm-name");
                    __a.AddContent(75, option.Label);
                    __a.CloseElement();
                    __a.CloseElement();
                }
                __a.CloseElement();
            }
            __a.CloseElement();
        }));
        // Captures the grid instance for BuildExport and for the deferred payee filter.
        __b.AddComponentReferenceCapture(76, value => _grid = (DsDataGrid<ClaimRow>)value);
        __b.CloseComponent();
    }

    /// <summary>The grid's rows as CSV, for an export control on a parent toolbar.</summary>
    public CsvExport? BuildExport() => _grid?.BuildExport("Processed claims", null);
    /// <summary>The period as prose, for the summary.</summary>
    private string PeriodLabel => FundingText.PeriodLabel(_from, _to);
    /// <summary>
    /// Figures are computed from the Source of the rows the grid passes in, and FundingFigures'
    /// label, value and tone are mapped one to one onto GridFigure.
    /// </summary>
    private static IReadOnlyList<GridFigure> FiguresOf(IReadOnlyList<ClaimRow> shown) =>
        [.. FundingFigures.Claims(shown.Select(r => r.Source)).Select(f => new GridFigure(f.Label, f.Value, f.Tone))];

    /// <summary>
    /// Yields no fragment while Failure is null; otherwise an inline error whose "Try again" button
    /// calls RetryAsync.
    /// </summary>
    private RenderFragment? FailureContent => Failure == null ? null : __b =>
    {
        __b.OpenComponent<DsStateInlineError>(0);
        __b.AddComponentParameter(1, nameof(DsStateInlineError.Title), "The claims did not load");
        __b.AddComponentParameter(2, nameof(DsStateInlineError.Message), Failure);
        __b.AddAttribute(3, nameof(DsStateInlineError.ChildContent), (RenderFragment)(__c =>
        {
            __c.OpenElement(0, "button"); __c.AddAttribute(1, "class", "pctl"); __c.AddAttribute(2, "type", "button");
            __c.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
            __c.AddContent(4, "Try again"); __c.CloseElement();
        }));
        __b.CloseComponent();
    };

    protected override string LoadingTitle => "Loading the processed claims";
    /// <summary>
    /// Includes both dates, so each range gets its own kept-screen key.
    /// </summary>
    protected override string? KeptKey => KeptScreens.Key("funding.claims", _from, _to);

    /// <summary>
    /// The API result is folded before the rows are wrapped, so the grid shows one row for each
    /// entry that ClaimSplitFold returns.
    /// </summary>
    protected override async Task<List<ClaimRow>> FetchAsync() =>
        ClaimSplitFold.Fold(await Api.GetFundingClaimsAsync(_from, _to)).Select(r => new ClaimRow(r)).ToList();

    /// <summary>
    /// Team ids come straight from the row and feed the inherited team menu and filtering.
    /// </summary>
    protected override int[] TeamIdsOf(ClaimRow row) => row.TeamIds;
    protected override bool Lists(string kind) => kind == "claim";
    /// <summary>
    /// True only for a claim whose id matches the panel now open; a null Panel gives false.
    /// </summary>
    protected override bool HasOpen(string kind, int id) => kind == "claim" && Panel?.Source.Id == id;

    protected override async Task OnParametersSetAsync()
    {
        await base.OnParametersSetAsync();
        if (RequestedId is { } id)
        {
            // Loads first if needed so that All holds the rows. The search runs over All rather
            // than the grid's filtered view.
            await EnsureLoadedAsync();
            var match = All.FirstOrDefault(r => r.Id == id);
            if (match != null) Open(new ClaimPanel(match.Source));
            // Reports true when the claim was found and opened, and false when no row has that id.
            await RequestHandled.InvokeAsync(match != null);
        }

        if (RequestedPayeeFilter is { Length: > 0 } payeeTeam)
        {
            // Parked for OnAfterRender, the first point at which the grid is bound.
            ClosePanel();
            _pendingPayeeFilter = payeeTeam;
            await PayeeFilterHandled.InvokeAsync();
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        // The field is cleared before the filter is applied, so a filter is applied once. If _grid
        // is still null, it waits for a later render.
        if (_pendingPayeeFilter is { } team && _grid != null)
        { _pendingPayeeFilter = null; _grid.ApplyFilter("payee", team); }
    }

    /// <summary>
    /// Offers the pop-out item only when popping out is possible; otherwise the row menu is empty.
    /// </summary>
    private IReadOnlyList<GridMenuItem> RowMenuOf(ClaimRow row) => Popout.CanPopOut
        ? new[]
        {
            new GridMenuItem("Open in a new window", () => PopOut(
                "claim", row.Id, $"Claim {ClaimRules.NumberOrId(row.Source.ReferenceShown, row.Source.Id)} · {row.Client}",
                new ClaimPanel(row.Source))),
        }
        : Array.Empty<GridMenuItem>();

    /// <summary>The chosen period; the financial year by default.</summary>
    private string _periodKey = "fy";
    /// <summary>
    /// Both bounds come from the "fy" preset for today's date when the component is created,
    /// matching the default _periodKey.
    /// </summary>
    private DateTime _from = ClaimPeriods.Bounds("fy", DateTime.Today).Item1;
    private DateTime _to = ClaimPeriods.Bounds("fy", DateTime.Today).Item2;
    private bool _periodOpen;

    private async Task SetPeriodAsync(string key)
    {
        // The menu closes even when the same preset is chosen again.
        _periodOpen = false;
        // Choosing the preset already in use neither closes the panel nor refetches.
        if (key == _periodKey) return;
        _periodKey = key;
        (_from, _to) = ClaimPeriods.Bounds(key, DateTime.Today);
        ClosePanel();
        await RetryAsync();
    }

    private async Task SetCustomAsync(string? from, string? to)
    {
        // An empty or unparseable value leaves that bound unchanged, yet the key still becomes
        // "custom" and the claims are fetched again. For example, clearing the "from" field keeps
        // the old start date and refetches.
        if (from is { Length: > 0 } && DateTime.TryParse(from, out var f)) _from = f;
        if (to is { Length: > 0 } && DateTime.TryParse(to, out var t)) _to = t;
        _periodKey = "custom";
        ClosePanel();
        await RetryAsync();
    }
}

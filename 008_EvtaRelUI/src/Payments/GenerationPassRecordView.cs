/*
 * Shows one stored claim run. The header gives the run's reference, kind, status and figures, two
 * tab buttons switch between a grid of the claims made and a grid of the clients skipped, and a
 * back button hands control to the parent through OnBack. OnParametersSet turns the incoming
 * record into row objects once per new record, and the render reads only those rows and the
 * _skipped flag. Switching tabs changes _skipped locally first and then reports the new value
 * through SkippedChanged. Clicking a claim row navigates to the client's Funding route, but only
 * when CanOpenClaims is set.
 */
using Raldalio.Application.DTOs.Funding;
using Raldalio.Client.Funding;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payments;

/// <summary>
/// A claim run that was made, read back: what it was, the claims it created and the clients it
/// skipped with the reason. A claim opens its client's Funding tab for a person who may open claims.
/// </summary>
public class GenerationPassRecordView : ComponentBase
{
    [Parameter, EditorRequired] public GenerationPassDetailDto Record { get; set; } = null!;

    [Parameter] public bool CanOpenClaims { get; set; }

    [Parameter] public EventCallback OnBack { get; set; }

    [Parameter] public bool StartOnSkipped { get; set; }

    [Parameter] public EventCallback<bool> SkippedChanged { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// The claims grid first sorts on the column keyed "amount", so this key must match the Key of
    /// the amount column below.
    /// </summary>
    private static readonly GridSort _lineSort = new("amount", true);

    /// <summary>
    /// The amount column sorts and sums on AmountSort rather than on the shown text, and the footer
    /// sum is formatted with FundingText.Cents. Workings cannot be sorted. Only the client column
    /// gets a picker filter.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<GenerationLineRow>> _lineColumns =
    [
        new() { Key = "client", Label = "Client", Width = "minmax(150px,1fr)", Value = r => r.Client, Sub = r => r.ClientSub, FilterKind = GridFilterKind.Picker, Noun = "client" },
        new() { Key = "line", Label = "Service line", Width = "minmax(150px,1fr)", Value = r => r.ServiceLine, Noun = "service line" },
        new() { Key = "covers", Label = "Covers", Width = "200px", Value = r => r.Covers, Sub = r => r.CoversSub, SortValue = r => r.CoversSort },
        new() { Key = "workings", Label = "Workings", Width = "minmax(160px,1fr)", Value = r => r.Workings, Sortable = false },
        new()
        {
            Key = "amount", Label = "Amount", Width = "140px", Value = r => r.Amount, Align = "end", Mono = true,
            SortValue = r => r.AmountSort, Sum = true, SumLabel = "total", SumValue = r => r.AmountSort, SumFormat = n => FundingText.Cents(n),
        },
    ];

    /// <summary>
    /// The reason column is groupable, and its key "reason" is the one InitialGroup names for the
    /// skipped grid, so the two must stay the same.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<GenerationSkipRow>> _skipColumns =
    [
        new() { Key = "client", Label = "Client", Width = "minmax(150px,1fr)", Value = r => r.Client, FilterKind = GridFilterKind.Picker, Noun = "client" },
        new() { Key = "line", Label = "Service line", Width = "minmax(150px,1fr)", Value = r => r.ServiceLine },
        new() { Key = "reason", Label = "Why", Width = "minmax(200px,2fr)", Value = r => r.Reason, Groupable = true, Noun = "reason" },
    ];

    /// <summary>
    /// _shown holds the record last turned into rows. The row lists and _pass are rebuilt only when
    /// a different record instance arrives.
    /// </summary>
    private GenerationPassDetailDto? _shown;
    private GenerationPassRow _pass = null!;
    private List<GenerationLineRow> _lines = [];
    private List<GenerationSkipRow> _skips = [];
    private bool _skipped;

    protected override void OnParametersSet()
    {
        // The test compares references, not contents. A parent re-render that passes the same
        // record object keeps the existing rows and the current tab, and a changed object that is
        // the same instance is not re-read.
        if (ReferenceEquals(_shown, Record)) return;
        _shown = Record;
        _pass = new GenerationPassRow(Record.Pass);
        _lines = Record.Lines.Select(l => new GenerationLineRow(l)).ToList();
        _skips = Record.Skipped.Select(s => new GenerationSkipRow(s)).ToList();
        // The tab is reset from StartOnSkipped only when a new record arrives. A later change to
        // StartOnSkipped alone does not move the tab.
        _skipped = StartOnSkipped;
    }

    private Task ShowAsync(bool skipped)
    {
        // Clicking the tab that is already on does nothing and does not call SkippedChanged.
        // Otherwise the local flag changes first, so this view re-renders on the new tab even if
        // the parent ignores the callback.
        if (_skipped == skipped) return Task.CompletedTask;
        _skipped = skipped;
        return SkippedChanged.InvokeAsync(skipped);
    }

    private void OpenLine(GenerationLineRow row)
    {
        // CanOpenClaims is checked again here as well as when the click handler is attached. A row
        // with no ClientId does nothing.
        if (CanOpenClaims && row.ClientId is { } client) Nav.NavigateTo(GenerationRowLinks.FundingRoute(client));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pr");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pr-head");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "adm-back-sq");
        builder.AddAttribute(7, "aria-label", "Back to the claim runs");
        // The back button only raises OnBack. The parent decides what is shown next.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBack.InvokeAsync()));
        builder.AddContent(9, "‹");
        builder.CloseElement();
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "pr-title");
        builder.AddContent(12, $"{_pass.Reference} · {_pass.Kind} · {_pass.Status}");
        builder.CloseElement();
        builder.OpenElement(13, "span");
        builder.AddAttribute(14, "class", "tm-k");
        builder.AddContent(15, $"{_pass.Period} · {_pass.Claims} · {_pass.Total} · {_pass.Committed}");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "pr-views");
        // The counts are the full row totals of the record, not what a grid filter currently
        // shows.
        View(builder, 18, "Claims", _lines.Count, false);
        View(builder, 19, "Skipped", _skips.Count, true);
        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "pr-mount");
        // Only one grid is in the tree at a time. Each has its own StateKey and sequence range, so
        // switching tabs replaces the grid instead of reusing it.
        if (!_skipped)
        {
            builder.OpenComponent<DsDataGrid<GenerationLineRow>>(22);
            builder.AddComponentParameter(23, "StateKey", "payments.generation.record");
            builder.AddComponentParameter(24, "Columns", _lineColumns);
            builder.AddComponentParameter(25, "Rows", (IReadOnlyList<GenerationLineRow>)_lines);
            builder.AddComponentParameter(26, "RowKey", new Func<GenerationLineRow, object>(r => r.Id));
            builder.AddComponentParameter(27, "InitialSort", _lineSort);
            builder.AddComponentParameter(28, "Note", Record.RateProvenance);
            builder.AddComponentParameter(29, "TotalNote", "claims in this run");
            builder.AddComponentParameter(30, "EmptyTitle", "This run made no claims");
            builder.AddComponentParameter(31, "EmptyNote", "Every client it read is on Skipped, with the reason.");
            // Without CanOpenClaims no row click handler is passed at all, so rows give no click
            // action.
            if (CanOpenClaims)
                builder.AddComponentParameter(32, "OnRowClick", EventCallback.Factory.Create<GenerationLineRow>(this, OpenLine));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsDataGrid<GenerationSkipRow>>(33);
            builder.AddComponentParameter(34, "StateKey", "payments.generation.record.skipped");
            builder.AddComponentParameter(35, "Columns", _skipColumns);
            builder.AddComponentParameter(36, "Rows", (IReadOnlyList<GenerationSkipRow>)_skips);
            builder.AddComponentParameter(37, "RowKey", new Func<GenerationSkipRow, object>(r => r.Id));
            builder.AddComponentParameter(38, "InitialGroup", "reason");
            builder.AddComponentParameter(39, "TotalNote", "clients skipped");
            builder.AddComponentParameter(40, "EmptyTitle", "Nothing was skipped");
            builder.AddComponentParameter(41, "EmptyNote", "Every client the run read has a claim.");
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void View(RenderTreeBuilder builder, int seq, string label, int count, bool skipped)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "pr-view");
        // A null value makes Blazor leave data-on off, so only the tab that matches _skipped
        // carries it.
        builder.AddAttribute(3, "data-on", _skipped == skipped ? "1" : null);
        // Each button's lambda captures its own skipped value: false for Claims, true for Skipped.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ShowAsync(skipped)));
        builder.AddContent(5, label + " ");
        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "pr-view-n");
        builder.AddContent(8, count);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }
}

/*
 * Loads the approved leave cash-outs from the API and shows them in a shared data grid, an inline
 * error with a retry button, or a loading state. A load runs on init, on each retry click, and
 * whenever the cascaded freshness tracker fires the callback registered here. A sequence counter
 * discards the result of any load overtaken by a later one. Each finished load reports its row
 * count, or null on failure, to the parent through CountChanged. Disposing the pane releases the
 * freshness registration.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Payroll;
using EvtaRel.UI.Components;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Raldalio.Core;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// The payroll cash-outs read-through: every approved Leave cash-out form waiting on
/// the pay run, across all staff, as one grid with no staff selector. It reloads
/// whenever the payroll shell raises <see cref="Freshness"/> or the user tries again
/// after a failed load.
/// </summary>
public class PayrollCashOutsPane : ComponentBase, IDisposable
{
    /// <summary>
    /// The column set is shared by every instance. Amount is shown as words but sorted by the
    /// numeric Amount. A missing approval date shows "—" and sorts as DateTime.MinValue, so it
    /// comes first in ascending order. A form with no Reference shows its record id, so record 42
    /// shows "#42".
    /// </summary>
    public static readonly IReadOnlyList<GridColumn<PayRunCashOutDto>> Columns =
    [
        new()
        {
            Key = "name", FilterSection = "Who", Label = "Staff member", Width = "minmax(170px,1.2fr)", Filter = true, Groupable = true, Noun = "staff member",
            Value = c => c.Name, Sub = c => c.Code,
        },
        new() { Key = "type", FilterSection = "What", Label = "Leave", Width = "160px", Filter = true, Groupable = true, Noun = "leave", Value = c => c.TypeName },
        new()
        {
            Key = "amount", Label = "Cash out", Width = "120px", Align = "end", Mono = true, Noun = "amount",
            Value = c => c.AmountWords, SortValue = c => c.Amount, SortLabels = ("smallest first", "largest first"),
        },
        new() { Key = "ref", Label = "Form", Width = "140px", Mono = true, Noun = "form", Value = c => c.Reference ?? $"#{c.RecordId}" },
        new()
        {
            Key = "approved", Label = "Approved", Width = "130px", Mono = true, Noun = "approval date",
            Value = c => c.ApprovedAt is { } a ? a.ToString("d MMM yy", Nz) : "—",
            SortValue = c => c.ApprovedAt ?? DateTime.MinValue, SortLabels = ("earliest first", "latest first"),
        },
        GridColumn<PayRunCashOutDto>.RecordId(c => c.RecordId),
    ];
    /// <summary>
    /// Declared after Columns, but the Approved column's lambdas read it only when a cell is
    /// formatted, after static initialisation has finished.
    /// </summary>
    private static readonly CultureInfo Nz = NzCulture.Nz;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>The loaded count, reported upward so the switcher can badge the Cash-outs tab. Null on a failed load.</summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    /// <summary>The payroll shell's tracker (cascaded by <c>PayrollTabs</c>). Registered on init; when the shell raises it, this pane reloads.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// The handle returned by Register, kept so Dispose can unregister and so Loaded can be
    /// signalled after each successful load. With no cascaded tracker it stays null, and the pane
    /// loads only on init and on retry.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Null until the first successful load. This is how rendering tells "still loading" apart from
    /// an empty list.
    /// </summary>
    private List<PayRunCashOutDto>? _rows;
    private string? _failure;
    /// <summary>
    /// Raised at the start of every load. A load only applies its result while its own number is
    /// still the latest.
    /// </summary>
    private int _seq;

    protected override Task OnInitializedAsync()
    {
        // The callback runs outside Blazor's event handling. LoadAsync does not request a render
        // itself, so StateHasChanged is called explicitly and marshalled through InvokeAsync onto
        // the renderer's context.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // Returning the load task lets Blazor render the loading state first and render again once
        // the rows or the failure arrive.
        return LoadAsync();
    }

    public void Dispose() => _freshnessSource?.Dispose();

    private async Task LoadAsync()
    {
        // For example, load 1 starts and a retry starts load 2. If load 1 finishes last, its seq
        // of 1 no longer equals _seq of 2, so its rows or error are ignored.
        var seq = ++_seq;
        // Clearing the failure first lets a retry leave the error view. Earlier rows are not
        // cleared, so after a past success the old grid stays visible while the reload runs.
        _failure = null;
        try
        {
            var rows = await Api.GetPayRunCashOutsAsync();
            if (seq != _seq)
                return;
            _rows = rows;
            // Signalled only on success, after the rows are stored.
            _freshnessSource?.Loaded();
            await CountChanged.InvokeAsync(rows.Count);
        }
        catch (Exception ex)
        {
            if (seq != _seq)
                return;
            _failure = ex.ToUserMessage();
            // Null tells the parent the load failed, as opposed to a count of zero.
            await CountChanged.InvokeAsync(null);
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Failure is checked before rows, so an error replaces any rows still held from an earlier
        // load.
        if (_failure is not null)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The leave cash-outs did not load");
            builder.AddComponentParameter(2, "Message", _failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "button");
                content.AddAttribute(5, "class", "pctl");
                content.AddAttribute(6, "type", "button");
                // The button calls LoadAsync through an EventCallback, which re-renders once the
                // returned task completes.
                content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(8, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_rows is not null)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pay-grid");
            builder.OpenComponent<DsDataGrid<PayRunCashOutDto>>(11);
            // The key under which DsDataGrid keeps this grid's state.
            builder.AddComponentParameter(12, "StateKey", "payroll.changes.cashouts");
            builder.AddComponentParameter(13, "Title", "Leave cash-outs");
            builder.AddComponentParameter(14, "Columns", Columns);
            builder.AddComponentParameter(15, "Rows", (IReadOnlyList<PayRunCashOutDto>)_rows);
            // Rows are keyed by their record id.
            builder.AddComponentParameter(16, "RowKey", (Func<PayRunCashOutDto, object>)(c => c.RecordId));
            builder.AddComponentParameter(17, "SearchPlaceholder", "Search a staff member or a reference");
            builder.AddComponentParameter(18, "CountNoun", new GridCountNoun("cash-out", "cash-outs"));
            builder.AddComponentParameter(19, "Note", "Every approved Leave cash-out form waiting on the pay run. Key each into PaySauce with the run; closing the run takes each off its balance on the leave ledger and closes its form as Paid out.");
            builder.AddComponentParameter(20, "EmptyTitle", "No leave cash-outs");
            builder.AddComponentParameter(21, "EmptyNote", "No approved Leave cash-out form is waiting on the pay run.");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            // Reached only before the first load finishes, or when a retry after a failure has not
            // yet produced rows.
            builder.OpenComponent<DsStateLoading>(22);
            builder.AddComponentParameter(23, "Label", "Reading the leave cash-outs");
            builder.CloseComponent();
        }
    }
}

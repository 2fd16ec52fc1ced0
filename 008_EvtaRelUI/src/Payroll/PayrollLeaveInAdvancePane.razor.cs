/*
 * Loads the approved annual leave that runs past a person's balance from the API client and shows
 * it as a read-only grid, an inline error with a retry button, or a loading state. Only LoadAsync
 * reads the API. It runs at start-up, from the retry button and whenever a cascading freshness
 * tracker asks this pane to refresh. Each load stamps a sequence number, so an older request that
 * finishes late can't replace newer results. After each load, the parent gets the row count, or
 * null if the load failed.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Payroll;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

/// <summary>
/// Approved annual leave that goes past what the person will have to use on
/// its start date, after their earlier approved leave, and that no pay run
/// has counted yet. The pay run's Leave step is where it is decided.
/// </summary>
public class PayrollLeaveInAdvancePane : ComponentBase, IDisposable
{
    /// <summary>
    /// Culture used for the "d MMM yy" text of the Starts and Ends columns.
    /// </summary>
    private static readonly CultureInfo Nz = Raldalio.Core.NzCulture.Nz;

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Raised with the number of rows after each load, or with null when the
    /// load failed.
    /// </summary>
    [Parameter] public EventCallback<int?> CountChanged { get; set; }

    /// <summary>
    /// The run pages' freshness tracker, so this pane refreshes with the rest
    /// of their details. Null where there is no tracker above it.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Handle from registering with Freshness. It stays null when there is no tracker, which makes
    /// the Loaded and Dispose calls do nothing.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Null until the first load succeeds. While it is null and there is no failure, the loading
    /// state shows.
    /// </summary>
    private List<PayRunLeaveInAdvanceDto>? _rows;
    private string? _failure;
    /// <summary>
    /// Rises by one with each LoadAsync call. Only the call holding the latest value may write its
    /// results.
    /// </summary>
    private int _seq;

    /// <summary>
    /// Static, so every instance of the pane shares one column list.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<PayRunLeaveInAdvanceDto>> _columns =
    [
        new()
        {
            // Only this column and the approval column can be filtered, and only this one can be
            // grouped.
            Key = "name",
            FilterSection = "Who",
            Label = "Staff member",
            Width = "minmax(170px,1.2fr)",
            Filter = true,
            Groupable = true,
            Noun = "staff member",
            Value = r => r.Name,
            Sub = r => r.Code,
        },
        new()
        {
            Key = "start",
            Label = "Starts",
            Width = "120px",
            Mono = true,
            Noun = "start date",
            Value = r => r.Start.ToString("d MMM yy", Nz),
            SortValue = r => r.Start,
            SortLabels = ("soonest first", "latest first"),
        },
        new()
        {
            Key = "end",
            Label = "Ends",
            Width = "120px",
            Mono = true,
            Noun = "end date",
            Value = r => r.End.ToString("d MMM yy", Nz),
            SortValue = r => r.End,
            SortLabels = ("soonest first", "latest first"),
        },
        new()
        {
            Key = "amount",
            Label = "This leave",
            Width = "120px",
            Align = "end",
            Mono = true,
            Noun = "leave taken",
            Value = r => Weeks(r.Amount),
            SortValue = r => r.Amount,
            SortLabels = ("smallest first", "largest first"),
        },
        new()
        {
            Key = "touse",
            Label = "To use",
            Width = "120px",
            Align = "end",
            Mono = true,
            Noun = "leave to use",
            Value = r => Weeks(r.ToUse),
            SortValue = r => r.ToUse,
            SortLabels = ("smallest first", "largest first"),
        },
        new()
        {
            Key = "over",
            Label = "Over by",
            Width = "120px",
            Align = "end",
            Mono = true,
            Noun = "amount over",
            Value = r => Weeks(r.OverBy),
            SortValue = r => r.OverBy,
            SortLabels = ("smallest first", "largest first"),
        },
        new()
        {
            Key = "ref",
            Label = "Form",
            Width = "140px",
            Mono = true,
            Noun = "form",
            Value = r => r.Reference ?? $"#{r.RecordId}",
        },
        new()
        {
            Key = "approval",
            FilterSection = "Approval",
            Label = "Approved in advance",
            Width = "minmax(220px,1.4fr)",
            Filter = true,
            Noun = "approval",
            Value = r => r.Approved ? "Approved" : "Not approved",
            Sub = r => Capital(r.Approval),
        },
        GridColumn<PayRunLeaveInAdvanceDto>.RecordId(r => r.RecordId),
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Failure is checked first, so a failed reload shows the error even when rows from an
        // earlier load are still held.
        if (_failure is string failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The leave taken in advance did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "button");
                content.AddAttribute(5, "class", "pctl");
                content.AddAttribute(6, "type", "button");
                // EventCallback tied to this component, so the pane re-renders once the retried
                // load finishes.
                content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(8, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        if (_rows is { } rows)
        {
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "pay-grid");
            builder.OpenComponent<DsDataGrid<PayRunLeaveInAdvanceDto>>(11);
            builder.AddComponentParameter(12, "StateKey", "payroll.changes.inadvance");
            builder.AddComponentParameter(13, "Title", "Leave in advance");
            builder.AddComponentParameter(14, "Columns", _columns);
            builder.AddComponentParameter(15, "Rows", (IReadOnlyList<PayRunLeaveInAdvanceDto>)rows);
            // Rows are keyed by RecordId, so the grid can match rows across reloads.
            builder.AddComponentParameter(16, "RowKey", new Func<PayRunLeaveInAdvanceDto, object>(r => r.RecordId));
            builder.AddComponentParameter(17, "SearchPlaceholder", "Search a staff member or a reference");
            builder.AddComponentParameter(18, "CountNoun", new GridCountNoun("leave", "leaves"));
            builder.AddComponentParameter(19, "Note", "Approved annual leave that goes past what the person will have to use on its start date, after their earlier approved leave. Where a leave in advance form approved it, the pay run's Leave step uses accrued leave for it by itself. Otherwise decide it there with Apply the fix or Use accrued leave. It leaves this list once a run has counted it.");
            builder.AddComponentParameter(20, "EmptyTitle", "No leave in advance");
            builder.AddComponentParameter(21, "EmptyNote", "All approved annual leave not yet counted by a pay run is within the person's balance.");
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // Reached only while no load has succeeded or failed yet, or while a retry is running with
        // no earlier rows.
        builder.OpenComponent<DsStateLoading>(22);
        builder.AddComponentParameter(23, "Label", "Reading the leave taken in advance");
        builder.CloseComponent();
    }

    /// <summary>
    /// Upper-cases only the first character, e.g. "by form" becomes "By form". An empty string
    /// comes back unchanged.
    /// </summary>
    private static string Capital(string s)
        => s.Length == 0 ? s : char.ToUpperInvariant(s[0]) + s[1..];

    /// <summary>
    /// Says an amount of leave in words for the grid columns.
    /// </summary>
    private static string Weeks(double amount)
        => Raldalio.Core.Roster.LeaveRequestRules.AmountWords(
            Raldalio.Core.Payroll.LeaveBalanceUnits.Days, amount);

    protected override Task OnInitializedAsync()
    {
        // The ??= makes sure the pane registers only once with the tracker.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            // A call from the tracker isn't a component event, so the pane has to ask for its own
            // re-render.
            await InvokeAsync(StateHasChanged);
        });
        return LoadAsync();
    }

    public void Dispose()
    {
        // Removes the registration, so the tracker stops calling into a disposed pane.
        _freshnessSource?.Dispose();
    }

    private async Task LoadAsync()
    {
        // Example: the first load takes seq 1. Try again then starts a second load with seq 2.
        // When the first load returns, 1 ≠ 2, so it quits without touching _rows or raising
        // CountChanged.
        int seq = ++_seq;
        // Clearing the failure lets the render show the earlier rows, or the loading state, while
        // this attempt runs.
        _failure = null;
        try
        {
            var rows = await Api.GetPayRunLeaveInAdvanceAsync();
            // A newer load has started, so these rows are stale and are dropped.
            if (seq != _seq) return;
            _rows = rows;
            // Tells the tracker this pane has fresh data. This happens only after a successful
            // load that is still current.
            _freshnessSource?.Loaded();
            await CountChanged.InvokeAsync(rows.Count);
        }
        catch (Exception ex)
        {
            // A failure from a superseded load is ignored, so it can't show an error over newer
            // results.
            if (seq != _seq) return;
            _failure = ex.ToUserMessage();
            await CountChanged.InvokeAsync(null);
        }
    }
}

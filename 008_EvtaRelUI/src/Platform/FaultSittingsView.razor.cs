/*
 * Shows how the desktop app fares over long sittings, one grid row per hour of the sitting, in one
 * of two modes picked by ByMonth: a window reading or monthly roll-ups. BuildRenderTree checks, in
 * order, that mode's error string, then the reading's Ready flag, and only then draws the grid;
 * the first case that applies ends the render. Both grids share one set of column definitions from
 * Columns<T>, which reaches each cell's data through a projector, so the monthly grid reuses them
 * behind its own month column. Column lists, row keys and initial sorts are built once per
 * component or type and reused on every render.
 */
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Management;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Platform;

public class FaultSittingsView : ComponentBase
{
    /// <summary>
    /// Window-mode data, whose Hours become the grid rows; a non-null reading with Ready false
    /// shows a setup notice instead. Null still draws the grid, with no rows and a blank note.
    /// </summary>
    [Parameter] public SittingHealthReading? Reading { get; set; }

    /// <summary>
    /// When non-null in window mode, this replaces everything with an alert carrying its text and a
    /// retry button, ahead of Reading.
    /// </summary>
    [Parameter] public string? Error { get; set; }

    // The monthly view, rendered in place of the window view when ByMonth is set.
    [Parameter] public SpeedMonthReading? Months { get; set; }

    /// <summary>
    /// Month-mode counterpart of Error, checked before Months. Error and Reading are never looked
    /// at while ByMonth is set.
    /// </summary>
    [Parameter] public string? MonthsError { get; set; }

    [Parameter] public bool ByMonth { get; set; }

    /// <summary>
    /// Used only for the window grid's empty text, through SittingHealthRules.EmptyNote.
    /// </summary>
    [Parameter] public string? App { get; set; }

    /// <summary>
    /// Handed unchanged to whichever grid is drawn.
    /// </summary>
    [Parameter] public GridLoading Loading { get; set; }

    /// <summary>
    /// Invoked by the Try again button in either error branch.
    /// </summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    /// <summary>
    /// Window rows are SittingHourRow already, so the projector returns the row itself.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<SittingHourRow>> _hourColumns = Columns<SittingHourRow>(r => r);

    /// <summary>
    /// The month column comes first, followed by the shared columns reading the inner row through
    /// r.Row.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<SpeedMonthRow<SittingHourRow>>> _monthColumns = new[]
    {
        new GridColumn<SpeedMonthRow<SittingHourRow>>
        {
            // The sort value packs month and hour into one number: ticks times ten, plus
            // SittingHours.Count minus the hour. Within one month, hours 1 and 2 give Ticks*10 +
            // Count-1 and Ticks*10 + Count-2, so a descending sort lists hour 1 first, while
            // different months still order by their ticks.
            Key = "month",
            FilterSection = "When",
            Label = "Month",
            Width = "120px",
            Mono = true,
            Noun = "month",
            FilterKind = GridFilterKind.Picker,
            SortLabels = ("oldest first", "newest first"),
            Value = r => SittingHealthRules.Month(r.Month),
            SortValue = r => r.Month.Ticks * 10 + (SittingHours.Count - r.Row.Hour),
        }
    }.Concat(Columns<SpeedMonthRow<SittingHourRow>>(r => r.Row)).ToList();

    /// <summary>
    /// The window grid has one row per hour of the sitting, so the hour alone keys a row.
    /// </summary>
    private static readonly Func<SittingHourRow, object?> _hourKey = r => r.Hour;

    /// <summary>
    /// Monthly rows repeat each hour once per month, so the key joins the month as yyyy-MM, a bar
    /// and the hour.
    /// </summary>
    private static readonly Func<SpeedMonthRow<SittingHourRow>, object?> _monthKey =
        r => $"{r.Month:yyyy-MM}|{r.Row.Hour}";

    /// <summary>
    /// The window grid opens on hour ascending, shortest stretch first.
    /// </summary>
    private static readonly GridSort _byHour = new("hour", Descending: false);

    // Newest first, with the shortest stretch first inside it: the month is the boss.
    private static readonly GridSort _byMonth = new("month", Descending: true);

    /// <summary>
    /// Builds the columns shared by both grids; row maps a grid row of type T to the SittingHourRow
    /// every cell reads. Each call returns new column objects. The three memory columns show
    /// median, maximum and sample count through SittingHealthRules.Memory but sort on the maximum
    /// alone, and only slow presses and sittings ended set Sum, giving totals with thousands
    /// separators.
    /// </summary>
    private static IReadOnlyList<GridColumn<T>> Columns<T>(Func<T, SittingHourRow> row) => new[]
    {
        new GridColumn<T>
        {
            // Shows the hour's label with sampled minutes underneath, but sorts on the raw hour
            // number so the order follows the hour rather than the label text.
            Key = "hour",
            FilterSection = "Where",
            Label = "App open for",
            Width = "minmax(170px,1fr)",
            Noun = "hour of the sitting",
            SortLabels = ("shortest first", "longest first"),
            Value = r => SittingHours.Label(row(r).Hour),
            Sub = r => SittingHealthRules.Sampled(row(r).SampledMinutes),
            SortValue = r => row(r).Hour,
        },
        new GridColumn<T>
        {
            Key = "managed",
            Label = "App memory",
            Width = "200px",
            Mono = true,
            Tone = "muted",
            Noun = "app memory",
            SortLabels = ("least first", "most first"),
            Value = r => SittingHealthRules.Memory(
                row(r).ManagedMedian, row(r).ManagedMaxMb, row(r).Samples),
            SortValue = r => row(r).ManagedMaxMb,
        },
        new GridColumn<T>
        {
            Key = "page",
            Label = "Page scripts",
            Width = "200px",
            Mono = true,
            Tone = "muted",
            Noun = "page script memory",
            SortLabels = ("least first", "most first"),
            Value = r => SittingHealthRules.Memory(
                row(r).PageMedian, row(r).PageMaxMb, row(r).Samples),
            SortValue = r => row(r).PageMaxMb,
        },
        new GridColumn<T>
        {
            Key = "webview",
            Label = "Page processes",
            Width = "200px",
            Mono = true,
            Tone = "muted",
            Noun = "page process memory",
            SortLabels = ("least first", "most first"),
            Value = r => SittingHealthRules.Memory(
                row(r).WebViewMedian, row(r).WebViewMaxMb, row(r).Samples),
            SortValue = r => row(r).WebViewMaxMb,
        },
        new GridColumn<T>
        {
            Key = "freezes",
            Label = "Freezes",
            Width = "150px",
            Mono = true,
            Tone = "muted",
            Noun = "freezes a minute",
            SortLabels = ("fewest first", "most first"),
            Value = r => SittingHealthRules.PerMinute(row(r).FreezesPerMinute),
            Sub = r => $"{row(r).Freezes:N0} in all",
            SortValue = r => row(r).FreezesPerMinute,
        },
        new GridColumn<T>
        {
            Key = "presses",
            Label = "Slow presses",
            Width = "150px",
            Mono = true,
            Tone = "muted",
            Noun = "slow presses",
            SortLabels = ("fewest first", "most first"),
            Sum = true,
            SumValue = r => row(r).SlowPresses,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "slow presses",
            Value = r => row(r).SlowPresses.ToString("N0"),
            Sub = r => $"{row(r).SlowRenders:N0} slow redraws",
            SortValue = r => row(r).SlowPresses,
        },
        new GridColumn<T>
        {
            Key = "sittings",
            Label = "Sittings ended",
            Width = "140px",
            Mono = true,
            Tone = "muted",
            Noun = "sittings ended this long",
            SortLabels = ("fewest first", "most first"),
            Sum = true,
            SumValue = r => row(r).Sittings,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "sittings",
            Value = r => row(r).Sittings.ToString("N0"),
            SortValue = r => row(r).Sittings,
        },
    };

    /// <summary>
    /// Draws one of six outcomes, three per mode, and each branch returns as soon as it has drawn.
    /// The integer passed with each call is a fixed sequence number that Blazor's diffing matches
    /// between renders, so every call site keeps its own literal and no number repeats across
    /// branches.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (ByMonth)
        {
            // Read once into a local so the null check and the shown text use the same value.
            var monthsError = MonthsError;
            if (monthsError is not null)
            {
                __builder.OpenElement(0, "p");
                __builder.AddAttribute(1, "class", "fq-partial");
                __builder.AddAttribute(2, "role", "alert");
                __builder.AddContent(3, monthsError);
                __builder.CloseElement();
                __builder.AddMarkupContent(4, "\r\n        ");
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "pgfail-actions");
                __builder.OpenElement(7, "button");
                __builder.AddAttribute(8, "type", "button");
                __builder.AddAttribute(9, "class", "ds-btn-primary");
                // The click is bound to this component and forwards to the OnRetry callback the
                // parent supplied.
                __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnRetry));
                __builder.AddContent(11, "Try again");
                __builder.CloseElement();
                __builder.CloseElement();
                // Ends the render so no grid appears under the error.
                return;
            }

            var m = Months;
            // A null Months skips this check and falls through to a grid with no rows.
            if (m is not null && !m.Ready)
            {
                // No table on the database yet: say so rather than show an empty grid.
                __builder.OpenElement(12, "p");
                __builder.AddAttribute(13, "class", "fq-partial");
                __builder.AddAttribute(14, "role", "status");
                __builder.AddContent(15, "The monthly tables are not on this database yet. " +
                    "Run scripts/pending/sitting-health-01.sql; the first months are rolled up the night after.");
                __builder.CloseElement();
                return;
            }

            __builder.OpenComponent<DsDataGrid<SpeedMonthRow<SittingHourRow>>>(16);
            __builder.AddComponentParameter(17, "StateKey", "platform.faults.speed.sittings.months");
            __builder.AddComponentParameter(18, "Columns", (object?)_monthColumns);
            // Null Months becomes an empty array, so the grid always gets a list.
            __builder.AddComponentParameter(19, "Rows", (object?)(Months?.Sittings ?? Array.Empty<SpeedMonthRow<SittingHourRow>>()));
            __builder.AddComponentParameter(20, "Title", "Long sittings by month");
            __builder.AddComponentParameter(21, "RowKey", _monthKey);
            __builder.AddComponentParameter(22, "SearchPlaceholder", "Search a month or an hour");
            // Opens newest month first and, inside a month, shortest hour first, through the
            // packed sort value on the month column.
            __builder.AddComponentParameter(23, "InitialSort", _byMonth);
            __builder.AddComponentParameter(24, "Loading", Loading);
            __builder.AddComponentParameter(25, "CopyRows", true);
            // Static text; unlike the window grid, this note does not depend on the data.
            __builder.AddComponentParameter(26, "Note", "Each month is rolled up from that month's sends every night, " +
                "before the sends are let go, and kept two years. The current month is rolled again each night until it ends. " +
                "Months are calendar months in UTC, so the first half-day of a month here falls in the month before.");
            __builder.AddComponentParameter(27, "CountNoun", new GridCountNoun("row", "rows"));
            __builder.AddComponentParameter(28, "EmptyTitle", "Nothing rolled up yet");
            __builder.AddComponentParameter(29, "EmptyNote", "No month has been rolled up yet. The sends are rolled up " +
                "each night, so the first month shows the morning after the first sends arrive.");
            __builder.CloseComponent();
            return;
        }

        // Reached only when ByMonth is false; a window error takes precedence over both the Ready
        // check and the grid.
        var error = Error;
        if (error is not null)
        {
            __builder.OpenElement(30, "p");
            __builder.AddAttribute(31, "class", "fq-partial");
            __builder.AddAttribute(32, "role", "alert");
            __builder.AddContent(33, error);
            __builder.CloseElement();
            __builder.AddMarkupContent(34, "\r\n    ");
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "pgfail-actions");
            __builder.OpenElement(37, "button");
            __builder.AddAttribute(38, "type", "button");
            __builder.AddAttribute(39, "class", "ds-btn-primary");
            __builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnRetry));
            __builder.AddContent(41, "Try again");
            __builder.CloseElement();
            __builder.CloseElement();
            return;
        }

        var r = Reading;
        // As in month mode, a null reading passes this check and the grid draws empty.
        if (r is not null && !r.Ready)
        {
            // No table on the database yet: say so rather than show a grid of empties.
            // The desktop keeps its counts regardless, and sends once the script is down.
            __builder.OpenElement(42, "p");
            __builder.AddAttribute(43, "class", "fq-partial");
            __builder.AddAttribute(44, "role", "status");
            __builder.AddContent(45, "The sitting_health and connection_health tables are not on this database yet. " +
                "Run scripts/pending/sitting-health-01.sql; until then the desktop app keeps its counts and sends them once they are there.");
            __builder.CloseElement();
            return;
        }

        __builder.OpenComponent<DsDataGrid<SittingHourRow>>(46);
        __builder.AddComponentParameter(47, "StateKey", "platform.faults.speed.sittings");
        __builder.AddComponentParameter(48, "Columns", (object?)_hourColumns);
        // Null Reading becomes an empty array, so the grid always gets a list.
        __builder.AddComponentParameter(49, "Rows", (object?)(Reading?.Hours ?? Array.Empty<SittingHourRow>()));
        __builder.AddComponentParameter(50, "Title", "Long sittings");
        __builder.AddComponentParameter(51, "RowKey", _hourKey);
        __builder.AddComponentParameter(52, "SearchPlaceholder", "Search an hour of the sitting");
        // Hour ascending, matching the label pair shortest first and longest first on the hour
        // column.
        __builder.AddComponentParameter(53, "InitialSort", _byHour);
        __builder.AddComponentParameter(54, "Loading", Loading);
        __builder.AddComponentParameter(55, "CopyRows", true);
        // The summary note is built from the reading, so before one arrives the note is an empty
        // string.
        __builder.AddComponentParameter(56, "Note", Reading is not null ? SittingHealthRules.SittingsNote(Reading) : string.Empty);
        __builder.AddComponentParameter(57, "CountNoun", new GridCountNoun("hour of the sitting", "hours of the sitting"));
        __builder.AddComponentParameter(58, "EmptyTitle", "Nothing sent yet");
        // The fixed empty-grid text goes through SittingHealthRules.EmptyNote together with App,
        // so the shown text can depend on which app is selected.
        __builder.AddComponentParameter(59, "EmptyNote", SittingHealthRules.EmptyNote(
            "No computer has sent its sitting readings in this window. They go with the screen loads, on sign-out, on closing and every four hours, " +
            "so a window that began with the release that takes them may simply be waiting for the first sends.", App));
        __builder.CloseComponent();
    }
}

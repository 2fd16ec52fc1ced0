/*
 * A Blazor component that shows per-screen speed readings month by month, either as a grid of
 * screen loads or as a grid of freezes and lag, chosen by the Kind parameter. BuildRenderTree
 * checks the parameters in a fixed order: an Error replaces everything with an alert and a retry
 * button, then a Months reading that is not Ready gets a setup notice, and only then is one of the
 * two grids built. Each grid takes its own column list, its own row-key function and state key,
 * and the shared month sort. Column definitions are built once per component instance, and row
 * keys and the initial sort are static.
 */
#nullable enable

using Raldalio.Application.DTOs.Management;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Platform;

/// <summary>The speed record sliced by month — the daily screens' twin over the monthly roll-ups.</summary>
public class FaultSpeedMonthsView : ComponentBase
{
    /// <summary>
    /// The key joins the month, formatted as year and month, with the screen name and a bar, so the
    /// same screen in two months gets two keys. It relies on the rows holding at most one entry per
    /// month and screen.
    /// </summary>
    static readonly Func<SpeedMonthRow<ScreenLoadRow>, object> _loadKey =
        r => $"{r.Month:yyyy-MM}|{r.Row.Screen}";

    /// <summary>
    /// Same key shape as the load grid, kept as its own delegate because the row type differs.
    /// </summary>
    static readonly Func<SpeedMonthRow<ScreenLagRow>, object> _lagKey =
        r => $"{r.Month:yyyy-MM}|{r.Row.Screen}";

    /// <summary>
    /// Both grids can take this one sort because each has a column keyed "month".
    /// </summary>
    static readonly GridSort _byMonth = new("month", true);

    /// <summary>
    /// Each column pairs display text (Value) with a separate ordering key (SortValue). The p95
    /// column sorts by P95 times a million plus the slowest open: P95 400 and slowest 2,500 give
    /// 400,002,500, so rows order by P95 first and by slowest only as a tie-break, as long as the
    /// slowest stays under a million.
    /// </summary>
    readonly IReadOnlyList<GridColumn<SpeedMonthRow<ScreenLoadRow>>> _loadColumns =
    [
        new GridColumn<SpeedMonthRow<ScreenLoadRow>>
        {
            // Month.Ticks counts hundred-nanosecond units, so months lie trillions apart and
            // adding P95 orders rows by month first and by P95 within a month. For example, P95
            // readings of 300 and 800 in the same month sort in that order, while a row from the
            // next month still sorts after both.
            Key = "month", FilterSection = "When", Label = "Month", Width = "120px", Mono = true, Noun = "month",
            FilterKind = GridFilterKind.Picker, SortLabels = ("oldest first", "newest first"),
            Value = r => SittingHealthRules.Month(r.Month),
            SortValue = r => r.Month.Ticks + r.Row.P95,
        },
        new GridColumn<SpeedMonthRow<ScreenLoadRow>>
        {
            Key = "screen", FilterSection = "Where", Label = "Screen", Width = "minmax(220px,1fr)", Noun = "screen",
            FilterKind = GridFilterKind.Picker,
            Value = r => r.Row.Screen,
        },
        new GridColumn<SpeedMonthRow<ScreenLoadRow>>
        {
            Key = "opens", Label = "Opens", Width = "96px", Mono = true, Tone = "muted", Noun = "opens",
            SortLabels = ("fewest first", "most first"), Sum = true, SumValue = r => r.Row.Opens,
            SumFormat = n => n.ToString("N0"), SumLabel = "opens",
            Value = r => r.Row.Opens.ToString("N0"), SortValue = r => r.Row.Opens,
        },
        new GridColumn<SpeedMonthRow<ScreenLoadRow>>
        {
            Key = "median", Label = "Median", Width = "110px", Mono = true, Tone = "muted", Noun = "median",
            SortLabels = ("quickest first", "slowest first"),
            Value = r => ScreenLoadBands.Label(r.Row.Median), SortValue = r => r.Row.Median,
        },
        new GridColumn<SpeedMonthRow<ScreenLoadRow>>
        {
            Key = "p95", Label = "95th percentile", Width = "186px", Noun = "the 95th percentile",
            SortLabels = ("quickest first", "slowest first"),
            Value = r => ScreenLoadBands.Label(r.Row.P95),
            // The month's band is read from its 95th percentile and its slowest open, and the word is
            // said beside it so the shade is not carrying the reading on its own.
            SortValue = r => r.Row.P95 * 1_000_000 + r.Row.SlowestMs,
            Render = r => builder =>
            {
                // The cell's shade comes from SpeedRules.BandMs over P95 and the slowest open,
                // while its text is the same P95 label as Value, so the text and the shade come
                // from the same P95 reading.
                builder.OpenComponent<SpeedReadingCell>(44);
                builder.AddComponentParameter(45, nameof(SpeedReadingCell.Ms), SpeedRules.BandMs(r.Row.P95, r.Row.SlowestMs));
                builder.AddComponentParameter(46, nameof(SpeedReadingCell.Text), ScreenLoadBands.Label(r.Row.P95));
                builder.CloseComponent();
                // Adds a line break after the cell.
                builder.AddMarkupContent(47, "\r\n");
            },
        },
        new GridColumn<SpeedMonthRow<ScreenLoadRow>>
        {
            Key = "average", Label = "Average", Width = "96px", Mono = true, Tone = "muted", Noun = "average load",
            SortLabels = ("quickest first", "slowest first"),
            Value = r => SpeedRules.Duration(r.Row.AverageMs), SortValue = r => r.Row.AverageMs,
        },
        new GridColumn<SpeedMonthRow<ScreenLoadRow>>
        {
            Key = "server", Label = "Waiting on Raldalio", Width = "150px", Mono = true, Tone = "muted",
            Noun = "time waiting on Raldalio", SortLabels = ("least first", "most first"),
            Value = r => SpeedRules.Duration(r.Row.AverageServerMs), SortValue = r => r.Row.AverageServerMs,
        },
        new GridColumn<SpeedMonthRow<ScreenLoadRow>>
        {
            Key = "slowest", Label = "Slowest", Width = "100px", Mono = true, Tone = "muted", Noun = "slowest load",
            SortLabels = ("quickest first", "slowest first"),
            Value = r => SpeedRules.Duration(r.Row.SlowestMs), SortValue = r => r.Row.SlowestMs,
        },
    ];

    /// <summary>
    /// The lag grid repeats the month and screen columns so search, filters and the shared month
    /// sort work the same way in both views.
    /// </summary>
    readonly IReadOnlyList<GridColumn<SpeedMonthRow<ScreenLagRow>>> _lagColumns =
    [
        new GridColumn<SpeedMonthRow<ScreenLagRow>>
        {
            // FreezeMs divided by 1000 drops the remainder, so 45,500 ms adds 45. The cap of
            // 9,999,999 is under one second's worth of ticks, which keeps the tie-break too small
            // to push a row past the start of any other month.
            Key = "month", FilterSection = "When", Label = "Month", Width = "120px", Mono = true, Noun = "month",
            FilterKind = GridFilterKind.Picker, SortLabels = ("oldest first", "newest first"),
            Value = r => SittingHealthRules.Month(r.Month),
            // The time the month lost to freezes, in whole seconds and capped, as a tie-break within the month.
            SortValue = r => r.Month.Ticks + Math.Min(9_999_999, r.Row.FreezeMs / 1000),
        },
        new GridColumn<SpeedMonthRow<ScreenLagRow>>
        {
            Key = "screen", FilterSection = "Where", Label = "Screen", Width = "minmax(220px,1fr)", Noun = "screen",
            FilterKind = GridFilterKind.Picker,
            Value = r => r.Row.Screen,
            Sub = r => SpeedRules.OpensLine(r.Row),
        },
        new GridColumn<SpeedMonthRow<ScreenLagRow>>
        {
            Key = "freezes", Label = "Freezes", Width = "150px", Mono = true, Tone = "muted", Noun = "freezes",
            SortLabels = ("fewest first", "most first"), Sum = true, SumValue = r => r.Row.Freezes,
            SumFormat = n => n.ToString("N0"), SumLabel = "freezes",
            Value = r => r.Row.Freezes.ToString("N0"),
            Sub = r => $"{r.Row.FreezesPerHour:0.#} an hour",
            SortValue = r => r.Row.Freezes,
        },
        new GridColumn<SpeedMonthRow<ScreenLagRow>>
        {
            Key = "frozen", Label = "Time frozen", Width = "200px", Noun = "time frozen",
            SortLabels = ("least first", "most first"),
            Value = r => SpeedRules.FrozenLine(r.Row), SortValue = r => r.Row.FreezeMs,
            Render = r => builder =>
            {
                // The shade follows the longest single freeze while the column sorts by total
                // FreezeMs, so a month with many short freezes can sort high yet show a light
                // shade.
                builder.OpenComponent<SpeedReadingCell>(48);
                builder.AddComponentParameter(49, nameof(SpeedReadingCell.Ms), r.Row.FreezeLongestMs);
                builder.AddComponentParameter(50, nameof(SpeedReadingCell.Text), SpeedRules.FrozenLine(r.Row));
                builder.CloseComponent();
                builder.AddMarkupContent(51, "\r\n");
            },
        },
        new GridColumn<SpeedMonthRow<ScreenLagRow>>
        {
            Key = "presses", Label = "Slow presses", Width = "170px", Mono = true, Tone = "muted", Noun = "slow presses",
            SortLabels = ("fewest first", "most first"), Sum = true, SumValue = r => r.Row.SlowPresses,
            SumFormat = n => n.ToString("N0"), SumLabel = "slow presses",
            Value = r => r.Row.SlowPresses.ToString("N0"), Sub = r => SpeedRules.PressesLine(r.Row),
            SortValue = r => r.Row.SlowPresses,
        },
        new GridColumn<SpeedMonthRow<ScreenLagRow>>
        {
            Key = "rate", Label = "Redraws", Width = "150px", Mono = true, Tone = "muted", Noun = "redraws a minute",
            SortLabels = ("fewest first", "most first"),
            Value = r => SpeedRules.PerMinute(r.Row.RendersPerMinute),
            Sub = r => $"{r.Row.SlowRenders:N0} slow", SortValue = r => r.Row.RendersPerMinute,
        },
    ];

    /// <summary>
    /// Only Lag selects the freezes grid; every other value falls through to the loads grid.
    /// </summary>
    [Parameter] public SpeedReadingKind Kind { get; set; }
    /// <summary>
    /// Null is allowed: the not-ready check is skipped and the chosen grid gets an empty list.
    /// </summary>
    [Parameter] public SpeedMonthReading? Months { get; set; }
    /// <summary>
    /// When set, the error text is shown in place of either grid and takes precedence over Months
    /// and Kind.
    /// </summary>
    [Parameter] public string? Error { get; set; }
    /// <summary>
    /// Passed unchanged to whichever grid is built.
    /// </summary>
    [Parameter] public GridLoading Loading { get; set; }
    /// <summary>Asks for the monthly reading to be fetched again.</summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    /// <summary>
    /// Each branch returns early, so exactly one of the alert, the notice or a grid is built on any
    /// render.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // The read behind the grid can fail even though the page has not. Say so in place of the
        // grid, with a way to read again.
        if (Error is { } failure)
        {
            // Blazor diffs the render tree by these sequence numbers, so each must stay a fixed
            // literal unique to its position.
            __builder.OpenElement(0, "p");
            __builder.AddAttribute(1, "class", "fq-partial");
            __builder.AddAttribute(2, "role", "alert");
            __builder.AddContent(3, failure);
            __builder.CloseElement();
            __builder.AddMarkupContent(4, "\r\n    ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "pgfail-actions");
            __builder.OpenElement(7, "button");
            __builder.AddAttribute(8, "type", "button");
            __builder.AddAttribute(9, "class", "ds-btn-primary");
            // Adapts the parameterless OnRetry to the mouse-event callback type that an onclick
            // attribute takes, with this component as the receiver.
            __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetry));
            __builder.AddContent(11, "Try again");
            __builder.CloseElement();
            __builder.CloseElement();

            return;
        }

        // The pattern matches only a non-null reading whose Ready is false. A null reading or a
        // ready one goes on to the grids.
        if (Months is { Ready: false })
        {
            __builder.OpenElement(12, "p");
            __builder.AddAttribute(13, "class", "fq-partial");
            __builder.AddAttribute(14, "role", "status");
            // The notice names the database script and says the first months appear the night
            // after it is run.
            __builder.AddContent(15, "The monthly tables are not on this database yet. Run scripts/pending/sitting-health-01.sql; the first months are rolled up the night after.");
            __builder.CloseElement();

            return;
        }

        if (Kind == SpeedReadingKind.Lag)
        {
            // The freezes grid, by month.
            __builder.OpenComponent<DsDataGrid<SpeedMonthRow<ScreenLagRow>>>(16);
            // The lag and load grids use different state keys, so each grid's state is kept under
            // a key of its own.
            __builder.AddComponentParameter(17, "StateKey", "platform.faults.speed.lag.months");
            __builder.AddComponentParameter(18, "Columns", _lagColumns);
            // A missing reading becomes an empty row list rather than null, so the grid still
            // renders.
            __builder.AddComponentParameter(19, "Rows", Months?.Lags ?? []);
            __builder.AddComponentParameter(20, "Title", "Freezes and lag by month");
            __builder.AddComponentParameter(21, "RowKey", _lagKey);
            __builder.AddComponentParameter(22, "SearchPlaceholder", "Search a month or a screen");
            __builder.AddComponentParameter(23, "InitialSort", _byMonth);
            // A fetch in flight is shown as a fetch in flight, not as a finished read of nothing.
            __builder.AddComponentParameter(24, "Loading", Loading);
            __builder.AddComponentParameter(25, "CopyRows", true);
            __builder.AddComponentParameter(26, "Note", "Each month is rolled up from that month's sends every night, before the sends are let go, and kept two years. The current month is rolled again each night until it ends. Months are calendar months in UTC, so the first half-day of a month here falls in the month before.");
            __builder.AddComponentParameter(27, "CountNoun", new GridCountNoun("row", "rows"));
            __builder.AddComponentParameter(28, "EmptyTitle", "Nothing rolled up yet");
            __builder.AddComponentParameter(29, "EmptyNote", "No month has been rolled up yet. The sends are rolled up each night, so the first month shows the morning after the first sends arrive.");
            __builder.CloseComponent();

            return;
        }

        // The loads grid is the fall-through for every Kind except Lag, built with the same
        // settings as the lag grid apart from its columns, rows, key and title.
        __builder.OpenComponent<DsDataGrid<SpeedMonthRow<ScreenLoadRow>>>(30);
        __builder.AddComponentParameter(31, "StateKey", "platform.faults.speed.loads.months");
        __builder.AddComponentParameter(32, "Columns", _loadColumns);
        // Same null fallback as the lag grid, reading the Loads list instead.
        __builder.AddComponentParameter(33, "Rows", Months?.Loads ?? []);
        __builder.AddComponentParameter(34, "Title", "Screen loads by month");
        __builder.AddComponentParameter(35, "RowKey", _loadKey);
        __builder.AddComponentParameter(36, "SearchPlaceholder", "Search a month or a screen");
        __builder.AddComponentParameter(37, "InitialSort", _byMonth);
        // A fetch in flight is shown as a fetch in flight, not as a finished read of nothing.
        __builder.AddComponentParameter(38, "Loading", Loading);
        __builder.AddComponentParameter(39, "CopyRows", true);
        __builder.AddComponentParameter(40, "Note", "Each month is rolled up from that month's sends every night, before the sends are let go, and kept two years. The current month is rolled again each night until it ends. Months are calendar months in UTC, so the first half-day of a month here falls in the month before.");
        __builder.AddComponentParameter(41, "CountNoun", new GridCountNoun("row", "rows"));
        __builder.AddComponentParameter(42, "EmptyTitle", "Nothing rolled up yet");
        __builder.AddComponentParameter(43, "EmptyNote", "No month has been rolled up yet. The sends are rolled up each night, so the first month shows the morning after the first sends arrive.");
        __builder.CloseComponent();
    }
}

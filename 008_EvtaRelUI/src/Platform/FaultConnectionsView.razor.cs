/*
 * Renders a connections panel that shows one of three things: an error with a retry button, a
 * notice that the health tables are missing, or a data grid. It first checks ByMonth to choose
 * between the window's readings and the rolled-up months. The constructor builds two column sets
 * once from the shared Columns factory. The window grid reads each ConnectionRow directly. The
 * month grid reads the row wrapped in each SpeedMonthRow and puts a month column in front. The
 * parent supplies the readings, errors, loading state and retry callback, and the component keeps
 * no other state, so every render is decided by those parameters alone.
 */
using System;
using System.Collections.Generic;
using Raldalio.Application.DTOs.Management;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Platform;

/// <summary>The Connections panel: one row per computer on a network, with its calls,
/// failures, retries, round trips and cut-offs, either over the window or by the
/// retained months.</summary>
public class FaultConnectionsView : ComponentBase
{
    /// <summary>
    /// Joins computer and network with a bar, so one computer seen on two networks gives two rows,
    /// for example "A|n1" and "A|n2", each with its own key.
    /// </summary>
    private static readonly Func<ConnectionRow, object> _key =
        r => (object)$"{r.Computer}|{r.Network}";
    /// <summary>
    /// The month is formatted as yyyy-MM, so any two dates in the same month give the same key
    /// prefix; the key depends only on month, computer and network.
    /// </summary>
    private static readonly Func<SpeedMonthRow<ConnectionRow>, object> _monthKey =
        r => (object)$"{r.Month:yyyy-MM}|{r.Row.Computer}|{r.Row.Network}";

    /// <summary>
    /// Starting sort for the window grid. The name must match the "failed" column Key, and
    /// descending puts the computers with the most failed calls first.
    /// </summary>
    private static readonly GridSort _byFailed = new("failed", Descending: true);
    /// <summary>
    /// Starting sort for the month grid on the "month" column. Descending matches that column's
    /// "newest first" label.
    /// </summary>
    private static readonly GridSort _byMonth = new("month", Descending: true);

    /// <summary>
    /// Built once per instance, so every render hands the grid the same list object rather than a
    /// new one.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<ConnectionRow>> _columns;
    private readonly IReadOnlyList<GridColumn<SpeedMonthRow<ConnectionRow>>> _monthColumns;

    /// <summary>
    /// When null, the grid gets an empty row array and an empty note, and shows its empty title.
    /// </summary>
    [Parameter] public ConnectionReading? Reading { get; set; }
    [Parameter] public string? Error { get; set; }

    /// <summary>The rolled-up connection history, shown when the grid is by month.</summary>
    [Parameter] public SpeedMonthReading? Months { get; set; }

    /// <summary>Why the month load failed, if it did.</summary>
    [Parameter] public string? MonthsError { get; set; }

    /// <summary>True when the grid is showing the retained months rather than the window.</summary>
    [Parameter] public bool ByMonth { get; set; }

    /// <summary>The app named in the empty note.</summary>
    [Parameter] public string App { get; set; }

    /// <summary>
    /// Passed straight through to whichever grid is drawn; the error and not-ready branches ignore
    /// it.
    /// </summary>
    [Parameter] public GridLoading Loading { get; set; }
    /// <summary>
    /// Wired to the "Try again" button in both error branches; this component never calls it
    /// itself.
    /// </summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    public FaultConnectionsView()
    {
        // The identity projection: in the window grid each row already is a ConnectionRow.
        _columns = Columns<ConnectionRow>(r => r);

        // The same cells under a month, led by the month itself. The row key leads
        // with it, which keeps one machine's line in one month apart from its line
        // in another.
        var monthColumn = new GridColumn<SpeedMonthRow<ConnectionRow>>
        {
            Key = "month",
            FilterSection = "When",
            Label = "Month",
            Width = "120px",
            Mono = true,
            Noun = "month",
            FilterKind = GridFilterKind.Picker,
            SortLabels = ("oldest first", "newest first"),
            Value = r => SittingHealthRules.Month(r.Month),
            SortValue = r => (IComparable)(r.Month.Ticks + r.Row.Failed),
        };
        // Same cells as the window grid, reading through r.Row, so both grids format, sum and sort
        // a connection identically.
        var inner = Columns<SpeedMonthRow<ConnectionRow>>(r => r.Row);
        // One slot larger than the inner columns, leaving index 0 for the month column.
        var all = new GridColumn<SpeedMonthRow<ConnectionRow>>[inner.Count + 1];
        int c = 0;
        // Month goes first, so it is the leftmost column.
        all[c++] = monthColumn;
        foreach (var column in inner) all[c++] = column;
        _monthColumns = all;
    }

    /// <summary>The cells of a row, shared by the window's list and the months behind it.</summary>
    private static IReadOnlyList<GridColumn<T>> Columns<T>(Func<T, ConnectionRow> row) => new[]
    {
        new GridColumn<T>
        {
            // Two keys here, "failed" and the month column's "month", are named by the static
            // starting sorts and must stay in step with them. The failed sort packs the cut-off
            // into the low six digits: CutOffMs is turned into seconds and capped at 999,999, so
            // it never reaches the next failure's step of a million. For example, 3 failed calls
            // with 5,000,000 ms cut off sort as 3,005,000. The round-trip sort packs the same way,
            // as MedianBand × 100 + P95Band.
            Key = "computer",
            FilterSection = "Where",
            Label = "Computer",
            Width = "minmax(160px,1fr)",
            Noun = "computer",
            FilterKind = GridFilterKind.Picker,
            Value = r => SittingHealthRules.Computer(row(r).Computer),
            Sub = r => row(r).AppVersion is { } v ? "version " + v : null,
            SortValue = r => (IComparable)row(r).Computer,
        },

        new GridColumn<T>
        {
            Key = "network",
            FilterSection = "Where",
            Label = "Network",
            Width = "minmax(180px,1fr)",
            Mono = true,
            Noun = "network",
            FilterKind = GridFilterKind.Picker,
            Value = r => row(r).Network,
            Sub = r => "last sent " + ServerRules.Nz(row(r).LastSeenUtc, "d MMM HH:mm"),
        },

        new GridColumn<T>
        {
            Key = "calls",
            Label = "Calls",
            Width = "100px",
            Mono = true,
            Tone = "muted",
            Noun = "calls",
            SortLabels = ("fewest first", "most first"),
            Sum = true,
            SumValue = r => row(r).Calls,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "calls",
            Value = r => row(r).Calls.ToString("N0"),
            SortValue = r => (IComparable)row(r).Calls,
        },

        new GridColumn<T>
        {
            Key = "failed",
            Label = "Failed",
            Width = "240px",
            Mono = true,
            Noun = "failed calls",
            SortLabels = ("fewest first", "most first"),
            Sum = true,
            SumValue = r => row(r).Failed,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "failed",
            Value = r => row(r).Failed == 0 ? "0"
                : $"{row(r).Failed:N0} ({row(r).FailedPercent:0.#}%)",
            Sub = r => SittingHealthRules.FailedLine(row(r)),
            // By failed count, ties broken by how long the cut-off ran.
            SortValue = r => (IComparable)(row(r).Failed * 1_000_000L + Math.Min(999_999L, row(r).CutOffMs / 1000)),
        },

        new GridColumn<T>
        {
            Key = "retries",
            Label = "Retries",
            Width = "100px",
            Mono = true,
            Tone = "muted",
            Noun = "retries",
            SortLabels = ("fewest first", "most first"),
            Sum = true,
            SumValue = r => row(r).Retries,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "retries",
            Value = r => row(r).Retries.ToString("N0"),
            SortValue = r => (IComparable)row(r).Retries,
        },

        new GridColumn<T>
        {
            // The median round trip's band, ties broken by the 95th percentile's.
            Key = "median",
            Label = "Round trip",
            Width = "200px",
            Mono = true,
            Tone = "muted",
            Noun = "median round trip",
            SortLabels = ("quickest first", "slowest first"),
            Value = r => ScreenLoadBands.Label(row(r).MedianBand),
            Sub = r => SittingHealthRules.RoundTripLine(row(r)),
            SortValue = r => (IComparable)(row(r).MedianBand * 100 + row(r).P95Band),
        },

        new GridColumn<T>
        {
            Key = "slow",
            Label = "Slow calls",
            Width = "110px",
            Mono = true,
            Tone = "muted",
            Noun = "calls of two seconds or more",
            SortLabels = ("fewest first", "most first"),
            Sum = true,
            SumValue = r => row(r).SlowCalls,
            SumFormat = n => n.ToString("N0"),
            SumLabel = "slow calls",
            Value = r => row(r).SlowCalls.ToString("N0"),
            Sub = _ => "2s or more",
            SortValue = r => (IComparable)row(r).SlowCalls,
        },

        new GridColumn<T>
        {
            Key = "cutoff",
            Label = "Cut off",
            Width = "170px",
            Mono = true,
            Tone = "muted",
            Noun = "time cut off",
            SortLabels = ("least first", "most first"),
            Value = r => SittingHealthRules.CutOffLine(row(r)),
            SortValue = r => (IComparable)row(r).CutOffMs,
        },
    };

    /// <summary>
    /// The checks run in a fixed order: ByMonth first, then the error, then the not-ready notice,
    /// then the grid. Every branch returns, so only one of them is drawn. Each builder call carries
    /// its own fixed sequence number, which the renderer uses to match output between renders, so
    /// new calls need numbers not already used here.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (ByMonth)
        {
            // A month load error takes priority over any Months value. The text goes out with role
            // "alert" so screen readers announce it.
            if (MonthsError is not null)
            {
                __builder.OpenElement(0, "p");
                __builder.AddAttribute(1, "class", "fq-partial");
                __builder.AddAttribute(2, "role", "alert");
                __builder.AddContent(3, MonthsError);
                __builder.CloseElement();
                __builder.AddMarkupContent(4, "\r\n        ");
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "pgfail-actions");
                __builder.OpenElement(7, "button");
                __builder.AddAttribute(8, "type", "button");
                __builder.AddAttribute(9, "class", "ds-btn-primary");
                // Created with this component as the receiver, so after the parent's handler runs,
                // this component renders again and can show the result of the retry.
                __builder.AddAttribute(10, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnRetry));
                __builder.AddContent(11, "Try again");
                __builder.CloseElement();
                __builder.CloseElement();
                // Returns early, so neither the notice nor the grid is drawn under the error.
                return;
            }

            // Matches only a non-null reading whose Ready is false. A null Months falls through to
            // the grid with no rows and shows its empty note instead.
            if (Months is { Ready: false })
            {
                __builder.OpenElement(12, "p");
                __builder.AddAttribute(13, "class", "fq-partial");
                __builder.AddAttribute(14, "role", "status");
                __builder.AddContent(15, "The monthly tables are not on this database yet. Run scripts/pending/sitting-health-01.sql; the first months are rolled up the night after.");
                __builder.CloseElement();
                return;
            }

            // The month grid gets a different StateKey from the window grid, keeping the two
            // views' saved state apart.
            __builder.OpenComponent<DsDataGrid<SpeedMonthRow<ConnectionRow>>>(16);
            __builder.AddComponentParameter(17, "StateKey", "platform.faults.speed.connections.months");
            __builder.AddComponentParameter(18, "Columns", _monthColumns);
            // A null Months, or one without connections, becomes an empty array, so the grid
            // always receives a list.
            __builder.AddComponentParameter(19, "Rows", (object)(Months?.Connections ?? System.Array.Empty<SpeedMonthRow<ConnectionRow>>()));
            __builder.AddComponentParameter(20, "Title", "Connections by month");
            // Uses the month-leading key, because the same computer and network appear once per
            // month.
            __builder.AddComponentParameter(21, "RowKey", _monthKey);
            __builder.AddComponentParameter(22, "SearchPlaceholder", "Search a month, a computer or a network");
            __builder.AddComponentParameter(23, "InitialSort", _byMonth);
            __builder.AddComponentParameter(24, "Loading", Loading);
            __builder.AddComponentParameter(25, "CopyRows", true);
            __builder.AddComponentParameter(26, "Note", "Each month is rolled up from that month's sends every night, before the sends are let go, and kept two years. The current month is rolled again each night until it ends. Months are calendar months in UTC, so the first half-day of a month here falls in the month before.");
            __builder.AddComponentParameter(27, "CountNoun", new GridCountNoun("row", "rows"));
            __builder.AddComponentParameter(28, "EmptyTitle", "Nothing rolled up yet");
            __builder.AddComponentParameter(29, "EmptyNote", "No month has been rolled up yet. The sends are rolled up each night, so the first month shows the morning after the first sends arrive.");
            __builder.CloseComponent();
            return;
        }

        // Window branch. Error is checked before Reading, so a failed load shows the alert even
        // when an earlier reading is still set.
        if (Error is not null)
        {
            __builder.OpenElement(30, "p");
            __builder.AddAttribute(31, "class", "fq-partial");
            __builder.AddAttribute(32, "role", "alert");
            __builder.AddContent(33, Error);
            __builder.CloseElement();
            __builder.AddMarkupContent(34, "\r\n    ");
            __builder.OpenElement(35, "div");
            __builder.AddAttribute(36, "class", "pgfail-actions");
            __builder.OpenElement(37, "button");
            __builder.AddAttribute(38, "type", "button");
            __builder.AddAttribute(39, "class", "ds-btn-primary");
            __builder.AddAttribute(40, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, OnRetry));
            __builder.AddContent(41, "Try again");
            __builder.CloseElement();
            __builder.CloseElement();
            // Returns early, so the grid is not drawn under the error.
            return;
        }

        if (Reading is { Ready: false })
        {
            // A database the release has not reached yet, which the grid's own state
            // could not say: it draws the same "no rows" for this and for a quiet month.
            __builder.OpenElement(42, "p");
            __builder.AddAttribute(43, "class", "fq-partial");
            __builder.AddAttribute(44, "role", "status");
            __builder.AddContent(45, "The sitting_health and connection_health tables are not on this database yet. Run scripts/pending/sitting-health-01.sql; until then the desktop app keeps its counts and sends them once they are there.");
            __builder.CloseElement();
            return;
        }

        // The window grid, shown once there is no error and the tables exist, including while
        // Reading is still null.
        __builder.OpenComponent<DsDataGrid<ConnectionRow>>(46);
        __builder.AddComponentParameter(47, "StateKey", "platform.faults.speed.connections");
        __builder.AddComponentParameter(48, "Columns", _columns);
        // With a null Reading the grid gets no rows and shows the EmptyTitle and EmptyNote below.
        __builder.AddComponentParameter(49, "Rows", (object)(Reading?.Computers ?? System.Array.Empty<ConnectionRow>()));
        __builder.AddComponentParameter(50, "Title", "Connections");
        // Keyed by computer and network alone, since the window has one row per pair.
        __builder.AddComponentParameter(51, "RowKey", _key);
        __builder.AddComponentParameter(52, "SearchPlaceholder", "Search a computer or a network");
        __builder.AddComponentParameter(53, "InitialSort", _byFailed);
        __builder.AddComponentParameter(54, "Loading", Loading);
        __builder.AddComponentParameter(55, "CopyRows", true);
// The note is built from the reading only when one is present; otherwise the grid gets an empty
// string.
__builder.AddComponentParameter(56, "Note", (object)(Reading is { } __h ? SittingHealthRules.ConnectionsNote(__h) : string.Empty));
        __builder.AddComponentParameter(57, "CountNoun", new GridCountNoun("computer on a network", "computers on a network"));
        __builder.AddComponentParameter(58, "EmptyTitle", "Nothing sent yet");
        // The fixed sentence is passed to SittingHealthRules.EmptyNote together with App, which
        // names the app in the note.
        __builder.AddComponentParameter(59, "EmptyNote", SittingHealthRules.EmptyNote(
            "No computer has sent its calls in this window. They go with the screen loads, on sign-out, on closing and every four hours, so a window that began with the release that counts them may simply be waiting for the first sends.",
            App));
        __builder.CloseComponent();
    }
}

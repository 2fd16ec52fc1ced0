/*
 * Shows how much the organisation's database writes: a summary card, a daily bar strip with
 * release marks, and a grid that switches between a table grain and a write-site grain. On
 * initialisation it registers with an optional cascading freshness tracker and loads one writes
 * reading from the API. The same LoadAsync serves the first load, the tracker's refresh and the
 * Try again button. Every render reads the shared fields _reading, _error, _sites and _loading, so
 * one load changes what each card shows. A load error replaces the whole pane with a failure card
 * until a later load succeeds.
 */
using System.Globalization;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Management;
using Raldalio.Core;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Platform;

/// <summary>The writes mode of the Faults screen — what the organisation's database is asked to write, counted
/// rather than listed. Two grains, switched from the grid's head: what this organisation's
/// database writes, a table at a time, and what this API writes, a site at a time.</summary>
/// <remarks>
/// The API is only half of the system: the old system and the mobile app write through their own
/// services, which this API does not time — so their sites are not here. Their tables are, under Tables.
///
/// A row rate is the rise between two daily count snapshots, kept for up to 90 days.
/// </remarks>
public partial class FaultWritesPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Required by the component contract; a parent must set it even though rendering here reads
    /// only the loaded reading.
    /// </summary>
    [Parameter, EditorRequired] public FaultSelection Source { get; set; } = null!;

    /// <summary>
    /// Optional: with no tracker cascaded, nothing is registered and the pane loads only on
    /// initialisation or Try again.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// The registration handle from the tracker; LoadAsync calls Loaded on it after each successful
    /// read, and Dispose releases it.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Null until the first successful load; a later failed load leaves it as it was, but the
    /// failure card hides it.
    /// </summary>
    private WritesReading? _reading;
    /// <summary>
    /// When set, BuildRenderTree shows only the failure card. LoadAsync clears it at the start of
    /// every attempt.
    /// </summary>
    private string? _error;
    /// <summary>
    /// False shows the table grain, so tables are the default view.
    /// </summary>
    private bool _sites;

    /// <summary>The in-flight status handed to the grid; cleared once the first load ends.</summary>
    private GridLoading? _loading = new("Reading what this organisation writes", null);

    /// <summary>Two grains, switched from the grid's head.</summary>
    private static readonly IReadOnlyList<DsSegment.Option> Grains =
    [
        new("tables", "Tables"),
        new("sites", "Write sites"),
    ];

    /// <summary>
    /// Both sorts start on the column keyed "perDay", most first; each grid gets its own instance.
    /// </summary>
    private static readonly GridSort _byPerDay = new("perDay", Descending: true);
    private static readonly GridSort _byTablePerDay = new("perDay", Descending: true);

    /// <summary>Each row's key in the grid.</summary>
    private static readonly Func<WriteSiteRow, object?> _siteKey = r => r.Site;

    /// <summary>
    /// Table names serve as row keys, so they are assumed unique within one reading.
    /// </summary>
    private static readonly Func<WriteTableRow, object?> _tableKey = r => r.Name;

    /// <summary>The table grain's columns. Retention is filtered by the kind of retention it is, and the
    /// reason sits under it in quiet type.</summary>
    private readonly IReadOnlyList<GridColumn<WriteTableRow>> _tableColumns =
    [
        new()
        {
            // The line under the name falls back in order: what the table holds, then "pinned" for
            // a pinned table, then "not described".
            Key = "name", Label = "Table", Width = "230px", Mono = true, Noun = "table",
            Value = r => r.Name,
            Sub = r => r.Holds ?? (r.Pinned ? "pinned" : "not described"),
        },
        new()
        {
            Key = "by", FilterSection = "Who", Label = "Written by", Width = "180px",
            Tone = "muted", Noun = "writer",
            Value = r => r.WrittenBy ?? "Not known", Filter = true, Groupable = true,
        },
        new()
        {
            Key = "perDay", Label = "Rows a day", Width = "210px",
            Noun = "rows a day", SortLabels = ("fewest first", "most first"),
            Value = r => Figure(r.RowsPerDay),
            SortValue = r => (IComparable)(r.RowsPerDay ?? -1d),
            Render = r => PerDayCell(r.RowsPerDay),
        },
        new()
        {
            Key = "held", Label = "Rows held", Width = "120px", Mono = true, Tone = "muted",
            Noun = "rows held", SortLabels = ("fewest first", "most first"),
            Value = r => Compact(r.RowsHeld),
            SortValue = r => (IComparable)r.RowsHeld,
        },
        new()
        {
            Key = "retention", FilterSection = "Status", Label = "Retention", Width = "216px",
            Noun = "retention", Value = r => r.Retention, Sub = r => r.RetentionWhy,
            Filter = true, Groupable = true,
            Render = r => (RenderFragment)(__b =>
            {
                // Sequence numbers here are fixed per code position and not per row, so the
                // renderer can diff each cell's frames the same way every time.
                __b.OpenElement(0, "span");
                __b.AddAttribute(1, "class", "fsv-cell2");
                __b.OpenElement(2, "span");
                __b.AddAttribute(3, "class", "fw-ret");
                // Inoperative retention gets the warn tone; otherwise the null value leaves the
                // attribute off.
                __b.AddAttribute(4, "data-tone", r.RetentionInoperative ? "warn" : null);
                __b.AddContent(5, r.Retention);
                __b.CloseElement();
                // The reason span is drawn only when there is a reason, so a retention with no
                // explanation is a single line.
                if (r.RetentionWhy is { } why)
                {
                    __b.OpenElement(6, "span");
                    __b.AddContent(7, why);
                    __b.CloseElement();
                }
                __b.CloseElement();
            }),
        },
    ];

    /// <summary>The site grain's columns, from the server's request rollups.</summary>
    private readonly IReadOnlyList<GridColumn<WriteSiteRow>> _siteColumns =
    [
        new()
        {
            // The site name is both the grid key and the text that A–Z sorting compares.
            Key = "site", Label = "Write site", Width = "300px", Mono = true, Noun = "write site",
            SortLabels = ("A–Z", "Z–A"), Value = r => r.Site,
        },
        new()
        {
            Key = "fires", Label = "What fires it", Width = "minmax(220px,1fr)", Tone = "muted",
            Noun = "trigger", Sortable = false, Value = r => r.Fires ?? "—",
        },
        new()
        {
            Key = "perDay", Label = "Rows a day", Width = "210px",
            Noun = "rows a day", SortLabels = ("fewest first", "most first"),
            Value = r => Figure(r.RowsPerDay), SortValue = r => (IComparable)r.RowsPerDay,
            Render = r => PerDayCell(r.RowsPerDay),
        },
    ];

    /// <summary>
    /// Blazor re-renders after this completes, so the loaded reading appears without an explicit
    /// StateHasChanged here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        // The ??= registers at most once even if initialisation logic runs again, and the tracker
        // calls RefreshForPillAsync on each refresh.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    /// <summary>
    /// Releasing the registration stops the tracker from calling back into a component that has
    /// left the page.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The tracker can call in from outside this component's render cycle, so the re-render is
    /// marshalled through InvokeAsync rather than relying on Blazor's automatic render after an
    /// event.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fw");
        // An error takes precedence over any earlier reading, so stale figures are never shown
        // beside a failure message.
        if (_error is { } error)
        {
            RenderFailure(__builder, error);
        }
        else
        {
            // The summary and the strip share one top row; the grid follows below it.
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "fw-top");
            RenderReadings(__builder);
            RenderStrip(__builder);
            __builder.CloseElement();
            RenderGrid(__builder);
        }
        __builder.CloseElement();
    }

    /// <summary>The failure card, with the way to ask again.</summary>
    private void RenderFailure(RenderTreeBuilder __b, string error)
    {
        // Sequence numbers in each helper sit in their own range, so every frame position in the
        // pane's tree has a distinct number.
        __b.OpenElement(2, "div");
        __b.AddAttribute(3, "class", "fsv-card");
        __b.OpenElement(4, "div");
        __b.AddAttribute(5, "class", "fsv-sec");
        __b.AddAttribute(6, "data-first", "1");
        __b.OpenElement(7, "p");
        __b.AddAttribute(8, "class", "fq-partial");
        __b.AddAttribute(9, "role", "alert");
        __b.AddContent(10, error);
        __b.CloseElement();
        __b.OpenElement(12, "div");
        __b.AddAttribute(13, "class", "pgfail-actions");
        __b.OpenElement(14, "button");
        __b.AddAttribute(15, "type", "button");
        __b.AddAttribute(16, "class", "ds-btn-primary");
        // The callback targets this component, so Blazor re-renders once LoadAsync finishes.
        // LoadAsync clears the error first, so a successful retry brings the full pane back.
        __b.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        __b.AddContent(18, "Try again");
        __b.CloseElement();
        __b.CloseElement();
        __b.CloseElement();
        __b.CloseElement();
    }

    /// <summary>The summary card: rows a day, rows held and days counted.</summary>
    private void RenderReadings(RenderTreeBuilder __b)
    {
        __b.OpenElement(21, "div");
        __b.AddAttribute(22, "class", "fw-card fw-pad");
        __b.AddAttribute(23, "data-fill", "1");
        __b.OpenComponent<DsCardHead>(24);
        __b.AddComponentParameter(25, "Title", "Database writes");
        __b.AddComponentParameter(26, "Hint", HeadNote);
        __b.AddComponentParameter(27, "Class", "fw-ch");
        __b.CloseComponent();

        __b.OpenElement(29, "div");
        __b.AddAttribute(30, "class", "fw-reads");

        __b.OpenElement(31, "span");
        __b.AddAttribute(32, "class", "fw-read");
        __b.OpenElement(33, "span");
        __b.AddAttribute(34, "class", "fw-rv");
        // Each of the three readings falls back to a dash while no reading has loaded.
        __b.AddContent(35, Figure(_reading?.RowsPerDay));
        __b.CloseElement();
        __b.AddMarkupContent(36, "<span class=\"fsv-k\">Rows a day</span>");
        __b.CloseElement();

        __b.OpenElement(38, "span");
        __b.AddAttribute(39, "class", "fw-read");
        __b.OpenElement(40, "span");
        __b.AddAttribute(41, "class", "fw-rv");
        // Rows held uses the compact form, so a figure of 2,500,000 reads as 2.5M.
        __b.AddContent(42, _reading is { } held ? Compact(held.RowsHeld) : "—");
        __b.CloseElement();
        __b.AddMarkupContent(43, "<span class=\"fsv-k\">Rows held</span>");
        __b.CloseElement();

        __b.OpenElement(45, "span");
        __b.AddAttribute(46, "class", "fw-read");
        __b.OpenElement(47, "span");
        __b.AddAttribute(48, "class", "fw-rv");
        // Days counted is the number that HeadNote uses to choose between "counting since today",
        // a short average and the 7-day average.
        __b.AddContent(49, _reading is { } counted ? counted.DaysOfHistory.ToString("N0") : "—");
        __b.CloseElement();
        __b.AddMarkupContent(50, "<span class=\"fsv-k\">Days counted</span>");
        __b.CloseElement();

        __b.CloseElement();
        __b.CloseElement();
    }

    /// <summary>The daily strip: one bar a day, scaled to the busiest day, with a mark where a release shipped.</summary>
    private void RenderStrip(RenderTreeBuilder __b)
    {
        __b.OpenElement(52, "div");
        __b.AddAttribute(53, "class", "fw-card fw-pad");
        __b.OpenComponent<DsCardHead>(54);
        __b.AddComponentParameter(55, "Title", "Rows a day");
        __b.AddComponentParameter(56, "Hint", StripNote);
        __b.AddComponentParameter(57, "Class", "fw-ch");
        __b.CloseComponent();

        __b.OpenElement(59, "div");
        __b.AddAttribute(60, "class", "fw-strip");
        __b.AddAttribute(61, "role", "img");
        __b.AddAttribute(62, "aria-label", StripLabel);
        // Bars and release marks are drawn only when there is at least one day, so days[0] and Max
        // below always have data.
        if (_reading is { Daily: { Count: > 0 } days } reading)
        {
            var firstDay = days[0].Day;
            // The floor of 1 keeps the division below defined when every day counted zero rows.
            var most = Math.Max(1L, days.Max(d => d.Rows));
            foreach (var day in days)
            {
                // Heights scale to a 44px maximum with a 2px floor. For example, with a busiest
                // day of 5,000 rows, a 1,250-row day is round(1,250 × 44 / 5,000) = 11px, and a
                // zero day still shows as 2px.
                var height = Math.Max(2, (int)Math.Round(day.Rows * 44d / most));
                __b.OpenElement(63, "span");
                __b.AddAttribute(64, "class", "fw-sb");
                __b.AddAttribute(65, "title", $"{day.Day.ToString("d MMM", NzCulture.Nz)} · {day.Rows:N0} rows");
                __b.AddAttribute(66, "style", "height:" + height + "px");
                __b.CloseElement();
            }
            // Releases before the first counted day are dropped, since they have no bar to sit
            // over.
            foreach (var release in reading.Releases.Where(x => x.Day >= firstDay))
            {
                // Each mark sits at the centre of its day's slot, counted in calendar days from
                // the first bar. For example, with 10 days, a release 3 days after the first gives
                // (3 + 0.5) × 100 / 10 = 35%.
                var left = (release.Day.DayNumber - firstDay.DayNumber + 0.5) * 100d / days.Count;
                __b.OpenElement(67, "span");
                __b.AddAttribute(68, "class", "fw-mark");
                __b.AddAttribute(69, "title", release.Version + " shipped " + release.Day.ToString("d MMM", NzCulture.Nz));
                // InvariantCulture keeps a decimal point in the CSS value; a culture with a
                // decimal comma would produce an invalid left offset.
                __b.AddAttribute(70, "style", "left:" + left.ToString("0.##", CultureInfo.InvariantCulture) + "%");
                __b.CloseElement();
            }
        }
        __b.CloseElement();

        __b.OpenElement(72, "div");
        __b.AddAttribute(73, "class", "fw-axis");
        // The axis labels only the first and last counted days, so a single day shows the same
        // date twice.
        if (_reading is { Daily: { Count: > 0 } axis })
        {
            __b.OpenElement(74, "span");
            __b.AddContent(75, axis[0].Day.ToString("d MMM", NzCulture.Nz));
            __b.CloseElement();
            __b.OpenElement(77, "span");
            __b.AddContent(78, axis[^1].Day.ToString("d MMM", NzCulture.Nz));
            __b.CloseElement();
        }
        __b.CloseElement();

        __b.CloseElement();
    }

    /// <summary>The grid card, headed by the grain switch, showing either grain.</summary>
    private void RenderGrid(RenderTreeBuilder __b)
    {
        __b.OpenElement(79, "div");
        __b.AddAttribute(80, "class", "fw-card fw-grow");
        __b.OpenComponent<DsCardHead>(81);
        // The title follows the grain, while GrainNote gives the count for whichever grid is
        // showing.
        __b.AddComponentParameter(82, "Title", _sites ? "Write sites" : "Biggest writers");
        __b.AddComponentParameter(83, "Hint", GrainNote);
        __b.AddComponentParameter(84, "Class", "fw-ghead");
        // The grain switch goes into the card head's Actions slot as a render fragment.
        __b.AddAttribute(85, "Actions", (RenderFragment)RenderGrainSwitch);
        __b.CloseComponent();

        // Only one grid exists at a time. Each grain has its own StateKey and its own columns, so
        // switching grains replaces the grid component.
        if (_sites)
        {
            __b.OpenComponent<DsDataGrid<WriteSiteRow>>(91);
            __b.AddComponentParameter(92, "StateKey", "platform.faults.writes.sites");
            __b.AddComponentParameter(93, "Columns", _siteColumns);
            // An empty array stands in until a reading loads, so the grid shows its loading status
            // rather than receiving null rows.
            __b.AddComponentParameter(94, "Rows", _reading?.Sites ?? Array.Empty<WriteSiteRow>());
            __b.AddComponentParameter(95, "Title", "Write sites");
            __b.AddComponentParameter(96, "RowKey", _siteKey);
            __b.AddComponentParameter(97, "SearchPlaceholder", "Search a write site");
            __b.AddComponentParameter(98, "InitialSort", _byPerDay);
            // Both grids share _loading. It is non-null only until the first load ends, so later
            // refreshes update rows without a loading state.
            __b.AddComponentParameter(99, "Loading", _loading);
            __b.AddComponentParameter(100, "CopyRows", true);
            __b.AddComponentParameter(101, "Note", "One row per route on this API that writes, from the request rollups — calls a day over the last 7 days, each writing at least one row. The old system and the mobile app write through their own services, which this API cannot time, so their sites are not here; their tables are, under Tables.");
            __b.AddComponentParameter(102, "CountNoun", new GridCountNoun("write site", "write sites"));
            __b.AddComponentParameter(103, "EmptyTitle", "Nothing counted");
            __b.AddComponentParameter(104, "EmptyNote", "Write sites come from the request rollups; an empty list means none has been written in the period.");
            __b.CloseComponent();
        }
        else
        {
            __b.OpenComponent<DsDataGrid<WriteTableRow>>(105);
            __b.AddComponentParameter(106, "StateKey", "platform.faults.writes.tables");
            __b.AddComponentParameter(107, "Columns", _tableColumns);
            __b.AddComponentParameter(108, "Rows", _reading?.Tables ?? Array.Empty<WriteTableRow>());
            __b.AddComponentParameter(109, "Title", "Tables");
            __b.AddComponentParameter(110, "RowKey", _tableKey);
            __b.AddComponentParameter(111, "SearchPlaceholder", "Search a table");
            __b.AddComponentParameter(112, "InitialSort", _byTablePerDay);
            __b.AddComponentParameter(113, "Loading", _loading);
            __b.AddComponentParameter(114, "CopyRows", true);
            __b.AddComponentParameter(115, "Note", "The tables this organisation's database writes most, counted rather than listed — plus this app's own tables and this centre's own stores, always shown so a zero is still visible. Rows a day is the movement of each table's counter between daily snapshots; rows held is InnoDB's estimate. The bar is a log scale — each fifth of it is ten times the last. Retention is what prunes the table, not what the screen shows.");
            __b.AddComponentParameter(116, "CountNoun", new GridCountNoun("table", "tables"));
            __b.AddComponentParameter(117, "EmptyTitle", "Nothing counted");
            __b.AddComponentParameter(118, "EmptyNote", "The counts come from the organisation's own database; an empty list means the count did not run.");
            __b.CloseComponent();
        }

        __b.CloseElement();
    }

    /// <summary>The segment that switches between the two grains.</summary>
    private void RenderGrainSwitch(RenderTreeBuilder __b)
    {
        __b.OpenComponent<DsSegment>(86);
        __b.AddComponentParameter(87, "Options", Grains);
        __b.AddComponentParameter(88, "Value", _sites ? "sites" : "tables");
        // Switching only flips _sites and re-renders; no reload is needed, because one reading
        // carries both Sites and Tables.
        __b.AddComponentParameter(89, "ValueChanged", EventCallback.Factory.Create<string>(this, v => { _sites = v == "sites"; }));
        __b.AddComponentParameter(90, "AriaLabel", "Which grain to show");
        __b.CloseComponent();
    }

    /// <summary>Rows a day as the summary card and the column both want it written.</summary>
    private static string Figure(double? value) => value is >= 10 ? value.Value.ToString("N0") : value is { } v ? v.ToString("0.#") : "—";

    /// <summary>
    /// A missing count reads as a dash; otherwise it is a whole number with group separators.
    /// </summary>
    private static string Figure(long? value) => value is { } v ? v.ToString("N0") : "—";

    /// <summary>
    /// Below 10,000 the full number is shown. From 10,000 it shows thousands to one decimal (45,000
    /// gives 45K), and from a million it shows millions to two decimals (1,234,567 gives 1.23M).
    /// </summary>
    private static string Compact(long n) => n switch
    {
        >= 1_000_000 => (n / 1_000_000.0).ToString("0.##") + "M",
        >= 10_000 => (n / 1000.0).ToString("0.#") + "K",
        _ => n.ToString("N0"),
    };

    /// <summary>The rate bar's own measure, on a log scale: each fifth of the bar is ten times the last.
    /// Five decades: ten a day fills 20%, a thousand 60%, a hundred thousand or more the whole bar.
    /// The floor of 4% keeps a table with almost no rate visible as a mark; no rate at all draws none.</summary>
    private static int LogPercent(double? perDay) =>
        perDay is { } v ? (int)Math.Round(Math.Clamp(Math.Log10(Math.Max(v, 1)) / 5 * 100, 4, 100)) : 0;

    /// <summary>The rate cell: the figure over a quiet bar on a log scale (<see cref="LogPercent"/>).</summary>
    private static RenderFragment PerDayCell(double? perDay) => __b =>
    {
        __b.OpenElement(0, "span");
        __b.AddAttribute(1, "class", "fw-perday");
        __b.OpenElement(2, "span");
        __b.AddAttribute(3, "class", "fw-perday-v");
        __b.AddContent(4, Figure(perDay));
        __b.CloseElement();
        __b.OpenElement(5, "span");
        __b.AddAttribute(6, "class", "fw-perday-bar");
        __b.AddAttribute(7, "aria-hidden", "true");
        __b.OpenElement(8, "span");
        __b.AddAttribute(9, "class", "fw-perday-fill");
        // Rates above 10,000 a day take the warn tone. A null rate compares false, so it gets no
        // tone, and LogPercent draws no fill for it.
        __b.AddAttribute(10, "data-tone", perDay > 10000 ? "warn" : null);
        // The width is LogPercent of the rate. For example, 1,000 a day gives log10(1,000) / 5 ×
        // 100 = 60%, and 0.5 a day is raised to 1, which gives 0 and is lifted to the 4% floor.
        __b.AddAttribute(11, "style", "width:" + LogPercent(perDay) + "%");
        __b.CloseElement();
        __b.CloseElement();
        __b.CloseElement();
    };
}

/*
 * Holds the state of the Hours view component: its scope parameter, injected services, caches of
 * API reads keyed by string, row lists, grid columns, and static lookup tables for status bands,
 * empty-state phrases, span and lunch picks and chart keys. The span picks and span segments are
 * built from the same span list, so both offer the same options. The planned-against-expected card
 * sums the line and staff card rows into at most two chart bars and, when both sides have hours, a
 * headline giving their difference and ratio. A small helper builds the text for the gaps cell.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;

namespace EvtaRel.UI.People;

/// <summary>
/// The Hours view: service lines and staff measured against their hours.
/// </summary>
public partial class HoursPane : ComponentBase, IDisposable
{
    [Parameter] public IReadOnlyList<string> Scope { get; set; } = Array.Empty<string>();

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// The null-conditional call makes Dispose do nothing when _freshnessSource is null.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    private List<ApptPeopleHoursLineDto> _lineAway = new();
    private List<ApptPeopleHoursStaffDto> _staffAway = new();
    private List<ApptPeopleHoursLineDto> _lineOutside = new();
    private List<ApptPeopleHoursStaffDto> _staffOutside = new();

    private IReadOnlyList<string> _appliedScope = Array.Empty<string>();

    /// <summary>
    /// The field is readonly, so the same dictionary instance lasts for the whole life of the
    /// component.
    /// </summary>
    private readonly Dictionary<string, ApptPeopleHoursDto> _reads = new();

    private List<ApptPeopleHoursLineDto> _lineRows = new();
    private List<ApptPeopleHoursStaffDto> _staffRows = new();
    private List<ApptPeopleHoursLineDto> _lineShown = new();
    private List<ApptPeopleHoursStaffDto> _staffShown = new();

    private List<GridColumn<ApptPeopleHoursLineDto>> _lineColumns = new();
    private List<GridColumn<ApptPeopleHoursStaffDto>> _staffColumns = new();

    /// <summary>
    /// A new instance starts on the week span, on Today, with the overview showing.
    /// </summary>
    private ApptPeopleHoursSpan _span = ApptPeopleHoursSpan.Week;
    private DateTime _date = Today;
    private bool _overview = true;
    private string _requestWho = "unset";
    /// <summary>
    /// The due date is set when the instance is built, seven days after Today at that moment.
    /// </summary>
    private DateTime _requestDue = Today.AddDays(7);
    private List<ApptHoursAvailabilityRowDto> _requestList = new();
    /// <summary>
    /// Being a set, ticking the same number twice keeps a single entry.
    /// </summary>
    private HashSet<int> _requestTicked = new();

    private readonly Dictionary<string, ApptHoursTravelDto> _travReads = new();
    private List<GridColumn<ApptHoursTravelRowDto>> _travelColumns = new();
    private List<GridColumn<TravelGap>> _gapColumns = new();

    private readonly Dictionary<string, ApptHoursAvailabilityDto> _availReads = new();
    private List<GridColumn<ApptHoursAvailabilityRowDto>> _availColumns = new();
    private List<GridColumn<ApptPeopleHoursLineDto>> _matchColumns = new();

    private GridLoading _loading = new("Loading the hours");
    private GridFilterSet _lineFilters = GridFilterSet.None;
    private GridFilterSet _staffFilters = GridFilterSet.None;
    /// <summary>
    /// Grids start sorted by status, with name as the second key for rows that share a status.
    /// </summary>
    private static readonly GridSort _initialSort = new("status");
    private static readonly GridSort _initialThen = new("name");
    private static readonly GridCountNoun _lineNoun = new("service line", "service lines");
    private static readonly GridCountNoun _staffNoun = new("person", "people");

    /// <summary>
    /// The first four bands are measured and carry a tone. The last three pass false for Measured,
    /// so they are status groups without a measured verdict. Each key here has a phrase in
    /// LineEmpty.
    /// </summary>
    private static readonly Band[] LineBands =
    {
        new("wellshort", "Well short", "bad"), new("short", "Short", "warn"),
        new("ontrack", "On track", "good"), new("over", "Over", "bad"),
        new("inforce", "In force", "none", false), new("noauth", "No service authorisation", "warn", false),
        new("ended", "Ended", "none", false)
    };

    /// <summary>
    /// Only the "none" band is unmeasured. Each of the four keys has a phrase in StaffEmpty.
    /// </summary>
    private static readonly Band[] StaffBands =
    {
        new("under", "Under", "warn"), new("ontarget", "On target", "good"),
        new("over", "Over", "bad"), new("none", "No target", "none", false)
    };

    /// <summary>
    /// Phrases for empty results, keyed by the same keys as LineBands.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> LineEmpty = new Dictionary<string, string>
    {
        ["over"] = "lines over", ["wellshort"] = "lines well short", ["short"] = "lines short",
        ["ontrack"] = "lines on track", ["inforce"] = "lines in force with no hours",
        ["noauth"] = "lines with no service authorisation", ["ended"] = "lines that ended"
    };

    private static readonly IReadOnlyDictionary<string, string> StaffEmpty = new Dictionary<string, string>
    {
        ["over"] = "staff over", ["under"] = "staff under", ["ontarget"] = "staff on target",
        ["none"] = "staff with no target"
    };

    /// <summary>
    /// A single group with a null heading. Each option's value is the span's integer value as a
    /// string, so a pick must be parsed back to the enum.
    /// </summary>
    private static readonly IReadOnlyList<DsPick.Group> SpanPick = new[]
    {
        new DsPick.Group(null, Raldalio.Client.Appointments.PeopleHoursWords.Spans
            .Select(s => new DsPick.Option(((int)s.Span).ToString(), s.Words))
            .ToList())
    };

    /// <summary>
    /// Travel rows start with the most spare time first.
    /// </summary>
    private static readonly GridSort _travelSort = new("spare", Descending: true);
    private static readonly GridSort _gapSort = new("day");
    private static readonly GridCountNoun _gapNoun = new("gap", "gaps");

    /// <summary>
    /// A gap in a person's week, with the person it belongs to.
    /// </summary>
    private sealed record TravelGap(
        ApptHoursTravelRowDto Person,
        ApptSpareDto Gap);

    /// <summary>A status band: its key, its words, its tone and whether it is measured.</summary>
    private sealed record Band(string Key, string Word, string Tone, bool Measured = true);

    private static readonly GridSort _availSort = new("state");
    /// <summary>
    /// The values are strings: "1" for paid, "2" for unpaid and "0" for no choice. Only the first
    /// two carry a third argument.
    /// </summary>
    private static readonly IReadOnlyList<DsPick.Group> LunchGroups = new[]
    {
        new DsPick.Group(null, new[]
        {
            new DsPick.Option("1", LunchRules.Words(LunchChoice.Paid), "Paid"),
            new DsPick.Option("2", LunchRules.Words(LunchChoice.Unpaid), "Unpaid"),
            new DsPick.Option("0", "Not chosen")
        })
    };

    /// <summary>
    /// Match rows start sorted by find, in descending order.
    /// </summary>
    private static readonly GridSort _matchSort = new("find", Descending: true);

    /// <summary>
    /// These keys name the four possible segments of the SideBar bars and give each its tone in the
    /// legend.
    /// </summary>
    private static readonly IReadOnlyList<DsChartKey> SideKeys = new[]
    {
        new DsChartKey("plan", "Planned or expected", "pale"),
        new DsChartKey("open", "Open in Cover", "warn"),
        new DsChartKey("rost", "With staff", "info"),
        new DsChartKey("work", "Worked", "brand")
    };

    /// <summary>
    /// The span segments, one for each span.
    /// </summary>
    private static readonly IReadOnlyList<DsSegmentScope.Segment> SpanSegments = Raldalio.Client.Appointments.PeopleHoursWords.Spans
        .Select(s => new DsSegmentScope.Segment(((int)s.Span).ToString(), s.Words))
        .ToList();

    /// <summary>
    /// A fixed New Zealand culture, so formatting does not depend on the culture of the host or
    /// browser.
    /// </summary>
    private static readonly CultureInfo Nz = CultureInfo.GetCultureInfo("en-NZ");

    /// <summary>
    /// The card with two bars: hours planned for clients against hours expected of
    /// staff, and the difference between them in words.
    /// </summary>
    private void PlannedAgainstExpected(RenderTreeBuilder __builder)
    {
        // A line counts only if it has some planned, open, rostered or worked hours. The filter
        // tests PlannedHours, while the sum below uses Planned.
        var clients = LineCardRows.Where(l => l.PlannedHours > 0 || l.OpenHours > 0 || l.RosteredHours > 0 || l.HoursWorked > 0).ToList();
        var people = StaffCardRows.Where(s => s.ExpectedHours > 0 || s.PlannedHours > 0 || s.WorkedHours > 0).ToList();
        // The client bar's full length adds planned, open, rostered and worked hours. Staff add
        // expected, planned and worked hours.
        double clientsHead = clients.Sum(l => l.Planned + l.OpenHours + l.RosteredHours + l.HoursWorked);
        double staffHead = people.Sum(s => s.Expected + s.PlannedHours + s.WorkedHours);
        var bars = new List<DsChartBar>();
        // A bar is added only when its total is above zero. The client bar is given the planned,
        // open and worked sums, and the staff bar the expected and worked sums with a zero third
        // value.
        if (clientsHead > 0) bars.Add(SideBar("Clients", "planned", clientsHead,
            clients.Sum(l => l.Planned), clients.Sum(l => l.OpenHours), clients.Sum(l => l.HoursWorked)));
        if (staffHead > 0) bars.Add(SideBar("Staff", "expected", staffHead,
            people.Sum(s => s.Expected), people.Sum(s => s.WorkedHours), 0));

        // The difference is staff minus clients, rounded to one decimal place. For example, staff
        // 120 and clients 132.3 give -12.3: the tone is warn and the words say more is planned for
        // clients.
        var steadyState = Math.Round(staffHead - clientsHead, 1);
        // Sequence numbers are fixed literals because Blazor's diffing matches them between
        // renders, so they must stay constant for each position in the code.
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "hrl-card hrl-big");
        __builder.AddAttribute(2, "aria-label", "Planned against expected");
        __builder.AddMarkupContent(3, "<span class=\"hrl-ctop\"><span class=\"hrl-cname\">Planned against expected</span></span>");
        // Both totals are zero here, so the card shows only its title and this note.
        if (bars.Count == 0)
        {
            __builder.AddMarkupContent(4, "<span class=\"hrl-none\">No hours planned or expected in this period</span>");
        }
        else
        {
            // The headline compares the two sides, so it appears only when both have hours. With a
            // single bar, only the chart is drawn.
            if (clientsHead > 0 && staffHead > 0)
            {
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "hrl-pe");
                __builder.OpenElement(7, "b");
                __builder.AddAttribute(8, "class", "hrl-pe-n");
                // Blazor leaves out an attribute whose value is null, so data-tone is set only
                // when staff fall short.
                __builder.AddAttribute(9, "data-tone", steadyState < 0 ? "warn" : null);
                // A difference that rounds to 0.0, that is under 0.05 hours either way, reads as
                // "Even". Otherwise the number is shown without its sign, and the sign is carried
                // by the words and tone.
                __builder.AddContent(10, steadyState == 0 ? "Even" : Whole(Math.Abs(steadyState)));
                __builder.CloseElement();
                __builder.AddMarkupContent(11, "\n                        ");
                __builder.OpenElement(12, "span");
                __builder.AddAttribute(13, "class", "hrl-pe-w");
                __builder.AddContent(14, steadyState == 0
                    ? "staff hours match the plan"
                    : steadyState < 0 ? "more planned for clients than expected of staff" : "more expected of staff than planned for clients");
                __builder.CloseElement();
                __builder.AddMarkupContent(15, "\n                        ");
                __builder.OpenElement(16, "span");
                __builder.AddAttribute(17, "class", "hrl-pe-p");
                __builder.AddAttribute(18, "title", "Hours expected of staff against hours planned for clients. Staff hours also cover work away from clients.");
                __builder.AddContent(19, "Staff cover ");
                __builder.OpenElement(20, "b");
                // The ratio puts staff hours over client hours, so it can go past 100 percent when
                // staff are expected for more than is planned.
                __builder.AddContent(21, PeopleHoursWords.Percent(staffHead, clientsHead));
                __builder.CloseElement();
                __builder.AddContent(22, " of the plan");
                __builder.CloseElement();
                __builder.CloseElement();
            }

            __builder.OpenElement(23, "div");
            __builder.AddAttribute(24, "class", "hrl-big-foot");
            // The bars are cast to the read-only list type the parameter expects. The chart draws
            // them overlaid and with a legend built from SideKeys.
            __builder.OpenComponent<DsChartBars>(25);
            __builder.AddComponentParameter(26, "Bars", (IReadOnlyList<DsChartBar>)bars);
            __builder.AddComponentParameter(27, "Keys", SideKeys);
            __builder.AddComponentParameter(28, "Label", "Hours planned for clients against hours expected of staff");
            __builder.AddComponentParameter(29, "Overlay", true);
            __builder.AddComponentParameter(30, "Legend", true);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        __builder.CloseElement();
    }

    /// <summary>A sequence element's value at an index, zero past the end.</summary>
    internal static double ValueAt(double[] values, int i) => i < values.Length ? values[i] : 0;

    /// <summary>
    /// The gaps column's cell: how many gaps the person has in the week and the time
    /// they come to. Blank when there are none.
    /// </summary>
    private string Gaps(ApptHoursTravelRowDto r)
    {
        // A null return leaves the cell blank when the person has no gaps.
        if (r.SpareCount == 0) return null;
        // The time the gaps add up to is optional. When AWeek gives null, the separator is
        // dropped, so three gaps show just the words for 3.
        var week = AWeek(r.SpareMinutes);
        return GapsWords(r.SpareCount) + (week != null ? " · " + week : "");
    }
}

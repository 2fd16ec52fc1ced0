/*
 * Builds two cards for the hours pane out of hand-written render trees. The first card totals
 * rostered and worked hours against what was expected of staff or planned for clients, and shows
 * the total as a ring, a list of figures and a count of rows per status band. The second card
 * charts planned, client, expected and staff hours for each bucket of `read`. Both cards draw on
 * the class's `StaffCardRows`, `LineCardRows`, band lists and `Parts(read)`, and both take `Today`
 * as the reference date for the period label and the chart marker.
 */
using System.Globalization;
using System.Linq;
using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.People;

public partial class HoursPane
{
    /// <summary>The headline card: rostered and worked hours against what was expected of staff or planned for clients.</summary>
    RenderFragment HoursCard(ApptPeopleHoursDto read, bool staff) => builder =>
    {
        var staffRows = StaffCardRows;
        var lineRows = LineCardRows;
        var summary = staff ? PeopleHoursWords.Staff(staffRows) : PeopleHoursWords.Lines(lineRows);
        var name = staff ? "Staff hours" : "Client hours";
        var bands = staff ? StaffBands : LineBands;
        // Maps each band key to the number of rows whose status falls in that band, and gives 0 to
        // bands with no rows, so later `counts[b.Key]` lookups always find a key. `ToDictionary`
        // throws if two bands share a key.
        var counts = bands.ToDictionary(b => b.Key, b => staff
            ? staffRows.Count(r => PeopleHoursWords.StaffKey(r.Status) == b.Key)
            : lineRows.Count(r => PeopleHoursWords.LineKey(r.Status) == b.Key));

        // Only rows with a positive expected or planned figure feed all three totals. A row that
        // has rostered or worked hours but no expectation adds nothing to `rostered` or `worked`,
        // so the percentages compare like with like.
        var whole = staff
            ? staffRows.Where(r => r.Expected > 0).Sum(r => r.Expected)
            : lineRows.Where(r => r.Planned > 0).Sum(r => r.Planned);
        var rostered = staff
            ? staffRows.Where(r => r.Expected > 0).Sum(r => r.Rostered)
            : lineRows.Where(r => r.Planned > 0).Sum(r => r.Rostered);
        var worked = staff
            ? staffRows.Where(r => r.Expected > 0).Sum(r => r.Worked)
            : lineRows.Where(r => r.Planned > 0).Sum(r => r.Worked);
        // These values are doubles. For example, rostered 44 against a whole of 40 gives 110
        // percent and an `over` of 4. When `whole` is 0 the percentage falls to 0, and `Done`
        // below becomes null.
        var rosteredPct = whole > 0 ? rostered / whole * 100 : 0;
        var over = rostered - whole;
        var against = staff ? "expected" : "planned";

        // Writes one `dt`/`dd` pair wrapped in a `div`, using sequence numbers `seq` to `seq`+4.
        // That is why the calls below step by five (28, 33, 38) and the pair written out by hand
        // starts at 43.
        void Figure(int seq, string term, object? value)
        {
            builder.OpenElement(seq, "div");
            builder.OpenElement(seq + 1, "dt");
            builder.AddContent(seq + 2, term);
            builder.CloseElement();
            builder.OpenElement(seq + 3, "dd");
            builder.AddContent(seq + 4, value);
            builder.CloseElement();
            builder.CloseElement();
        }

        // Every sequence number is a fixed literal tied to its place in the source, so Blazor can
        // match frames across renders. Conditional blocks keep their own numbers instead of
        // shifting the numbers after them.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "hrl-card hrl-big");
        builder.AddAttribute(2, "aria-label", name);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "hrl-ctop");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "hrl-cname");
        builder.AddContent(7, name);
        builder.CloseElement();
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "hrl-cper");
        builder.AddContent(10, PeopleHoursWords.Over(read, staff, Today));
        builder.CloseElement();
        // The target badge appears only on the client card, and only when a positive target is
        // set.
        if (!staff && read.ClientTargetPercent > 0)
        {
            builder.OpenElement(11, "span");
            builder.AddAttribute(12, "class", "hrl-target");
            builder.AddContent(13, "Target ");
            builder.AddContent(14, read.ClientTargetPercent);
            builder.AddContent(15, "%");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "hrl-big-b");
        builder.OpenComponent<DsChartRing>(18);
        builder.AddComponentParameter(19, "Size", "large");
        builder.AddComponentParameter(20, "Value", rosteredPct);
        builder.AddComponentParameter(21, "Done", whole > 0 ? worked / whole * 100 : (double?)null);
        // The second argument is the threshold the tone is judged against: 90 for staff, and the
        // client target for clients. The client target is raised to at least 1, so a zero target
        // never becomes the threshold.
        builder.AddComponentParameter(22, "Tone", RingTone(rosteredPct, staff ? 90 : Math.Max(read.ClientTargetPercent, 1)));
        builder.AddComponentParameter(23, "OverAt", (double?)110);
        // Accessible text for the ring. When there is a total it reads as rostered against
        // expected or planned, plus hours worked; otherwise it falls back to the summary's
        // measure.
        builder.AddComponentParameter(24, "Says", whole > 0
            ? $"{summary.Figure} rostered of {against}, {PanelHours.H(worked)} worked"
            : summary.Measure);
        builder.AddComponentParameter(25, "ChildContent", (RenderFragment)(inner =>
        {
            inner.OpenElement(0, "b");
            inner.AddAttribute(1, "class", "hrl-ring-n");
            inner.AddContent(2, summary.Figure);
            inner.CloseElement();
            if (whole > 0)
            {
                // The "rostered" caption is shown only when there is a whole for the figure to be
                // a share of.
                inner.AddMarkupContent(3, "<small class=\"hrl-ring-w\">rostered</small>");
            }
        }));
        builder.CloseComponent();

        if (whole > 0)
        {
            builder.OpenElement(26, "dl");
            builder.AddAttribute(27, "class", "hrl-big-f");
            Figure(28, "Rostered", Whole(rostered));
            Figure(33, "Worked", Whole(worked));
            Figure(38, staff ? "Expected" : "Planned", Whole(whole));

            builder.OpenElement(43, "div");
            builder.OpenElement(44, "dt");
            // Rounds to one decimal before testing, so a shortfall of 0.04 rounds to zero and is
            // labelled "Over". A real shortfall reads "Under" for staff and "Short" for clients.
            builder.AddContent(45, Math.Round(over, 1) >= 0 ? "Over" : staff ? "Under" : "Short");
            builder.CloseElement();
            builder.OpenElement(46, "dd");
            // No tone when the gap is within 5% of the whole; for example, with a whole of 40, any
            // gap under 2 stays plain. A client shortfall is marked "bad", and every other gap
            // outside that range is marked "warn".
            builder.AddAttribute(47, "data-tone", Math.Abs(over) < whole * 0.05 ? null : over < 0 && !staff ? "bad" : "warn");
            builder.AddContent(48, Whole(Math.Abs(over)));
            builder.CloseElement();
            builder.CloseElement();

            // The aside sits in its own `div` as a `dd` with no `dt`, inside the same `dl` as the
            // figures.
            if (summary.Aside != null)
            {
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "hrl-big-aside");
                builder.OpenElement(51, "dd");
                builder.AddContent(52, summary.Aside);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(53, "span");
            builder.AddAttribute(54, "class", "hrl-csub");
            builder.AddContent(55, summary.Measure);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(56, "div");
        builder.AddAttribute(57, "class", "hrl-big-foot");
        builder.OpenElement(58, "span");
        builder.AddAttribute(59, "class", "hrl-bar");
        builder.AddAttribute(60, "aria-hidden", "true");
        // Draws one segment only for measured bands that have at least one row. `flex-grow` equals
        // the count, so counts of 3 and 1 split the bar 3:1.
        foreach (var band in bands.Where(b => b.Measured && counts[b.Key] > 0))
        {
            var count = counts[band.Key];
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "hrl-seg");
            builder.AddAttribute(63, "data-tone", band.Tone);
            builder.AddAttribute(64, "style", "flex-grow:" + count.ToString());
            builder.AddAttribute(65, "title", $"{band.Word} · {count:N0}");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(66, "ul");
        builder.AddAttribute(67, "class", "hrl-bands");
        builder.AddAttribute(68, "aria-label", name + " by how each is going");
        // The legend lists every measured band, including those with a zero count, unlike the bar
        // above.
        foreach (var band in bands.Where(b => b.Measured))
        {
            builder.OpenElement(69, "li");
            builder.OpenElement(70, "i");
            builder.AddAttribute(71, "data-tone", band.Tone);
            builder.AddAttribute(72, "aria-hidden", "true");
            builder.CloseElement();
            builder.OpenElement(73, "b");
            builder.AddContent(74, counts[band.Key].ToString("N0"));
            builder.CloseElement();
            builder.AddContent(75, " ");
            builder.AddContent(76, band.Word);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>Planned, client, expected and staff hours across the period, a point per day or per week.</summary>
    RenderFragment WeekCard(ApptPeopleHoursDto read) => builder =>
    {
        var buckets = read.Buckets;
        var parts = Parts(read);
        // True when every bucket covers a single day; the labels below then use day names. With no
        // buckets, `All` is also true.
        var days = buckets.All(b => b.DayFrom == b.DayTo);
        // Inclusive day count of the period, never below 1, because it divides the expected hours
        // below.
        var periodDays = Math.Max(1, (read.FortnightTo.Date - read.FortnightFrom.Date).Days + 1);
        var withExpected = StaffCardRows.Where(r => r.Expected > 0).ToList();

        // Produces one value per bucket index, in bucket order, so every series lines up with
        // `points`.
        double?[] Each(Func<int, double?> at) => Enumerable.Range(0, buckets.Count).Select(at).ToArray();

        var series = new List<DsChartSeries>
        {
            new DsChartSeries("plan", "Planned for clients", "info",
                Each(i => LineCardRows.Sum(r => i < r.BucketPlanned.Length ? r.BucketPlanned[i].GetValueOrDefault() : 0d))) { Faint = true },
        };
        // When split, claimed and unclaimed hours are separate series, with the unclaimed one
        // stacked on "client". Otherwise a single line shows their sum.
        if (_splitClient)
        {
            series.Add(new DsChartSeries("client", "Client hours claimed", "info", Each(i => parts.Item1[i])));
            series.Add(new DsChartSeries("unclaimed", "Not claimed", "warn", Each(i => parts.Item2[i])) { OnTop = "client" });
        }
        else
        {
            series.Add(new DsChartSeries("client", "Client hours", "info", Each(i => parts.Item1[i] + parts.Item2[i])));
        }
        // Spreads total expected hours across buckets by their share of the period's days. For
        // example, 80 hours over 14 days gives 40 to a 7-day bucket. With no rows that have an
        // expectation, every point is null.
        series.Add(new DsChartSeries("expected", "Expected of staff", "brand", withExpected.Count == 0
            ? Each(_ => null)
            : Each(i => withExpected.Sum(r => r.Expected) * ((buckets[i].DayTo.Date - buckets[i].DayFrom.Date).Days + 1) / periodDays)) { Faint = true });
        // Same split as the client series: paid and unpaid staff hours, with unpaid stacked on the
        // staff series, or a single summed line.
        if (_splitStaff)
        {
            series.Add(new DsChartSeries(StaffKey, "Staff hours paid", "brand", Each(i => parts.Item3[i])));
            series.Add(new DsChartSeries("unpaid", "Not paid", "bad", Each(i => parts.Item4[i])) { OnTop = StaffKey });
        }
        else
        {
            series.Add(new DsChartSeries(StaffKey, "Staff hours", "brand", Each(i => parts.Item3[i] + parts.Item4[i])));
        }

        // Short tick labels and longer accessible names per bucket. Weekly buckets name their
        // first and last day.
        var points = buckets.Select(b => days ? b.DayFrom.ToString("ddd d") : b.DayFrom.ToString("d MMM")).ToList();
        var pointNames = buckets.Select(b => days ? b.DayFrom.ToString("dddd d MMMM") : $"{b.DayFrom:d MMM} – {b.DayTo:d MMM}").ToList();
        // Today's own column is the eye's landing point when the window holds it.
        var marker = buckets.FindIndex(b => b.DayFrom.Date <= Today && Today <= b.DayTo.Date);
        var title = days ? "Hours by day" : "Hours by week";

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "hrl-card hrl-big hrl-wk");
        builder.AddAttribute(2, "aria-label", title);

        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "hrl-ctop");
        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "hrl-cname");
        builder.AddContent(7, title);
        builder.CloseElement();
        builder.OpenElement(8, "span");
        builder.AddAttribute(9, "class", "hrl-cper");
        builder.AddContent(10, PeopleHoursWords.Over(read, false, Today));
        builder.CloseElement();
        builder.OpenElement(11, "ul");
        builder.AddAttribute(12, "class", "dsc-legend hrl-wk-keys");
        builder.AddAttribute(13, "aria-label", "Lines on the chart");
        // A hand-built key that mirrors each series' tone, faint flag and stacking, because the
        // chart's own legend is turned off below.
        foreach (var line in series)
        {
            builder.OpenElement(14, "li");
            builder.AddAttribute(15, "class", "dsc-lk");
            builder.OpenElement(16, "i");
            builder.AddAttribute(17, "class", "dsc-lsw");
            builder.AddAttribute(18, "data-tone", line.Tone);
            builder.AddAttribute(19, "data-faint", line.Faint ? "1" : null);
            builder.AddAttribute(20, "data-band", line.OnTop != null ? "1" : null);
            builder.AddAttribute(21, "aria-hidden", "true");
            builder.CloseElement();
            builder.AddContent(22, line.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<DsChartLines>(23);
        builder.AddComponentParameter(24, "Points", (IReadOnlyList<string>)points);
        builder.AddComponentParameter(25, "PointNames", (IReadOnlyList<string>)pointNames);
        builder.AddComponentParameter(26, "Series", (IReadOnlyList<DsChartSeries>)series);
        builder.AddComponentParameter(27, "Label", title);
        // `FindIndex` returns -1 when today lies outside every bucket, and that case passes no
        // marker.
        builder.AddComponentParameter(28, "Marker", marker < 0 ? null : (int?)marker);
        // Tooltip and axis values are rounded to one decimal and formatted in the current culture.
        builder.AddComponentParameter(29, "Format", (Func<double, string>)(v => double.Round(v, 1).ToString(CultureInfo.CurrentCulture)));
        builder.AddComponentParameter(30, "Height", 160);
        builder.AddComponentParameter(31, "Fill", true);
        builder.AddComponentParameter(32, "Legend", false);
        builder.CloseComponent();
        builder.CloseElement();
    };
}

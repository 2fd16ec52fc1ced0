/*
 * Builds two Manager Dashboard figures. One compares planned with rostered hours across the
 * people-hours lines, and the other summarises holiday rosters. Each method awaits one shared
 * read, derives sums and counts from it, and returns an AreaFigure. The figure carries a headline
 * value, a heading sentence, an alert flag, a few counts and a chart whose text repeats the same
 * numbers. Both methods lean on this partial class's helpers N, Plural, Hrs and Shared, and the
 * hours card also uses the HoursBands catalogue.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The reads the Manager Dashboard cards are built from. Each is one shared call,
/// shaped into a figure and two or three small breakdowns.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>
    /// Plan vs roster, from the shared people-hours read. Lines with no contract are
    /// left out of the hours sums and counted on their own.
    /// </summary>
    public async Task<AreaFigure> HoursReadAsync(IRaldalioApiClient api)
    {
        ApptPeopleHoursDto data = await RosterPeopleHoursAsync(api);
        // Lines flagged NoLines are dropped before anything is counted. A read made only of such
        // lines returns the dash figure with the flag off.
        List<ApptPeopleHoursLineDto> lines = data.Lines.Where(l => !l.NoLines).ToList();
        if (lines.Count == 0)
            return new AreaFigure("–", "No client service has hours in " + data.PeriodLabel + ".", false);

        // Counts against the filtered list, so no-contract individual lines still count in the
        // bands even though the hours sums leave them out.
        int CountOf(ClientHoursStatus band) => lines.Count(l => l.Band == band);

        List<ApptPeopleHoursLineDto> eligible = lines.Where(l => !l.IsNoContractIndividual).ToList();

        double planned = eligible.Sum(l => l.Planned), rostered = eligible.Sum(l => l.Rostered);
        // The share is null when nothing is planned. For example, 45 rostered of 60 planned gives
        // 75, while 62.5 rounds to 62 under Math.Round's default to-even rule.
        int? pct = planned > 0 ? (int)Math.Round(100.0 * rostered / planned) : null;
        int unauthorised = CountOf(ClientHoursStatus.NoContract);
        // Gives the denominator for "on track". For example, 10 lines with 2 in NoContract and 1
        // in NotPlanned give 7.
        int withPlan = lines.Count - unauthorised - CountOf(ClientHoursStatus.NotPlanned);
        int onTrack = CountOf(ClientHoursStatus.OnTrack), well = CountOf(ClientHoursStatus.WellShort);
        // The band-to-tone mapping has ONE source, the catalogue.
        var bands = HoursBands.Where(b => CountOf(b.Item1) > 0).ToList();
        // The catalogue must hold an UnderPlanned and a WellShort entry, or First throws. These
        // keys colour the bars, so tones stay tied to the catalogue.
        DsChartKey shortKey = HoursBands.First(b => b.Item1 == ClientHoursStatus.UnderPlanned).Item2;
        DsChartKey wellKey = HoursBands.First(b => b.Item1 == ClientHoursStatus.WellShort).Item2;
        // Puts the worst line first by lowest rostered share, with ties broken by client name. A
        // null share sorts ahead of every value.
        List<ApptPeopleHoursLineDto> short1 = lines
            .Where(l => l.Band is ClientHoursStatus.WellShort or ClientHoursStatus.UnderPlanned)
            .OrderBy(l => l.RosteredPct)
            .ThenBy(l => l.Client)
            .ToList();
        DsChartKey planKey = new("plan", "Planned, not yet rostered", "pale");
        // Each bar is one part sized by the line's rostered share, with a null share drawn as 0.
        // Well-short lines take the well-short tone and the rest take the short tone.
        List<DsChartBar> bars = short1
            .Select(l => new DsChartBar(l.Client, new[] { new DsChartPart(l.RosteredPct ?? 0, l.Band == ClientHoursStatus.WellShort ? wellKey : shortKey) })
            {
                Says = $"{l.Client} {l.RosteredPct:0}%."
            })
            .ToList();

        // The pattern match reuses the rounded share's presence to choose between the hours
        // sentence and the no-plan sentence.
        string heading = pct is { } p ? $"{Hrs(rostered)} rostered of {Hrs(planned)} planned, {data.PeriodLabel}." : $"No line has hours planned in {data.PeriodLabel}.";

        var counts = new List<AreaCount>(2)
        {
            new("on track", $"{N(onTrack)} of {N(withPlan)}", false),
            new("well short", N(well), well > 0)
        };
        // The no-authorisation count is shown only when at least one line is in that band.
        if (unauthorised > 0) counts.Add(new AreaCount("with no service authorisation", N(unauthorised), false));

        return new AreaFigure(
            pct is { } p2 ? $"{p2}%" : "–",
            heading,
            well > 0)
        {
            // The chart caps its bars and spoken list at eight lines, and the note reports the
            // rest. For example, 11 short lines give 8 bars and "3 more lines short".
            Counts = counts,
            Chart = new AreaChart(
                $"{heading} Lines by band: {string.Join(", ", bands.Select(b => $"{CountOf(b.Item1)} {b.Item2.Label}"))}{(unauthorised > 0 ? $", and {N(unauthorised)} with no service authorisation. " : ". ")}{(bars.Count > 0 ? $"Most hours short: {string.Join(" ", bars.Take(8).Select(b => b.Says))}" : "No service line is short.")}")
            {
                Big = pct is { } p3 ? $"{p3}%" : "–",
                BigWord = "rostered of planned",
                Whole = new DsChartBar("", bands.Select(b => new DsChartPart(CountOf(b.Item1), b.Item2)).ToList())
                {
                    Says = $"Lines by band: {string.Join(", ", bands.Select(b => $"{CountOf(b.Item1)} {b.Item2.Label}"))}."
                },
                WholeKeys = bands.Select(b => b.Item2).ToList(),
                Heading = "Most hours short, the share of each line's plan rostered",
                Keys = new[] { planKey, shortKey, wellKey },
                Overlay = true,
                Bars = bars.Take(8).ToList(),
                Note = bars.Count == 0 ? "No service line is short." : bars.Count > 8 ? $"{Plural(bars.Count - 8, "more line short", "more lines short")} on People › Hours" : null
            }
        };
    }

    /// <summary>
    /// Holiday rosters, from the shared read.
    /// </summary>
    public async Task<AreaFigure> HolidaysReadAsync(IRaldalioApiClient api)
    {
        // Shared wraps the holidays call under the key appointment-holidays.
        ApptHolidayRosterDto f = await Shared("appointment-holidays", () => api.GetAppointmentHolidaysAsync(14));
        // The headline is the count of unstaffed holiday rosters. The alert flag and the
        // announcement are raised by clients going on holiday with no participation.
        AreaFigure figure = new AreaFigure(N(f.RosteredNeedingStaff), Plural(f.RosteredNeedingStaff, "roster has no support worker on it", "rosters have no support worker on them"),
            f.HolidaysMissingParticipation > 0, Announce(null, Manager.Labels.Areas.Holidays, AlertSeverity.Attention, "HOLIDAY PARTICIPATION",
            $"{N(f.HolidaysMissingParticipation)} {Plural(f.HolidaysMissingParticipation, "client", "clients")} going on holiday in the next two weeks {Plural(f.HolidaysMissingParticipation, "has", "have")} no one taking {(f.HolidaysMissingParticipation == 1 ? "them" : "them away")}",
            "A holiday roster with no support worker on it is no participation. NDIS reviews every participating client at least once a year, and an unstaffed holiday is support on paper and not in life.",
            new Action("Open Holidays", "holidays"),
            null,
            "Quote holiday roster participation"))
        {
            // The covered part of the whole bar is what remains of HolidayDueCoverage after the
            // two gap counts. For example, 12 due, 3 missing and 2 gaps give 7 covered.
            Counts = new[] { new AreaCount("rosters this fortnight", N(f.HolidaysIn), false), new AreaCount("need NDIS participation", N(f.ParticipationGaps), f.ParticipationGaps > 0) },
            Chart = new AreaChart(
                $"{Manager.Labels.Areas.Holidays}. {N(f.HolidayDueCoverage)} due now, {N(f.HolidaysMissingParticipation)} coming up with no participation, and {N(f.RosteredNeedingStaff)} holiday rosters with no support worker on them. {N(f.ParticipationGaps)} {Plural(f.ParticipationGaps, "client", "clients")} coming up with no support instruction.")
            {
                Big = N(f.RosteredNeedingStaff),
                BigWord = "holiday rosters unstaffed",
                WholeKeys = new[] { SoundKey, GapKey, TrackKey },
                Whole = new DsChartBar("", new[]
                {
                    new DsChartPart(f.HolidayDueCoverage - f.HolidaysMissingParticipation - f.ParticipationGaps, SoundColor) { Says = $"{f.HolidayDueCoverage - f.HolidaysMissingParticipation - f.ParticipationGaps} covered" },
                    new DsChartPart(f.HolidaysMissingParticipation, GapColor) { Says = $"{f.HolidaysMissingParticipation} going on holiday with no participation" },
                    new DsChartPart(f.ParticipationGaps, Amber) { Says = $"{f.ParticipationGaps} coming up with no participation" }
                }) { Says = $"Holidays: {f.HolidayDueCoverage - f.HolidaysMissingParticipation - f.ParticipationGaps} covered, {f.HolidaysMissingParticipation} going on holiday with no participation, {f.ParticipationGaps} coming up with none." }
            }
        };
        return figure;
    }
}

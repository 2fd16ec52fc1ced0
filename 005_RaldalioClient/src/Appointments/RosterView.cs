using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The roster's shared view words and shapes: the ranges it shows, the calendar windows behind
/// them, the clock and span words, and one card per shift as the grid, the strip and the export
/// draw it.
/// </summary>
public static class RosterView
{
    /// <summary>The culture every roster word is written in, whatever the browser's locale.</summary>
    public static readonly CultureInfo En = NzCulture.Nz;

    /// <summary>The colour a card takes when its members' kinds differ.</summary>
    public const string Violet = "violet";

    /// <summary>How much the roster shows at once.</summary>
    public enum Range { Day, D1, D2, Week, Month, Expanded }

    /// <summary>A card's tone: open, not going ahead, to look at, or wrong.</summary>
    public enum Tone { None, Open, Void, Warn, Err }

    /// <summary>One shift as a roster card.</summary>
    public sealed record Card(
        ApptShiftCardDto Shift,
        string Key,
        DateTime Start,
        DateTime End,
        string Time,
        string Title,
        string Tip,
        string? Type,
        string? Staff,
        string? Service,
        string? Tag,
        Tone Tone,
        string Colour,
        bool Paid,
        bool Past)
    {
        /// <summary>The card's smaller lines under its head: who, where, what service and kind;
        /// <paramref name="wide"/> adds the notes.</summary>
        public IEnumerable<string> Meta(bool wide)
        {
            string?[] lines =
            [
                Staff,
                PlaceLine(Shift.PlaceName, Shift.PlaceSuburb),
                Service,
                Type,
                wide ? Shift.Notes : null,
            ];
            return lines.Where(l => !string.IsNullOrWhiteSpace(l)).Select(l => l!);
        }
    }

    /// <summary>A 12-hour time, the way the schedule writes it.</summary>
    public static string Clock(DateTime t) => SeriesRules.Clock(t);

    /// <summary>A start and end as one span: "9am–10:30am".</summary>
    public static string Span(DateTime start, DateTime end) => SeriesRules.Span(start, end);

    /// <summary>A span beside another day's: the date goes in front when it is not the anchor's day.</summary>
    public static string SpanBeside(DateTime anchor, DateTime start, DateTime end)
        => start.Date == anchor.Date ? Span(start, end) : start.ToString("ddd d MMM", En) + " " + Span(start, end);

    /// <summary>Hours between two times.</summary>
    public static double Hours(DateTime start, DateTime end) => (end - start).TotalHours;

    /// <summary>Hours as text, to a tenth: "2.5 h"; a dash for none.</summary>
    public static string HoursText(double hours) => RosterTeamLayout.HoursText(hours);

    /// <summary>A day column's short head: "Mon 3 Mar".</summary>
    public static string DayHead(DateTime d) => d.ToString("ddd d MMM", En);

    /// <summary>The Monday of the week the day falls in.</summary>
    public static DateTime WeekStart(DateTime day)
        => day.Date.AddDays(-(((int)day.DayOfWeek + 6) % 7));

    /// <summary>Every day of the day's calendar month.</summary>
    public static IReadOnlyList<DateTime> MonthDates(DateTime day)
    {
        var first = new DateTime(day.Year, day.Month, 1);
        return Enumerable.Range(0, DateTime.DaysInMonth(day.Year, day.Month)).Select(i => first.AddDays(i)).ToList();
    }

    /// <summary>The month grid's cells: whole weeks from the week of the first to the week of the last.</summary>
    public static IReadOnlyList<DateTime> MonthCells(DateTime anchor)
    {
        var dates = MonthDates(anchor);
        var from = WeekStart(dates[0]);
        var to = WeekStart(dates[^1]).AddDays(6);
        return Enumerable.Range(0, (to - from).Days + 1).Select(i => from.AddDays(i)).ToList();
    }

    /// <summary>The first and last day a range reads from its anchor.</summary>
    public static (DateTime From, DateTime To) Window(Range range, DateTime anchor) => range switch
    {
        Range.Day or Range.D1 => (anchor.Date, anchor.Date),
        Range.Month => (MonthDates(anchor)[0], MonthDates(anchor)[^1]),
        _ => (WeekStart(anchor), WeekStart(anchor).AddDays(6)),
    };

    /// <summary>Whether a span touches the day.</summary>
    public static bool OnDay(DateTime day, DateTime start, DateTime end)
        => start < day.Date.AddDays(1) && (end > day.Date || start.Date == day.Date);

    /// <summary>Where a span sits on the day's 06:00-24:00 line, in quarter hours from
    /// <paramref name="d0"/>: its top and its length, at least one quarter.</summary>
    public static (int Top, int Span) GridSpan(DateTime d0, DateTime start, DateTime end)
    {
        var origin = d0.Date.AddHours(6);
        int Quarter(DateTime t) => (int)Math.Clamp(Math.Floor((t - origin).TotalMinutes / 15), 0, 72);
        var top = Quarter(start);
        return (top, Math.Max(1, Quarter(end) - top));
    }

    /// <summary>Side-by-side lanes for overlapping cards, by key: each card's lane and how many
    /// lanes its overlapping run needs.</summary>
    public static Dictionary<string, (int Lane, int Lanes)> Lanes(IEnumerable<Card> cards)
    {
        var result = new Dictionary<string, (int Lane, int Lanes)>();
        var run = new List<(Card Card, int Lane)>();
        var laneEnds = new List<DateTime>();
        DateTime runEnd = DateTime.MinValue;
        void Close()
        {
            foreach (var (c, lane) in run) result[c.Key] = (lane, laneEnds.Count);
            run.Clear();
            laneEnds.Clear();
        }
        foreach (var c in cards.OrderBy(c => c.Start).ThenBy(c => c.Key, StringComparer.Ordinal))
        {
            if (run.Count > 0 && c.Start >= runEnd) Close();
            var lane = laneEnds.FindIndex(e => e <= c.Start);
            if (lane < 0) { lane = laneEnds.Count; laneEnds.Add(c.End); } else laneEnds[lane] = c.End;
            run.Add((c, lane));
            runEnd = run.Count == 1 ? c.End : c.End > runEnd ? c.End : runEnd;
        }
        Close();
        return result;
    }

    /// <summary>A place and its suburb on one line; null when neither is known.</summary>
    public static string? PlaceLine(string? place, string? suburb)
    {
        var parts = new[] { place, SuburbAfter(place, suburb) }.Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
        return parts.Count == 0 ? null : string.Join(", ", parts);
    }

    /// <summary>The suburb to write after a place: none when the place already names it.</summary>
    public static string? SuburbAfter(string? place, string? suburb)
        => string.IsNullOrWhiteSpace(suburb) ? null
            : place is not null && place.Contains(suburb.Trim(), StringComparison.OrdinalIgnoreCase) ? null
            : suburb.Trim();

    /// <summary>What happened to the shift, in words: its own outcome, or the one all its clients
    /// share; null when nothing is settled.</summary>
    public static string? OutcomeWords(ApptShiftCardDto c)
    {
        var o = c.Outcome ?? (c.Clients.Count > 0 && c.Clients.All(v => v.Outcome == c.Clients[0].Outcome) ? c.Clients[0].Outcome : null);
        return o is { } x ? OutcomeName(c, x) : null;
    }

    /// <summary>An outcome's words for this shift: a supervision or an on-the-day correction that
    /// did not happen says so in its own words.</summary>
    public static string OutcomeName(ApptShiftCardDto c, VisitOutcome o)
        => c.Supervision is not null && o == VisitOutcome.NotHappen ? "Did not happen"
            : c.OnTheDayCorrections && o == VisitOutcome.NotHappen ? "Did not go ahead"
            : LayoutVisit.OutcomeWords(o);

    /// <summary>Outcome words cut to a tag: the words before the first comma.</summary>
    public static string Short(string words)
        => words.IndexOf(',') is var i and > 0 ? words[..i] : words;

    /// <summary>Where an ended-early shift was cut: the cut on the card, else the check-out.</summary>
    public static DateTime? EndedEarlyCut(ApptShiftCardDto c, DateTime? outAt)
        => c.Outcome is VisitOutcome.EndedEarly or VisitOutcome.StaffEndedEarly ? c.CutAt ?? outAt : null;

    /// <summary>The word an absence over the shift gives it, when the absences are known.</summary>
    public static string? ZoneHit(ApptShiftCardDto s, IReadOnlyList<ApptAbsenceDto>? absences)
        => absences is null ? null : GridVisits.ZoneWord(s, absences);

    /// <summary>The state of a shift in words, as the export writes it.</summary>
    public static string StateWords(ApptShiftCardDto c, bool past)
        => c.State == ShiftState.Removed ? "Removed"
            : DayChain.NotThere(c) ? OutcomeWords(c) ?? "Not there"
            : c.AwaitsReview ? "Awaiting review"
            : c.State == ShiftState.Approved ? "Approved"
            : c.WorkerId is null ? "Open shift"
            : past ? "Not yet approved"
            : "Planned";

    /// <summary>One shift as a card: its words, its tag and tone, and its kind's colour.</summary>
    public static Card CardOf(ApptShiftCardDto s, IReadOnlyDictionary<int, ApptKindDto> kinds, DateTime now,
        IReadOnlyList<ApptAbsenceDto>? absences = null)
    {
        var kind = kinds.GetValueOrDefault(s.KindId);
        var clients = s.Clients.Select(v => v.ClientName).Where(n => !string.IsNullOrWhiteSpace(n)).Distinct().ToList();
        var title = clients.Count > 0 ? string.Join(", ", clients) : kind?.Name ?? "Shift";
        var service = string.Join(", ", s.Clients.Select(v => v.ServiceType).Where(t => !string.IsNullOrEmpty(t)).Distinct());
        var (tag, tone) = s.Clash ? ("Clash", Tone.Err)
            : s.WorkerId is null ? ("Open shift", Tone.Open)
            : DayChain.NotThere(s) ? (Short(OutcomeWords(s) ?? "Not there"), Tone.Void)
            : s.AwaitsReview ? ("Review", Tone.Warn)
            : s.Missed ? ("Missed", Tone.Err)
            : ZoneHit(s, absences) is { } zone ? (zone, Tone.Warn)
            : ((string?)null, Tone.None);
        var tip = string.Join(" · ", new[] { title, s.Start.ToString("ddd d MMM", En) + " " + Span(s.Start, s.End), s.WorkerName ?? "Open shift", tag }
            .Where(x => !string.IsNullOrWhiteSpace(x)));
        return new Card(s, s.Key, s.Start, s.End, Span(s.Start, s.End), title, tip, kind?.Name, s.WorkerName,
            service.Length > 0 ? service : null, tag, tone, s.Own is null ? kind?.Colour ?? "grey" : "green", s.Paid, s.End <= now);
    }
}

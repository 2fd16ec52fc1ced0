using Raldalio.Core.Entities.Tenant.Roster;

namespace Raldalio.Core.Roster;

/// <summary>
/// The arithmetic a recurring booking needs, with no database or calendar in it — which is what makes
/// it worth having. A series earns no row per shift: every shift of it is one DATE and one
/// TIME away, and that arithmetic is here, testable without a database.
/// </summary>
/// <remarks>
/// The clock is WALL time (I-DT-1): <see cref="Expand"/> counts calendar days and reads the series's
/// time of day, so a shift keeps its hour across StartDate's DST change — 0900 stays 0900 under DST,
/// and nothing converts through UTC. The start is stored as-is; <see cref="RepeatsLine"/> formats for
/// display through <see cref="NzCulture.Nz"/> alone, never through <c>TimeZoneInfo</c> or
/// <c>DateTimeKind.Utc</c>.
/// </remarks>
public static class SeriesRules
{
    /// <summary>One day of a series and which version of it governs that day.</summary>
    public sealed record Occurrence(
        int SeriesId, DateTime Date, ApptSeriesVersion Version, DateTime Start, DateTime End);

    /// <summary>
    /// The occurrences a series falls on between <paramref name="from"/> and <paramref name="to"/>, each
    /// as the version that governed it then — the whole point of versions is that an edit here does not
    /// reach back over the past.
    /// </summary>
    public static IEnumerable<Occurrence> Expand(
        ApptSeries series, IReadOnlyList<ApptSeriesVersion> versions, DateTime from, DateTime to)
    {
        if (versions.Count == 0) yield break;
        var ordered = versions.OrderBy(v => v.EffectiveFrom).ToList();
        // Days start at the latest of the window, the series start and the first version's date,
        // because no version governs anything earlier.
        var day = Max(from.Date, series.StartDate.Date, ordered[0].EffectiveFrom.Date);
        // EndDate is inclusive and only trims the window when it falls before `to`.
        var last = (series.EndDate is { } end && end.Date < to.Date) ? end.Date : to.Date;
        for (; day <= last; day = day.AddDays(1))
        {
            // The governing version is picked again for every day, so a later edit only changes
            // days on or after its EffectiveFrom.
            if (InForce(ordered, day) is not { } v || !Falls(v, day)) continue;
            var start = day + v.StartTime;
            yield return new(series.Id, day, v, start, start.AddMinutes(v.DurationMinutes));
        }
    }

    /// <summary>
    /// The newest version already in force on <paramref name="date"/> — <c>null</c> before the first.
    /// </summary>
    public static ApptSeriesVersion? InForce(IReadOnlyList<ApptSeriesVersion> ordered, DateTime date)
    {
        ApptSeriesVersion? governing = null;
        foreach (var v in ordered)
        {
            // This relies on `ordered` being ascending by EffectiveFrom. When two versions share a
            // date, the one later in the list wins, because OrderBy keeps the input order for
            // ties.
            if (v.EffectiveFrom.Date > date.Date) break;
            governing = v;
        }
        return governing;
    }

    /// <summary>
    /// Whether the series falls on <paramref name="date"/>. Daily counts calendar days, so a DST-length
    /// day does not change the answer; the week runs Sunday→Saturday in every culture this serves.
    /// </summary>
    public static bool Falls(ApptSeriesVersion v, DateTime date)
    {
        var day = date.Date;
        var anchor = v.AnchorDate.Date;
        if (day < anchor) return false;
        // An Interval of zero or below counts as 1, so the modulo never divides by zero.
        var every = Math.Max((short)1, v.Interval);
        return v.RuleType switch
        {
            SeriesRuleType.Daily =>
                (day - anchor).Days % every == 0 && (v.WeekDays == 0 || OnMask(v.WeekDays, day)),
            SeriesRuleType.Weekly =>
                ((SundayOf(day) - SundayOf(anchor)).Days / 7) % every == 0
                && OnMask(v.WeekDays == 0 ? Bit(anchor.DayOfWeek) : v.WeekDays, day),
            SeriesRuleType.MonthlyByDate =>
                MonthsBetween(anchor, day) % every == 0 &&
                day.Day == ClampDay(day, v.DayOfMonth ?? anchor.Day),
            SeriesRuleType.MonthlyByWeekday =>
                MonthsBetween(anchor, day) % every == 0
                && OnMask(v.WeekDays == 0 ? Bit(anchor.DayOfWeek) : v.WeekDays, day)
                && Enumerable.Range(1, DateTime.DaysInMonth(day.Year, day.Month))
                    .Select(d => new DateTime(day.Year, day.Month, d))
                    .Where(d => OnMask(v.WeekDays == 0 ? Bit(anchor.DayOfWeek) : v.WeekDays, d))
                    .ToList() is var onTheWeekDay
                && ((v.WeekOfMonth ?? 1) is >= 1 and < 5 and var week
                        ? (week > onTheWeekDay.Count ? default(DateTime?) : onTheWeekDay[week - 1])
                        : onTheWeekDay[^1]) == day,
            SeriesRuleType.Yearly =>
                (day.Year - anchor.Year) % every == 0
                && day.Month == (v.Month ?? anchor.Month)
                && day.Day == ClampDay(day, v.DayOfMonth ?? anchor.Day),
            _ => false,
        };
    }

    /// <summary>
    /// The series as a worker reads it — "Every day", "Every week on Tue, Thu". A series nobody wrote a
    /// pattern into says so plainly rather than inventing one.
    /// </summary>
    public static string Describe(ApptSeriesVersion v)
    {
        // Days are listed Monday first whatever the bit order, and the English enum name is cut to
        // three letters ("Tue").
        string Days(byte mask) => string.Join(", ", new[]
            {
                DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
                DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday,
            }.Where(j => (mask & Bit(j)) != 0).Select(p => p.ToString()[..3]));
        // Interval 0 and 1 both read as "Every day", while 2 reads "Every 2 days".
        string Every(string unit) => v.Interval <= 1 ? $"Every {unit}" : $"Every {v.Interval} {unit}s";
        // Any rank outside 1–4 reads "last", matching Falls, where WeekOfMonth 5 or more picks the
        // final matching day.
        string Nth(int r) => r switch { 1 => "first", 2 => "second", 3 => "third", 4 => "fourth", _ => "last" };
        // 0b0111110 sets bits 1–5, which is Monday to Friday, and 0b1111111 is all seven days.
        return v.RuleType switch
        {
            SeriesRuleType.Daily when v.WeekDays is 0 or 0b1111111 => v.Interval > 1 ? Every("day") : "Every day",
            SeriesRuleType.Daily when v.WeekDays == 0b0111110 && v.Interval == 1 => "Every weekday",
            SeriesRuleType.Daily => Every("day") + " on " + Days(v.WeekDays),
            SeriesRuleType.Weekly when v.WeekDays == 0b0111110 && v.Interval == 1 => "Every weekday",
            SeriesRuleType.Weekly when v.WeekDays == 0b1111111 && v.Interval == 1 => "Every day",
            SeriesRuleType.Weekly => Every("week") + " on " + Days(v.WeekDays != 0 ? v.WeekDays : Bit(v.AnchorDate.DayOfWeek)),
            SeriesRuleType.MonthlyByDate => $"{Every("month")} on day {v.DayOfMonth ?? v.AnchorDate.Day}",
            SeriesRuleType.MonthlyByWeekday =>
                $"{Every("month")} on the {Nth(v.WeekOfMonth ?? 1)} {Days(v.WeekDays != 0 ? v.WeekDays : Bit(v.AnchorDate.DayOfWeek))}",
            SeriesRuleType.Yearly => "Every year",
            _ => "Repeats",
        };
    }

    /// <summary>
    /// The line that closes a letter after such a change: what now repeats, at what time, for how
    /// long, and since when — in plain words.
    /// </summary>
    public static string RepeatsLine(ApptSeriesVersion v, DateTime since, DateTime on)
    {
        // The time is built on `on`'s date, so the span shows the version's hours as read that
        // day.
        var start = on.Date + v.StartTime;
        var span = Span(start, start.AddMinutes(v.DurationMinutes));
        // The year is shown only when `since` lies in a different year from `on`.
        var when = since.ToString(since.Year == on.Year ? "d MMM" : "d MMM yyyy", NzCulture.Nz);
        return $"Repeats · {Describe(v)} · {span} · since {when}";
    }

    /// <summary>A 12-hour span — "9am–10:30am" — shared by the grid, the week list and the letter.</summary>
    public static string Span(DateTime start, DateTime end) => Clock(start) + "–" + Clock(end);

    /// <summary>One 12-hour time the way the schedule writes it — "9am", "1:30pm" — shared by the grid and the letters.</summary>
    public static string Clock(DateTime t)
    {
        // Hours 0 and 12 both show as 12, so 00:00 is "12am" and 12:30 is "12:30pm". For example,
        // 13:05 gives "1:05pm".
        var hour = t.Hour % 12 == 0 ? 12 : t.Hour % 12;
        return hour.ToString(System.Globalization.CultureInfo.InvariantCulture)
             + (t.Minute == 0 ? "" : ":" + t.Minute.ToString("00", System.Globalization.CultureInfo.InvariantCulture))
             + (t.Hour < 12 ? "am" : "pm");
    }

    /// <summary>
    /// What one occasion does differently from its series, in a letter's words, and the series's own
    /// worker when the occasion's worker is not that one.
    /// </summary>
    public sealed record SeriesChange(string What, int? SeriesWorkerId);

    /// <summary>
    /// What makes one occasion differ from the series on the day — the hours moved, the worker changed, or
    /// the shift opened — named in the words a letter uses; <c>null</c> when nothing differs.
    /// </summary>
    public static SeriesChange? ChangedFrom(
        ApptSeriesVersion inForce, DateTime date, int? workerId, int? vacatedWorkerId, DateTime start, DateTime end)
    {
        var what = new List<string>();
        var coveredStart = date.Date + inForce.StartTime;
        // A shift on a day the version doesn't fall on also counts as moved, even when its hours
        // match.
        if (!Falls(inForce, date)
            || start != coveredStart || end != coveredStart.AddMinutes(inForce.DurationMinutes))
            what.Add("moved");
        // A vacated worker takes precedence. With no current worker the shift is "open shift", and
        // with both set it is "covering". Otherwise the worker is compared with the version's own.
        var who = workerId is null && vacatedWorkerId is not null ? "open shift"
            : workerId is not null && vacatedWorkerId is not null ? "covering"
            : !EqualityComparer<int?>.Default.Equals(workerId, inForce.WorkerId)
                ? (workerId is null ? "open shift" : "another staff member")
                : null;
        if (who is not null) what.Add(who);
        return what.Count == 0
            ? null
            : new(string.Join(", ", what),
                who != null && !EqualityComparer<int?>.Default.Equals(inForce.WorkerId, workerId) ? inForce.WorkerId : null);
    }

    /// <summary>
    /// One day's bit in a week mask — <see cref="DayOfWeek"/> itself (Sunday 0 … Saturday 6).
    /// </summary>
    public static byte Bit(DayOfWeek day) => (byte)(1 << (int)day);

    /// <summary>
    /// Whether <paramref name="date"/> is one the mask names, by the bit <see cref="Bit"/> gives its
    /// <see cref="DateTime.DayOfWeek"/>.
    /// </summary>
    public static bool OnMask(byte mask, DateTime date) => (mask & Bit(date.DayOfWeek)) != 0;

    /// <summary>
    /// For example, Wed 10 Jan 2024 maps to Sun 7 Jan 2024, so weeks are numbered Sunday to Sunday
    /// from the anchor's week.
    /// </summary>
    private static DateTime SundayOf(DateTime d) => d.Date.AddDays(-(int)d.DayOfWeek);

    /// <summary>
    /// Only calendar months are counted and the day is ignored, so 31 Jan to 1 Feb is 1.
    /// </summary>
    private static int MonthsBetween(DateTime a, DateTime b) => (b.Year - a.Year) * 12 + (b.Month - a.Month);

    /// <summary>
    /// A day past the month's end clamps to its last day, so a day 31 series falls on 30 Apr and 28
    /// or 29 Feb. A 29 Feb yearly anchor lands on 28 Feb in other years.
    /// </summary>
    private static int ClampDay(DateTime inMonth, int day) => Math.Min(day, DateTime.DaysInMonth(inMonth.Year, inMonth.Month));

    private static DateTime Max(DateTime a, DateTime b, DateTime c) => new[] { a, b, c }.Max();
}

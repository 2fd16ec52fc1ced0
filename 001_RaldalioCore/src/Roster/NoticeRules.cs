using System.Globalization;
using Raldalio.Core.Entities.Tenant.Roster;

namespace Raldalio.Core.Roster;

/// <summary>
/// The deadline for cancelling work without a charge under a set of cancellation terms, and the
/// words that describe those terms.
/// </summary>
public static class NoticeRules
{
    /// <summary>
    /// Prefix of the setting key that holds one service's own notice hours.
    /// </summary>
    public const string ServicePrefix = "ServiceNotice.";

    /// <summary>The cancellation setting keys: each is the name of the <see cref="RosterSettings"/> value it holds.</summary>
    public const string NoticeSuggestHoursKey = nameof(RosterSettings.NoticeSuggestHours);
    public const string NoticeWorkingDaysKey = nameof(RosterSettings.NoticeWorkingDays);
    public const string NoticeCutoffMinutesKey = nameof(RosterSettings.NoticeCutoffMinutes);
    public const string HolidayNoticeOnKey = nameof(RosterSettings.HolidayNoticeOn);
    public const string HolidayNoticeFromKey = nameof(RosterSettings.HolidayNoticeFrom);
    public const string HolidayNoticeToKey = nameof(RosterSettings.HolidayNoticeTo);
    public const string HolidayNoticeByKey = nameof(RosterSettings.HolidayNoticeBy);
    public const string ServiceNoticeOnKey = nameof(RosterSettings.ServiceNoticeOn);

    /// <summary>Key for one service's terms: <c>ServiceNotice.12</c>.</summary>
    public static string ServiceKey(int serviceTypeId) =>
        ServicePrefix + serviceTypeId.ToString(CultureInfo.InvariantCulture);

    /// <summary>The service a <see cref="ServicePrefix"/> key belongs to, or <see langword="null"/>
    /// for a key that is not one.</summary>
    public static int? ServiceOf(string key) =>
        key.StartsWith(ServicePrefix, StringComparison.Ordinal)
        && int.TryParse(key.AsSpan(ServicePrefix.Length), NumberStyles.None,
                        CultureInfo.InvariantCulture, out int id)
            ? id
            : null;

    /// <summary>
    /// Each service's own notice hours in effect at <paramref name="date"/>, keyed by the service's
    /// id: the latest row for each service key that has taken effect by then. Services whose value
    /// is zero or less are left out.
    /// </summary>
    public static IReadOnlyDictionary<int, int> ServiceNotices(
        IEnumerable<ApptSetting> rows, DateTime date) =>
        rows
            .Where(r => r.EffectiveFrom <= date && ServiceOf(r.Key) != null)
            .GroupBy(r => ServiceOf(r.Key)!.Value)
            .Select(g => (service: g.Key,
                          value: g.OrderByDescending(r => r.EffectiveFrom).First().IntValue))
            .Where(x => x.value > 0)
            .ToDictionary(x => x.service, x => x.value);

    /// <summary>
    /// Whether the day is neither a Saturday, a Sunday nor one of <paramref name="holidays"/>.
    /// Without holidays, only weekends are excluded.
    /// </summary>
    public static bool WorkingDay(DateTime day, IReadOnlySet<DateTime>? holidays = null) =>
        day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday
        && (holidays == null || !holidays.Contains(day.Date));

    /// <summary>
    /// The last moment a day off starting then can be cancelled without a charge under these
    /// terms: so many hours before the start, moved back to a working day when the terms count
    /// working days, and brought forward to the holiday-season deadline when that is earlier.
    /// </summary>
    public static DateTime By(DateTime start, CancellationTerms terms,
        IReadOnlySet<DateTime>? holidays = null)
    {
        // A negative notice is treated as zero, so the deadline is never after the start; 48 hours
        // before a Monday 10:00 start is Saturday 10:00.
        DateTime by = start.AddHours(-Math.Max(0, terms.NoticeHours));

        // With working days counted, walk the deadline back past any weekend or public holiday to
        // a working day, and put it at that day's cutoff, or at the same time of day.
        if (terms.WorkingDays && terms.NoticeHours > 0 && !WorkingDay(by, holidays))
        {
            // The walk runs from the date alone and stops after 366 days, so a holiday set
            // covering every weekday of a year cannot make it loop forever.
            DateTime day = by.Date;
            for (int i = 0; i < 366 && !WorkingDay(day, holidays); day = day.AddDays(-1), i++)
            { }
            by = terms.CutoffMinutes > 0
                ? day.AddMinutes(terms.CutoffMinutes)
                : day + by.TimeOfDay;
        }

        // The holiday-season deadline only ever moves the deadline earlier, never later, and it is
        // applied after the working-day move.
        if (HolidayDeadline(start, terms) is DateTime pre && pre < by) by = pre;
        return by;
    }

    /// <inheritdoc cref="By(DateTime,CancellationTerms,IReadOnlySet{DateTime})"/>
    public static DateTime By(DateTime start, int noticeHours, IReadOnlySet<DateTime>? holidays = null) =>
        By(start, CancellationTerms.Defaults with { NoticeHours = noticeHours }, holidays);

    /// <summary>
    /// The holiday-season deadline for a day off starting then: when the season is on and the day
    /// falls inside it, the cutoff time on the season's "by" date, or the end of that date. The
    /// start's year and the year before are both read, so a season across the year boundary is
    /// found on either side of it. <see langword="null"/> otherwise.
    /// </summary>
    public static DateTime? HolidayDeadline(DateTime start, CancellationTerms terms)
    {
        // All three season dates are checked up front, so the null-forgiving reads below cannot
        // fail for any year used.
        if (!terms.HolidayOn || Date(start.Year, terms.HolidayFrom) == null
            || Date(start.Year, terms.HolidayTo) == null
            || Date(start.Year, terms.HolidayBy) == null)
            return null;

        DateTime day = start.Date;
        // The year before is read for a season that crosses the year boundary: a start on 3
        // January with a season from 1218 to 0105 is found in the season that began the previous
        // December.
        foreach (int year in (int[])[day.Year, day.Year - 1])
        {
            DateTime from  = Date(year, terms.HolidayFrom)!.Value;
            // A "to" before "from" means the season ends in the following year.
            DateTime to    = Date(terms.HolidayTo < terms.HolidayFrom ? year + 1 : year, terms.HolidayTo)!.Value;
            if (day < from || day > to) continue;
            // A "by" date later in the year than "from" falls in the year before the season: by
            // 1201 for a season from 0101.
            DateTime by = Date(terms.HolidayBy > terms.HolidayFrom ? year - 1 : year, terms.HolidayBy)!.Value;
            // With no cutoff set, the deadline is the last tick of the "by" date.
            return terms.CutoffMinutes > 0
                ? by.AddMinutes(terms.CutoffMinutes)
                : by.AddDays(1).AddTicks(-1);
        }
        // Reached when the start lies outside the season in both years read.
        return null;
    }

    /// <summary>A month-and-day of <paramref name="year"/> as a date, <see langword="null"/> for an
    /// unset or impossible one. The day is clamped to the month's last day, so 229 in a year that
    /// is not a leap year is 28 February.</summary>
    public static DateTime? Date(int year, int monthDay)
    {
        // The month-and-day is packed as month times 100 plus day, so 1218 is 18 December; 0 or
        // 1300 is rejected.
        int month = monthDay / 100;
        int day   = monthDay % 100;
        return month is >= 1 and <= 12 && day is >= 1 and <= 31
            ? new DateTime(year, month, Math.Min(day, DateTime.DaysInMonth(year, month)))
            : (DateTime?)null;
    }

    /// <summary>
    /// The span from three weeks before the notice deadline of a day off starting at
    /// <paramref name="start"/> to the start's own day.
    /// </summary>
    public static (DateTime from, DateTime to) HolidayRange(DateTime start, int noticeHours) =>
        (start.Date.AddDays(-(Math.Max(0, noticeHours) / 24 + 21)), start.Date);

    // The terms in words.

    /// <summary>How much notice is due, in words: "1 week", "2 days", "12 hours".</summary>
    public static string Span(int noticeHours) => noticeHours switch
    {
        1                               => "1 hour",
        > 1 when noticeHours % 168 == 0 => noticeHours == 168 ? "1 week" : $"{noticeHours / 168} weeks",
        > 24 when noticeHours % 24 == 0 => $"{noticeHours / 24} days",
        _                               => $"{noticeHours} hours",
    };

    /// <summary>A deadline in words: "Fri 16 May 10am".</summary>
    public static string ByWords(DateTime by) =>
        by.ToString("ddd d MMM ", CultureInfo.InvariantCulture)
        + (by.Minute == 0
            ? by.ToString("htt", CultureInfo.InvariantCulture)
            : by.ToString("h:mmtt", CultureInfo.InvariantCulture)).ToLowerInvariant();

    /// <summary>Minutes of the day as a clock time: "10 a.m.", "4:30 p.m.".</summary>
    public static string Clock(int minutes)
    {
        // Clamped to one day, so a negative or too large value still reads as a clock time rather
        // than spilling into another day.
        DateTime of = DateTime.MinValue.AddMinutes(Math.Clamp(minutes, 0, 1439));
        return of.ToString(of.Minute == 0 ? "%h" : "h:mm", CultureInfo.InvariantCulture)
            + (of.Hour < 12 ? " a.m." : " p.m.");
    }

    /// <summary>"18 December" for <c>1218</c>.</summary>
    public static string DayWords(int monthDay) =>
        Date(2024, monthDay) is DateTime d // a leap year, so 229 is a day
            ? d.ToString("d MMMM", CultureInfo.InvariantCulture)
            : "no date";

    /// <summary>The terms in words: the notice due, where a deadline on a weekend or public holiday
    /// moves when working days count, and the holiday-season deadline when it is on.</summary>
    public static string Words(CancellationTerms t) =>
        $"{Span(t.NoticeHours)} before the start."
        + (t.WorkingDays
            ? t.CutoffMinutes > 0
                ? $" A deadline on a weekend or public holiday moves to {Clock(t.CutoffMinutes)} on the working day before."
                : " A deadline on a weekend or public holiday moves to the working day before, at the same time."
            : "")
        + (t.HolidayOn ? $" Support from {DayWords(t.HolidayFrom)} to {DayWords(t.HolidayTo)} must be cancelled by {DayWords(t.HolidayBy)}." : "");
}

using System.Globalization;
using System.Text.RegularExpressions;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Payroll;

/// <summary>A bank day earned by working a day when nobody was needed.</summary>
public readonly record struct EarnedHoliday(DateTime Holiday, string Name);

/// <summary>
/// The rules the payroll workbook shares with the roster page about when a
/// worker is paid for a day nobody needed.
/// </summary>
/// <remarks>
/// Match: RaldalioSite/Global/NativePayroll.aspx. Change the two together; the
/// behaviour tests cover only this C# copy.
/// </remarks>
public static class AlternativeDays
{
    /// <summary>The first day these rules apply.</summary>
    public static readonly DateTime From = new(2026, 10, 26);

    /// <summary>The start of every credited day's description.</summary>
    private const string Prefix = "Alternative day for working";

    /// <summary>The thirteen same weekdays counted to judge whether a day is the worker's working day (clause 4c).</summary>
    public const int PatternWeeks = 13;

    /// <summary>How far a settled banked credit counts against the bank (clause 4c(ii)): thirteen weeks' time off in lieu to cash in.</summary>
    public const int CatchUpWeeks = 13;

    /// <summary>Thirteen weeks back from the pay period's start, but never before From: the furthest the pattern reads.</summary>
    public static DateTime LookBackFrom(DateTime periodStart) => periodStart.Date.AddDays(-91) is var floor && floor < From ? From : floor;

    /// <summary>The bank day a day credits: the holiday itself, or the in lieu holiday a run-on visit falls in.</summary>
    public static DateTime? HolidayOf(DateTime start, DateTime end,
        IReadOnlySet<DateTime> holidays,
        IReadOnlyDictionary<DateTime, DateTime>? mondayised = null)
    {
        // A direct holiday wins over a mondayised mapping for the same day.
        DateTime? On(DateTime day)
            => holidays.Contains(day) ? day : mondayised != null && mondayised.TryGetValue(day, out var m) ? m : null;
        // The end date is tried only when the visit runs past midnight into a later day; an end
        // exactly at midnight stays on the start day.
        return On(start.Date) ?? (end > end.Date && end.Date > start.Date ? On(end.Date) : null);
    }

    /// <summary>Clause 1: a visit worked on a bank holiday that was needed earns the day off in lieu.</summary>
    public static bool Earns(NativePayRules.Visit v, HolidayDecision? decision)
        => decision == HolidayDecision.Worked && !NativePayRules.NobodyNeeded(NativePayRules.OutcomeOf(v));
    /// <summary>Every worker keyed to their earned holidays in date order: the clause-5c parity and the clause-1 lieu both read from this one list.</summary>
    public static IReadOnlyDictionary<int, IReadOnlyList<EarnedHoliday>> Earned(
        IEnumerable<NativePayRules.Visit> visits,
        Func<NativePayRules.Visit, NativePayRules.Kind> kindOf,
        IReadOnlySet<DateTime> holidays,
        IReadOnlyDictionary<DateTime, DateTime> mondayised,
        Func<DateTime, string> nameOf)
    {
        var days = new Dictionary<int, SortedDictionary<DateTime, EarnedHoliday>>();
        foreach (var v in visits)
        {
            // Unapproved, unpaid or zero-hour visits never earn a day, whatever the holiday
            // decision.
            if (!v.Approved || !v.Paid || v.PaidHours <= 0 || !Earns(v, NativePayRules.HolidayOf(v, kindOf(v), holidays))) continue;
            if (HolidayOf(v.Start, v.End, holidays, mondayised) is not { } day) continue;
            if (!days.TryGetValue(v.WorkerId, out var mine)) days[v.WorkerId] = mine = new();
            // TryAdd keeps the first entry, so several visits on one holiday credit it only once
            // per worker.
            mine.TryAdd(day, new(day, nameOf(day)));
        }
        // The sorted dictionary gives each worker's list in date order.
        return days.ToDictionary(e => e.Key, e => (IReadOnlyList<EarnedHoliday>)e.Value.Values.ToList());
    }

    /// <summary>Clause 4a: the description that marks a credited day and names the holiday it repays.</summary>
    public static string Description(EarnedHoliday h) => $"{Prefix} ({h.Name} {h.Holiday.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)})";

    /// <summary>
    /// Must stay in step with Description: the date is the last yyyy-MM-dd before the closing
    /// bracket, so a holiday name holding brackets still parses.
    /// </summary>
    private static readonly Regex Credited = new($@"^{System.Text.RegularExpressions.Regex.Escape(Prefix)} \(.*?(\d{{4}}-\d{{2}}-\d{{2}})\)$", RegexOptions.CultureInvariant);

    /// <summary>Clause 4c(iv): the holiday a worked day repays, read back from the credit's own description.</summary>
    public static DateTime? CreditedOn(string? description)
        => description is { } d && Credited.Match(d) is { Success: true } m && DateTime.TryParseExact(m.Groups[1].Value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var on) ? on : null;

    /// <summary>Clause 4c: how many of the last thirteen same weekdays before this one were worked or spent on leave.</summary>
    public static int PatternCount(DateTime day, IReadOnlySet<DateTime> busy)
    {
        var n = 0;
        for (var k = 1; k <= PatternWeeks; k++)
            if (busy.Contains(day.Date.AddDays(-7 * k))) n++;
        return n;
    }

    /// <summary>The clause 4c(iii) words, put in front of the person's own reason: the outcome, and what it means.</summary>
    public static string PatternWords(DateTime day, int count)
    {
        var weekday = day.ToString("dddd", CultureInfo.InvariantCulture) + "s";
        // Needs a strict majority: 7 of 13 is likely working, 6 of 13 is not.
        var verdict = count * 2 > PatternWeeks ? "likely their working day" : "likely not their working day";
        return $"Worked or on leave {count} of the {PatternWeeks} {weekday} before: {verdict}";
    }
}

/*
 * Produces the public-holiday wording shown for visits, and the tests that decide which visits
 * need a holiday decision. The visit tests rely on NativePayRules to know whether a visit touches
 * a holiday and what decision applies. The text methods turn a HolidayDecision into explanations
 * of the pay outcome. The sleepover amount is read from PaySauceReport.PublicHolidaySleepoverRate,
 * so the quoted dollar figure matches what the report pays.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Core.Payroll;

public static partial class PublicHolidayVisits
{
    /// <summary>
    /// The amount is formatted with invariant culture, so it always prints as 23.95 with a dot.
    /// </summary>
    static string Allowance =>
        PaySauceReport.PublicHolidaySleepoverRate.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// The window ends three calendar months after today's date, with the time dropped.
    /// </summary>
    public static DateTime WindowEnd(DateTime today) => today.Date.AddMonths(3);

    public static bool OnHoliday(NativePayRules.Visit v, IReadOnlySet<DateTime> holidays) =>
        v.Paid && NativePayRules.Touches(v.Start, v.End, holidays);

    /// <summary>
    /// A paid visit touching a holiday but with no decision from NativePayRules.HolidayOf needs
    /// one.
    /// </summary>
    public static bool Undecided(NativePayRules.Visit v, NativePayRules.Kind kind, IReadOnlySet<DateTime> holidays) =>
        OnHoliday(v, holidays) && NativePayRules.HolidayOf(v, kind, holidays) is null;

    /// <summary>
    /// A paid visit carrying a decision that touches none of the given holidays would be paid as a
    /// holiday wrongly.
    /// </summary>
    public static bool OnOrdinaryDay(NativePayRules.Visit v, IReadOnlySet<DateTime> anyHoliday) =>
        v.Paid && v.Holiday is not null && !NativePayRules.Touches(v.Start, v.End, anyHoliday);

    public static string OrdinaryDayWords(HolidayDecision? decision) =>
        "Marked " + (decision == HolidayDecision.Taken ? "taken" : "worked")
        + " on a day that is not a public holiday, so it would be paid as one."
        + " It holds its pay run's file back until the decision is cleared";

    /// <summary>
    /// Checks each calendar day from the start's date while it is before end. A 22:00–06:00
    /// overnight shift checks both dates, while an end exactly at midnight excludes that date.
    /// </summary>
    public static DateTime? HolidayOf(DateTime start, DateTime end, IReadOnlySet<DateTime> holidays)
    {
        for (var day = start.Date; day < end; day = day.AddDays(1))
            if (holidays.Contains(day)) return day;
        return null;
    }

    /// <summary>
    /// byRule changes only the Worked wording; null or any unlisted value reads "No decision".
    /// </summary>
    public static string DecisionWords(HolidayDecision? decision, bool byRule) =>
        decision switch
        {
            HolidayDecision.Worked => byRule ? "Worked, by rule" : "Worked",
            HolidayDecision.WorkedNotWorkingDay => "Worked, not their working day",
            HolidayDecision.Taken => "Taken",
            _ => "No decision",
        };

    /// <summary>
    /// Checks run in order: no decision, Taken, then the worked cases. The mondayised flag only
    /// changes the wording.
    /// </summary>
    public static string PayWords(NativePayRules.Visit v, NativePayRules.Kind kind, IReadOnlySet<DateTime> holidays, bool mondayised = false)
    {
        var holiday = NativePayRules.HolidayOf(v, kind, holidays);
        var sleepover = kind?.Category == WorkCategory.Sleepover;

        if (holiday is null)
            return mondayised
                ? "Paid as ordinary time, which is right when the weekend day is their holiday."
                    + " Mark it Worked or Taken when the Mondayised day is their holiday instead"
                : "Paid as ordinary time: no holiday rate and no alternative day";

        if (holiday == HolidayDecision.Taken)
            return sleepover
                ? "Paid as a public holiday taken, with the $" + Allowance + " sleepover allowance: not worked, not claimed, no kilometres"
                : "Paid as a public holiday taken: not worked, not claimed, no kilometres, no alternative day";

        var pays = sleepover ? "Paid at the sleepover holiday rate, with the $" + Allowance + " allowance" : "Paid at the holiday rate";
        // WorkedNotWorkingDay wins first, then any reason from AlternativeDay, then the mondayised
        // wording, else the plain alternative-day text.
        var alternative = holiday == HolidayDecision.WorkedNotWorkingDay
            ? "; no alternative day, as it was not their working day"
            : AlternativeDay(v, kind, holidays) is { } reason ? "; no alternative day, " + reason
            : mondayised ? ", and earns the holiday's alternative day, once however many of its days are worked"
            : ", and earns an alternative day";

        // The "worked by rule" prefix appears only when NativePayRules.WorkedByRule holds for the
        // kind.
        return (NativePayRules.WorkedByRule(kind) ? sleepover ? "Worked by rule, as a sleepover into a holiday. "
            : "Worked by rule, as a house shift: residential works through holidays. " : "")
            + pays + alternative;
    }

    /// <summary>
    /// Returns a reason an alternative day is withheld, or null when none applies.
    /// </summary>
    public static string? AlternativeDay(NativePayRules.Visit v, NativePayRules.Kind kind, IReadOnlySet<DateTime> holidays)
    {
        if (NativePayRules.NobodyNeeded(NativePayRules.OutcomeOf(v)))
            return "because it did not go ahead";
        return null;
    }

    public static string WhatFollows(HolidayDecision? decision) => decision switch
    {
        HolidayDecision.Worked => $"Paid at the holiday rate. A shift on the holiday or running into it that went ahead also earns an alternative day, up to {PaySauceReport.BankHoursCapPerDay:0} hours a holiday. A sleepover adds the ${Allowance} allowance.",
        HolidayDecision.WorkedNotWorkingDay => "Paid at the holiday rate, with no alternative day: the holiday was not a day they would otherwise have worked (Holidays Act, section 12). A sleepover adds the $" + Allowance + " allowance.",
        HolidayDecision.Taken => "Paid as a public holiday taken, without working it: the shift is not claimed and pays no kilometres, and it earns no alternative day. A sleepover adds the $" + Allowance + " allowance. Nothing is opened on Cover: the shift stays on the roster as it is.",
        _ => "The decision comes off: the shift is paid as ordinary time, with no holiday rate and no alternative day. A sleepover or a house shift running into a holiday is still paid as worked, by rule.",
    };

    /// <summary>
    /// Blank input gives "Public holiday", and trimmed text containing a space is returned as is.
    /// Otherwise a space goes before each capital that follows a non-capital. For example,
    /// "DayAfterNewYearsDay" becomes "Day After New Years Day" and then "Day after New Year's Day".
    /// </summary>
    public static string NameOf(string? stored)
    {
        if (string.IsNullOrWhiteSpace(stored)) return "Public holiday";
        var text = stored.Trim();
        if (text.Contains(' ')) return text;
        var spaced = new System.Text.StringBuilder();
        for (var i = 0; i < text.Length; i++)
        {
            if (i > 0 && char.IsUpper(text[i]) && !char.IsUpper(text[i - 1])) spaced.Append(' ');
            spaced.Append(text[i]);
        }
        return spaced.ToString().Replace("Years Day", "Year's Day").Replace("Day After", "Day after");
    }
}

namespace Raldalio.Core.Houses;

using System;
using System.Collections.Generic;

/// <summary>One spell of one funding stage. An open spell runs to the day the rules stop paying.</summary>
public sealed record AbsenceFundingSpan(AbsenceFundingStage Stage, DateTime From, DateTime? To);

/// <summary>
///     What the department pays for each kind of night away, day by day.
///     The rules live here, and nowhere else: the page shows what these say and guesses at nothing.
/// </summary>
public static class AbsenceFundingRules {
    /// <summary>A resident can take this many days of holiday leave a financial year, paid in full.</summary>
    public const int HolidayDaysAYear = 42;

    /// <summary>The first nights away are paid in full, for every reason.</summary>
    public const int FullDays = 28;

    /// <summary>Community living trials are paid in full for the first 28 days and 80% for the next 90.</summary>
    public const int TrialEightyDays = 90;

    /// <summary>Hospital and similar absences go from 50% to not paid unless agreed at 92 nights away.</summary>
    public const int FacilityStopDay = 92;

    /// <summary>How many days ahead an open absence is worked out.</summary>
    private const int Horizon = 400;

    /// <summary>What the kind is called where people choose one.</summary>
    public static string Name(ResidentialAbsenceKind kind) => kind switch {
        ResidentialAbsenceKind.WeekendOrPublicHoliday => "Weekend or public holiday",
        ResidentialAbsenceKind.HolidayLeave => "Holiday leave",
        ResidentialAbsenceKind.CommunityTrial => "Community living trial",
        ResidentialAbsenceKind.HospitalOrFacility => "Hospital or other facility",
        ResidentialAbsenceKind.Prison => "Prison",
        _ => "Other or not known",
    };

    /// <summary>What is paid for, in the words the chooser shows under the name.</summary>
    public static string Covers(ResidentialAbsenceKind kind) => kind switch {
        ResidentialAbsenceKind.WeekendOrPublicHoliday =>
            "Away for a weekend or a public holiday that is not part of holiday leave. Paid in full.",
        ResidentialAbsenceKind.HolidayLeave =>
            "A holiday away from the house. Paid in full for 42 days in a financial year.",
        ResidentialAbsenceKind.CommunityTrial =>
            "Trying a different place to live, approved by the NASC. " +
            "Paid in full for 28 days, then 80% for 90 days if the NASC extends it.",
        ResidentialAbsenceKind.HospitalOrFacility =>
            "Hospital, a forensic facility, mental health respite, or a bail address. " +
            "Paid in full for 28 days, then 50%, and stops after 13 weeks.",
        ResidentialAbsenceKind.Prison =>
            "Imprisoned. Paid in full for 28 days, and longer only by written agreement.",
        _ =>
            "Any other reason, or nobody knows where they are. " +
            "Paid for 28 days if the house shows it tried to find them.",
    };

    /// <summary>How much is paid today, as a percentage, however the stage is worded to a person.</summary>
    public static int Percent(AbsenceFundingStage stage) => stage switch {
        AbsenceFundingStage.Full => 100,
        AbsenceFundingStage.EightyPercent => 80,
        AbsenceFundingStage.Half => 50,
        _ => 0,
    };

    /// <summary>One stage, as a funding officer wrote it on a weekly statement.</summary>
    public static string StageWords(AbsenceFundingStage stage) => stage switch {
        AbsenceFundingStage.Full => "Paid in full",
        AbsenceFundingStage.EightyPercent => "Paid at 80%",
        AbsenceFundingStage.Half => "Paid at 50%",
        _ => "Not paid unless agreed",
    };

    /// <summary>The first day of the financial year a day falls in. The year runs 1 July to 30 June.</summary>
    public static DateTime FinancialYearStart(DateTime day) =>
        day.Month >= 7 ? new DateTime(day.Year, 7, 1) : new DateTime(day.Year - 1, 7, 1);

    /// <summary>What the kind pays on the Nth night, counting the first night as day 1.</summary>
    /// <remarks>
    ///     Holiday leave is paid in full while fewer than 42 holiday days have been taken before
    ///     this one in the financial year.
    /// </remarks>
    public static AbsenceFundingStage StageOn(ResidentialAbsenceKind kind, int dayNumber, int holidayDaysBefore = 0) =>
        kind switch {
            ResidentialAbsenceKind.WeekendOrPublicHoliday => AbsenceFundingStage.Full,
            ResidentialAbsenceKind.HolidayLeave =>
                holidayDaysBefore < HolidayDaysAYear
                    ? AbsenceFundingStage.Full
                    : AbsenceFundingStage.StoppedUnlessAgreed,
            ResidentialAbsenceKind.CommunityTrial =>
                dayNumber <= FullDays
                    ? AbsenceFundingStage.Full
                    : dayNumber <= FullDays + TrialEightyDays
                        ? AbsenceFundingStage.EightyPercent
                        : AbsenceFundingStage.StoppedUnlessAgreed,
            ResidentialAbsenceKind.HospitalOrFacility =>
                dayNumber <= FullDays
                    ? AbsenceFundingStage.Full
                    : dayNumber < FacilityStopDay
                        ? AbsenceFundingStage.Half
                        : AbsenceFundingStage.StoppedUnlessAgreed,
            _ => dayNumber <= FullDays ? AbsenceFundingStage.Full : AbsenceFundingStage.StoppedUnlessAgreed,
        };

    /// <summary>
    ///     Each day an absence is paid in. An open one is worked out 400 days ahead.
    /// </summary>
    public static IEnumerable<(DateTime Date, AbsenceFundingStage Stage)> Days(
        ResidentialAbsenceKind kind,
        DateTime firstDay,
        DateTime? lastDay,
        Func<DateTime, int>? holidayTaken = null) {
        var first = firstDay.Date;
        // An open absence is worked out for 400 days, the first day included, so an open spell
        // runs to the day before first plus 400.
        var last = lastDay.HasValue ? lastDay.Value.Date : first.AddDays(Horizon - 1);
        var year = FinancialYearStart(first);
        // The count asked for is holiday taken in that year before this absence; with no function
        // it starts from 0.
        var taken = holidayTaken?.Invoke(year) ?? 0;
        var day = 0;
        for (var date = first; date <= last; date = date.AddDays(1), day++) {
            // On crossing 1 July the count starts again from what the new year already has, so
            // leave over the year end gets a fresh 42.
            if (FinancialYearStart(date) != year) {
                year = FinancialYearStart(date);
                taken = holidayTaken?.Invoke(year) ?? 0;
            }
            // day counts from 0, so the first night is day number 1.
            yield return (date, StageOn(kind, day + 1, taken));
            // Only holiday leave uses up the allowance. With 40 days taken before, a 5 day leave
            // is paid in full for 2 days, then stops unless agreed for 3.
            if (kind == ResidentialAbsenceKind.HolidayLeave) {
                taken++;
            }
        }
    }

    /// <summary>The funding stages an absence passes through.</summary>
    public static IReadOnlyList<AbsenceFundingSpan> Stages(
        ResidentialAbsenceKind kind,
        DateTime firstDay,
        DateTime? lastDay,
        Func<DateTime, int>? holidayTaken = null) {
        var spans = new List<AbsenceFundingSpan>();
        foreach (var (date, stage) in Days(kind, firstDay, lastDay, holidayTaken)) {
            // Days with the same stage as the one before lengthen the last span, so a stage that
            // comes back later starts a new span.
            if (spans.Count > 0 && spans[^1].Stage == stage) {
                spans[^1] = spans[^1] with {To = date};
            } else {
                spans.Add(new AbsenceFundingSpan(stage, date, date));
            }
        }
        // An open absence ends with an open span, not at the 400 day horizon.
        if (lastDay == null && spans.Count > 0) {
            spans[^1] = spans[^1] with {To = null};
        }
        return spans;
    }

    /// <summary>What the kind pays on one day, or nothing when the day is not part of it.</summary>
    public static AbsenceFundingStage? StageAt(
        ResidentialAbsenceKind kind,
        DateTime firstDay,
        DateTime? lastDay,
        DateTime day,
        Func<DateTime, int>? holidayTaken = null) {
        if (day.Date < firstDay.Date || (lastDay.HasValue && day.Date > lastDay.Value.Date)) {
            return null;
        }
        // Days are walked from the first day up to the one asked for, so holiday used earlier in
        // the same absence counts.
        foreach (var (date, stage) in Days(kind, firstDay, day.Date, holidayTaken)) {
            if (date == day.Date) {
                return stage;
            }
        }
        return null;
    }

    /// <remarks>
    ///     How many of an absence's days fall in one financial year; an open one is counted up to
    ///     today and no further.
    /// </remarks>
    public static int DaysInYear(DateTime firstDay, DateTime? lastDay, DateTime yearStart, DateTime today) {
        // Example: an open absence from 25 June, asked about the year starting 1 July with today 3
        // July, counts 1 to 3 July: 3 days.
        var from = firstDay.Date > yearStart ? firstDay.Date : yearStart;
        var ends = yearStart.AddYears(1).AddDays(-1);
        // An open absence counts no further than today, and never past the year's last day, 30
        // June.
        var through = lastDay.HasValue ? lastDay.Value.Date : today.Date > ends ? ends : today.Date;
        // A closed absence ending after the year is cut at the year's end.
        if (through > ends) {
            through = ends;
        }
        // An absence wholly outside the year counts 0, never a negative number.
        return through < from ? 0 : (int) (through - from).TotalDays + 1;
    }

    /// <summary>Every kind, in the order a person looks for one.</summary>
    public static readonly IReadOnlyList<ResidentialAbsenceKind> Kinds = new[] {
        ResidentialAbsenceKind.WeekendOrPublicHoliday,
        ResidentialAbsenceKind.HolidayLeave,
        ResidentialAbsenceKind.CommunityTrial,
        ResidentialAbsenceKind.HospitalOrFacility,
        ResidentialAbsenceKind.Prison,
        ResidentialAbsenceKind.Other,
    };
}

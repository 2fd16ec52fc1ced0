namespace Raldalio.Application.DTOs.Funding;

using System;
using Raldalio.Core.Enums;

/// <summary>
/// One reportable line of the Funding authorisations report, built once and shared by
/// the CSV and xlsx exporters.
/// </summary>
public class FundingAuthorisationRowDto
{
    /// <summary>
    /// The three ids tie the row back to the document, line and client it reports on.
    /// </summary>
    public int ServiceDocumentId { get; set; }

    public int ServiceLineId { get; set; }

    public int ServiceClientId { get; set; }

    public string ClientName { get; set; } = string.Empty;

    public string ServiceName { get; set; } = string.Empty;

    public string ServiceCode { get; set; } = string.Empty;

    public string? CoordinatorName { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public decimal AnnualAllocation { get; set; }

    public decimal AdminPercentage { get; set; }

    public decimal Allocation { get; set; }

    /// <summary>
    /// Spent, Remaining and CarriedOnBelowZero are computed before export. This type only carries
    /// them.
    /// </summary>
    public decimal Spent { get; set; }

    public decimal Remaining { get; set; }

    public decimal CarriedOnBelowZero { get; set; }

    /// <summary>
    /// These are filled from FundingPace.Weeks. WeeksLeft is 0 only once the term has ended.
    /// </summary>
    public int WeeksElapsed { get; set; }

    public int WeeksLeft { get; set; }

    public decimal WeeklySpend { get; set; }

    public decimal WeeklyBudget { get; set; }

    public decimal AllowedToDate { get; set; }

    /// <summary>
    /// Variance is the value passed to FundingPace.Classify as toDate. Its sign drives the status.
    /// </summary>
    public decimal Variance { get; set; }

    public FundingPaceStatus Status { get; set; }

    public bool Ended { get; set; }

    /// <summary>
    /// Team scope for the page query; not exported.
    /// </summary>
    public int[] TeamIds { get; set; } = Array.Empty<int>();
}

/// <summary>
/// Pacing arithmetic for the Funding authorisations report.
/// </summary>
public static class FundingPace
{
    /// <summary>
    /// Fraction of the allowed amount by which a live authorisation may be under-spent
    /// before the report flags it.
    /// </summary>
    public const decimal UnderspendShare = 0.25m;

    /// <summary>
    /// Fraction of the allowed amount by which a live authorisation may be over-spent
    /// before the report flags it.
    /// </summary>
    public const decimal QuarterOver = 0.25m;

    // Status classifier consumed by the page: ended outranks overspend.
    public static FundingPaceStatus Classify(
        bool ended,
        decimal toDate,
        decimal allowedToDate)
    {
        // An ended authorisation is reported as ended whatever its variance, so this check must
        // run before the spend checks.
        if (ended)
        {
            return FundingPaceStatus.AuthorisationEnded;
        }

        // Any positive variance classifies as overspending. The quarter tolerance applies only to
        // the underspend side here.
        if (toDate > decimal.Zero)
        {
            return FundingPaceStatus.Overspending;
        }

        // The underspend threshold is a share of the amount allowed to date. With 1000 allowed, a
        // variance of -300 is Underspending and -200 is OnTrack.
        if (toDate < -allowedToDate * UnderspendShare)
        {
            return FundingPaceStatus.Underspending;
        }

        return FundingPaceStatus.OnTrack;
    }

    /// <summary>
    /// Overspent by more than a quarter of the amount allowed to date.
    /// </summary>
    public static bool OverByAQuarter(decimal toDate, decimal allowedToDate) =>
        toDate > decimal.Zero && toDate > allowedToDate * QuarterOver;

    /// <summary>
    /// First day of the week (Monday-first) containing the day.
    /// </summary>
    public static DateTime WeekStart(DateTime day)
    {
        // DayOfWeek counts Sunday as 0, so shifting by 6 mod 7 makes Monday 0 and Sunday 6. For a
        // Sunday the offset is 6, landing on the previous Monday.
        int offset = ((int)day.DayOfWeek + 6) % 7;
        // The time of day is dropped, so two days in the same week give the same start.
        return day.Date.AddDays(-offset);
    }

    /// <summary>
    /// Whole weeks from the week containing the term start to the week containing day.
    /// </summary>
    public static int WeekIndex(DateTime termStart, DateTime day) =>
        (int)((WeekStart(day) - WeekStart(termStart)).TotalDays / 7);

    /// <summary>
    /// Length of the authorisation term in weeks, at least one.
    /// </summary>
    public static int TermWeeks(DateTime start, DateTime end) =>
        Math.Max(1, WeekIndex(start, end) + 1);

    /// <summary>
    /// Display form of a pace status — the same words the page and exports show.
    /// </summary>
    public static string Label(FundingPaceStatus status) => status switch
    {
        FundingPaceStatus.OnTrack => "On track",
        FundingPaceStatus.Overspending => "Overspending",
        FundingPaceStatus.Underspending => "Underspending",
        FundingPaceStatus.AuthorisationEnded => "Service authorisation ended",
        _ => status.ToString()
    };

    /// <summary>
    /// Week-position split shared by the report's allowed-to-date and weekly-budget:
    /// weeks elapsed through today within the term, weeks still to come, and whether
    /// the term has ended. The can-exceed allowance forgives rounding inside the term
    /// but spend past the end date is real cash out of the allocation, so once the end
    /// date is past the whole allocation is allowed.
    /// </summary>
    public static (int WeeksElapsed, int WeeksLeft, bool Ended) Weeks(
        DateTime start,
        DateTime end,
        DateTime today)
    {
        DateTime startDate = start.Date;
        DateTime endDate = end.Date;
        DateTime localToday = today.Date;

        // Ended once the end date is past: spend after the term's end date is real
        // cash out of the allocation whatever the can-exceed flag says. There are no
        // weeks left, so the weekly budget is zero rather than the whole allocation
        // spread over the term.
        bool ended = endDate < localToday;
        // A term that starts and ends in the same week still counts as one week.
        int totalWeeks = TermWeeks(startDate, endDate);

        // Before the term starts, nothing has elapsed and the whole term is still to come.
        if (localToday < startDate)
        {
            return (0, totalWeeks, false);
        }

        // Elapsed includes the current week and is clamped to the term length. A date after the
        // end still reports the full term, never more.
        int elapsed = Math.Clamp(WeekIndex(startDate, localToday) + 1, 1, totalWeeks);
        // A live term always keeps at least one week left. In the last week of a 10-week term,
        // elapsed is 10 and left is 1, so a weekly budget derived from WeeksLeft never divides by
        // zero.
        int left = ended ? 0 : Math.Max(1, totalWeeks - elapsed);

        return (elapsed, left, ended);
    }
}

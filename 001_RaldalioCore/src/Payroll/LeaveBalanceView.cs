using System.Globalization;

namespace Raldalio.Core.Payroll;

/// <summary>
/// The arithmetic behind the leave page — the figures, the times and the wording a person
/// <em>sees</em>, pulled out of the page into something a test can reach.
/// <para>
/// Kept deliberately apart from Blazor: the page owns the windows it asks the engine for and the
/// rounding it shows, and everything decided here is a pure function of those answers, so each
/// decision is settled once rather than re-derived where it is drawn.
/// </para>
/// </summary>
public static class LeaveBalanceView
{
    /// <summary>How far ahead the summary looks — the next two whole months, for every leave type.</summary>
    public const int FutureMonths = 2;

    /// <summary>How many recent weeks of timesheet the summary averages.</summary>
    public const int AverageWeeks = 4;

    /// <summary>Twenty-eight days — four weeks. How far back before today a counted-to date may reach.</summary>
    public const int RunReachDays = 28;

    /// <summary>A description is kept to this length; a recorded reason is read back and must not run on.</summary>
    public const int DescriptionMax = 1000;

    /// <summary>The three leave types, in the order the balance cards are drawn.</summary>
    public static readonly IReadOnlyList<LeaveBalanceType> CardOrder =
        [LeaveBalanceType.AL4W, LeaveBalanceType.SICK, LeaveBalanceType.ALTHOL];

    /// <summary>
    /// What the balance cards and summary draw: the entitlement, the accrual, their total, and what is
    /// spendable once the portion kept back from the accrual has been set aside, all at two places.
    /// </summary>
    public sealed record Figures(double Entitled, double Accrued, double Total, double Available);

    /// <summary>
    /// The balance figures at the view's rounding, from the page's raw ones.
    /// </summary>
    public static Figures FiguresOf(double earned, double accrual, double keepBack = 2)
    {
        // Total and Available are built from these rounded figures, so the card's total always
        // equals the sum of the two figures shown beside it.
        var entitled = Math.Round(earned, 2);
        var accrued = Math.Round(accrual, 2);
        // Available keeps the whole entitlement but only the accrual above keepBack, never going
        // negative; with 3.456 entitled, 1.5 accrued and the default keepBack of 2, Total is 4.96
        // and Available 3.46.
        return new(entitled, accrued, Math.Round(entitled + accrued, 2),
            Math.Round(entitled + Math.Max(accrued - keepBack, 0), 2));
    }

    /// <summary>
    /// The four dates a balance visit asks for: the watermark's day, the day after today, the day
    /// <see cref="FutureMonths"/> months on, and that day's last second.
    /// </summary>
    public static (DateTime From, DateTime FutureFrom, DateTime FutureUntil, DateTime FutureLast) Windows(
        DateTime watermark, DateTime today)
    {
        var futureFrom = today.Date.AddDays(1);
        var futureUntil = today.Date.AddMonths(FutureMonths);
        // The last second of the day after the future window's end day; with today 10 March, the
        // window is 11 March to 10 May, and the last moment is 11 May 23:59:59.
        return (watermark.Date, futureFrom, futureUntil, futureUntil.AddDays(1).AddSeconds(-1));
    }

    /// <summary>
    /// When a balance's leave next rolls over, or <see langword="null"/> where it does not —
    /// alternative leave, or no employment start.
    /// <para>
    /// Sick leave rolls over six months past each employment anniversary, never before six months of
    /// employment. Annual leave rolls over on the employment anniversary, never before a year of
    /// employment, or on the next date the given leave year names; it is counted from the counted-to
    /// date where that lies in the past, reaching back at most <see cref="RunReachDays"/> days.
    /// </para>
    /// </summary>
    public static DateTime? RolloverDate(LeaveBalanceType type, DateTime? employmentStart, DateTime today,
        AnnualYear? year = null, DateTime? countedTo = null)
    {
        if (employmentStart is not { } start || type == LeaveBalanceType.ALTHOL) return null;
        today = today.Date;

        if (type == LeaveBalanceType.SICK)
        {
            // Six months past an anniversary, on or after today, and no earlier than six months in.
            for (var at = today.Year - 1; ; at++)
            {
                // Starting one year before today catches a sick rollover whose anniversary fell
                // last year but whose six-month mark is still ahead; for a start of 15 August and
                // today of 1 January, the candidate from last year's anniversary is 15 February.
                var candidate = Anniversary(start, at).AddMonths(6);
                // The second test keeps the first sick rollover at least six months after
                // employment starts, so a start this year never rolls over on this year's
                // anniversary plus six months if that lands before it.
                if (candidate >= today && candidate >= start.Date.AddMonths(6))
                    return candidate;
            }
        }

        // Annual leave is counted from the counted-to date only when it lies in the past, and
        // never from further back than RunReachDays before today, so a counted-to date a month
        // stale still starts the search no earlier than four weeks ago.
        var start2 = countedTo is { } ct && ct.Date < today
            ? Max(ct.Date, today.AddDays(-RunReachDays))
            : today;
        // A given leave year replaces the anniversary rule entirely for annual leave; the
        // employment start then only decides whether there is a rollover at all.
        if (year is not null) return year.NextOnOrAfter(start2);

        for (var at = start2.Year; ; at++)
        {
            var candidate = Anniversary(start, at);
            // Only anniversaries a full year or more after the start count, so the first annual
            // rollover is never the start date itself.
            if (candidate >= start2 && candidate >= start.Date.AddYears(1))
                return candidate;
        }
    }

    /// <summary>
    /// The first day of the leave year that ends at <paramref name="rollover"/>, or <see langword="null"/>
    /// where there is no rollover, no employment start, or the leave is alternative.
    /// </summary>
    public static DateTime? LeaveYearStart(LeaveBalanceType type, DateTime? employmentStart,
        DateTime? rollover, AnnualYear? year = null)
    {
        if (employmentStart is not { } start || rollover is not { } rolls || type == LeaveBalanceType.ALTHOL)
            return null;
        if (type == LeaveBalanceType.AL4W)
            return LeaveCashOutRules.LeaveYear(start, rolls.AddDays(-1), year)?.Start;

        // Sick: the last date six months past an anniversary strictly before the rollover, no earlier
        // than six months in — otherwise the employment start itself.
        var earliest = start.Date.AddMonths(6);
        // Walking back from the rollover's year finds the latest qualifying sick date first; if
        // none falls after six months in, the search ends at the start year and the employment
        // start is used.
        for (var at = rolls.Year; at >= start.Year; at--)
        {
            var anniversary = Anniversary(start, at).AddMonths(6);
            if (anniversary < rolls.Date && anniversary >= earliest)
                return anniversary;
        }
        // An employee still inside the first sick leave year has that year begin on the employment
        // start.
        return start.Date;
    }

    /// <summary>
    /// The leave spent since <paramref name="since"/> — entries not made by hand whose description starts
    /// "Spent " and whose last counted day falls on or after that day.
    /// </summary>
    public static double TakenSince(IEnumerable<LeaveLedgerEntry> history, DateTime since)
    {
        var from = since.Date;
        // Spent entries carry negative changes, so the sum is negated to give a positive amount
        // taken; entries made by hand are left out even when their description starts "Spent ".
        return Math.Round(history.Where(e => !e.ByHand && e.Description.StartsWith("Spent ", StringComparison.OrdinalIgnoreCase))
            .Where(e => LastCountedDay(e) >= from).Sum(e => -(e.EntitledChange + e.AccruedChange)), 2);
    }

    /// <summary>
    /// The last day an entry counts for — the end of its counted window where both ends are set, or the
    /// entry's own day.
    /// </summary>
    private static DateTime LastCountedDay(LeaveLedgerEntry e) =>
        e.CountedFrom is { Year: > 1900 } && e.CountedTo is { Year: > 1900 }
            ? LeaveRecalculation.LastDayOf(e) : e.At.Date;

    /// <summary>The later of two dates.</summary>
    private static DateTime Max(DateTime a, DateTime b) => a > b ? a : b;

    /// <summary>The anniversary of <paramref name="start"/> in <paramref name="year"/>, a February 29 falling in 28 February.</summary>
    private static DateTime Anniversary(DateTime start, int year) =>
        new(year, start.Month, Math.Min(start.Day, DateTime.DaysInMonth(year, start.Month)));

    /// <summary>
    /// An estimate of hours from weeks at the worker's average, rounded to what the balance row shows.
    /// </summary>
    public static double EstimatedHours(double weeks, double averageHours) => Math.Round(weeks * averageHours, 2);

    /// <summary>"3 weeks" / "1 day" — the amount and its correct unit for the type.</summary>
    public static string Amount(LeaveBalanceType type, double amount) =>
        amount.ToString("0.##", CultureInfo.InvariantCulture) + " " + UnitWord(type, amount);

    /// <summary>The unit word for the type's balance: weeks for annual leave, days for sick and alternative.</summary>
    public static string UnitWord(LeaveBalanceType type, double amount) =>
        type == LeaveBalanceType.AL4W
            ? (amount == 1 ? "week" : "weeks")
            : (amount == 1 ? "day" : "days");

    /// <summary>The unit in the type's plural form, without amounts.</summary>
    public static string Units(LeaveBalanceType type) => type == LeaveBalanceType.AL4W ? "weeks" : "days";

    /// <summary>The leave the balance is for, named on a card.</summary>
    public static string NameOf(LeaveBalanceType type) => type switch
    {
        LeaveBalanceType.AL4W => "Annual leave",
        LeaveBalanceType.SICK => "Sick leave",
        _ => "Alternative leave",
    };

    /// <summary>
    /// Why a balance adjustment won't be written, or <see langword="null"/> where it can be: a number,
    /// a movement of at least one figure, and a recorded reason of bounded length.
    /// </summary>
    public static string? AdjustmentProblem(double accruedAdjustment, double earnedAdjustment, string? description)
    {
        // NaN and infinities are turned away before the zero test, since NaN compares unequal to
        // zero and would otherwise pass as a movement.
        if (!double.IsFinite(accruedAdjustment)
            || !double.IsFinite(earnedAdjustment))
            return "Each adjustment must be a number.";
        if (accruedAdjustment == 0 && earnedAdjustment == 0)
            return "Enter an adjustment: the accrued or the entitled figure, or both.";
        if (string.IsNullOrWhiteSpace(description))
            return "Say why the balance is being adjusted. It is kept on the leave ledger.";
        // The length is checked after trimming, so surrounding whitespace does not count toward
        // DescriptionMax.
        if (description.Trim().Length > DescriptionMax)
            return $"The description is longer than {DescriptionMax} characters.";
        return null;
    }

    /// <summary>
    /// The stamp a hand adjustment leaves when the watermark is not moved — the earliest date there is.
    /// </summary>
    public static readonly DateTime ManualUpdatedTo = DateTime.MinValue;

    /// <summary>
    /// The dates for an adjustment written <paramref name="today"/>: the Monday on or before today, the
    /// watermark to record, the watermark to move to (or <see langword="null"/>), and a note where the
    /// watermark cannot be moved back because the balance is already worked out past that Monday.
    /// </summary>
    public static (DateTime Today, DateTime UpdatedTo, DateTime? ManualUpdatedTo, string? Note)
        AdjustmentDates(DateTime today, bool moveWatermark, DateTime currentWatermark)
    {
        // Adjustments are always dated to the Monday on or before today, whether or not the
        // watermark moves.
        var dateThrough = LeaveAdjustmentRules.PreviousOrSameMonday(today);
        if (!moveWatermark)
            return (dateThrough, ManualUpdatedTo, null, null);
        // A watermark already past that Monday is kept as it is, and the Monday is still recorded
        // as the adjustment's own date.
        if (currentWatermark > dateThrough)
            return (dateThrough, dateThrough, null,
                $"The balance is already worked out to {currentWatermark.ToString("ddd d MMM yyyy", NzCulture.Nz)}, "
                + $"after {dateThrough.ToString("ddd d MMM yyyy", NzCulture.Nz)}. Moving the watermark back would "
                + $"count that leave a second time; leave the box unticked.");
        return (dateThrough, dateThrough, dateThrough, null);
    }

    /// <summary>
    /// Whether a balance row is hand-stamped — no stamp at all, or one naming the same instant as its
    /// last update.
    /// </summary>
    public static bool IsByHand(DateTime lastUpdated, DateTime updatedTo) =>
        updatedTo.Year <= 1 || updatedTo == lastUpdated;
}

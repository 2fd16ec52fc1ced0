using System.Globalization;
using Raldalio.Core.Forms;
using Raldalio.Core.Roster;

namespace Raldalio.Core.Payroll;

/// <summary>
/// What an employee may cash out, and what the pay run may pay out.
///
/// Annual leave is cashed out a week at a time, up to one week of *entitled* leave in
/// each leave year. Alternative leave is cashed out a whole day at a time.
///
/// Accrued annual leave is not yet entitled, so it is not available to cash out.
///
/// The cash-out year is NOT the calendar year. It is the year between one anniversary of
/// the employee's start date and the next, unless the leave year has moved.
///
/// A working week is five days, so a day of annual leave is one fifth of a week: the
/// smallest amount that can be cashed out is 0.2 of a week, and every request is a
/// multiple of it. Alternative leave is counted in days.
/// </summary>
public static class LeaveCashOutRules
{
    public const string TypeField = "type";
    public const string WeeksField = "weeks";
    public const string DaysField = "days";

    /// <summary>The balance the employee currently holds, in the balance's own unit.</summary>
    public const string BalanceField = "bal";

    public const string Annual = "annual-leave";
    public const string Alternative = "alternative-leave";
    public const string PayStep = "payroll";

    /// <summary>The weeks of annual leave that may be cashed out in each leave year.</summary>
    public const double AnnualWeeksPerYear = 1;

    /// <summary>
    /// Annual leave is cashed out in the same units it is taken in: a week of leave is
    /// five days, so a day of it is 0.2 of a week.
    /// </summary>
    public const double WeeksStep = 0.2;

    /// <summary>True when the cash-out was approved after the file was made.</summary>
    public static bool AfterTheFile(DateTime? approvedAt, DateTime? fileMadeAt)
        => approvedAt is { } approved && fileMadeAt is { } made && approved > made;

    public static Ask AskOf(IReadOnlyDictionary<string, FormValue> answers)
    {
        // Only the first key of the type answer is used. An unknown choice gives a null type, and
        // then no amount is read.
        var type = TypeOf(answers.GetValueOrDefault(TypeField)?.Keys.FirstOrDefault());
        var amount = type is null ? null : answers.GetValueOrDefault(AmountField(type.Value))?.Number;
        return new Ask(type, amount is { } n ? (double)n : null);
    }

    /// <summary>The balance an employee may cash out, for the choice they are making.</summary>
    public static LeaveBalanceType? TypeOf(string? choice) => choice switch
    {
        Annual => LeaveBalanceType.AL4W,
        Alternative => LeaveBalanceType.ALTHOL,
        _ => null,
    };

    /// <summary>
    /// Annual leave is asked for in weeks and every other balance in days.
    /// </summary>
    public static string AmountField(LeaveBalanceType type)
        => type == LeaveBalanceType.AL4W ? WeeksField : DaysField;

    /// <summary>
    /// The span a cash-out made today counts against: one anniversary of the employee's
    /// start date up to the next, [start, next). An anniversary on a day the month does not
    /// have falls on the month's last day.
    ///
    /// <paramref name="moved"/> gives the bounds where the leave year has moved, or is null
    /// where it never moved.
    /// </summary>
    public static (DateTime Start, DateTime End)? LeaveYear(DateTime? employmentStart, DateTime today, AnnualYear? moved = null)
    {
        if (employmentStart is not { } start)
        {
            return null;
        }
        // Only the date part counts, so a time of day on today never moves it past an anniversary
        // boundary.
        today = today.Date;

        if (moved is null)
        {
            // A 29 February start falls on 28 February in a year without it, so the year stays one
            // calendar year long.
            DateTime On(int year) => new(year, start.Month, Math.Min(start.Day, DateTime.DaysInMonth(year, start.Month)));

            var previous = On(today.Year);
            // An anniversary later this calendar year means the current leave year began on last
            // year's anniversary.
            if (previous > today)
            {
                previous = On(today.Year - 1);
            }

            return (previous, On(previous.Year + 1));
        }
        else
        {
            // The year ends at the first boundary after today and starts at the last one on
            // or before it, or at the employment start where there is none.
            var today2 = today.AddDays(1);
            // Asking for the boundary on or after tomorrow gives the first one strictly after
            // today, so a boundary falling today starts the year rather than ending it.
            var previous = moved.NextOnOrAfter(today2);
            var starts = moved.LastOnOrBefore(today);

            // With no boundary yet on or before today, the year runs from the employment start
            // date.
            return ((starts ?? start.Date), previous);
        }
    }

    /// <summary>
    /// Every type other than annual leave follows the alternative leave rules.
    /// </summary>
    public static Plan PlanOf(Facts f, double? amount)
    {
        return f.Type switch
        {
            LeaveBalanceType.AL4W => AnnualPlan(f, amount),
            _ => AlternativePlan(f, amount),
        };
    }

    private static Plan AnnualPlan(Facts f, double? amount)
    {
        var lines = new List<Line>();
        var entitled = Math.Round(f.Entitled, 2);
        // Leave already asked for but not yet paid is taken off first, and the result is never
        // below zero.
        var after = Math.Round(Math.Max(entitled - f.Waiting, 0), 2);
        var drawing = amount is > 0 ? amount.Value : 0;

        // the entitled balance before the change against the balance after it.
        lines.Add(new Line($"Entitled annual leave", Weeks(entitled), drawing > 0 ? Weeks(Math.Round(entitled - f.Waiting - drawing, 2)) : null));

        lines.Add(new Line($"Accrued annual leave", Weeks(Math.Round(f.Accrued, 2)) + ", not available to cash out", null));

        if (f.Waiting > 0)
        {
            lines.Add(new Line($"Already asked to cash out, not yet paid", Weeks(f.Waiting), null));
        }

        // the leave year a cash-out made today counts against
        if (LeaveYear(f.EmploymentStart, f.Today, f.Moved) is not { } leaveYear)
        {
            return new Plan(0, lines, "Your employment start date is not recorded, so the leave year a cash-out counts against cannot be worked out. Ask payroll to add it.", null, null);
        }

        // The cash-out limit: one week in this leave year. A cash-out asked for but not yet paid
        // counts against it as well.
        var usedBefore = Math.Round(f.CashedThisYear + f.Waiting, 2);
        // Example: 0.4 weeks cashed this year and 0.2 waiting leave 1 - 0.6 = 0.4 weeks, never
        // below zero.
        var left = Math.Round(Math.Max(AnnualWeeksPerYear - usedBefore, 0), 2);
        lines.Add(new Line($"Cash-out left this leave year ({Day(leaveYear.Start)} to {Day(leaveYear.End.AddDays(-1))})", Weeks(left), drawing > 0 ? Weeks(Math.Round(Math.Max(left - drawing, 0), 2)) : null));

        // The most that may be paid is the smaller of the year's allowance and the entitled leave
        // left, rounded down to whole steps. Example: 0.7 weeks gives 0.6.
        var paid = Steps(Math.Min(left, after)); // what may be cashed out is a whole number of steps.

        var from = $"Up to {Weeks(AnnualWeeksPerYear)} of entitled annual leave in each leave year, in steps of {Number(WeeksStep)} weeks (a day of a five-day week).";
        string? problem = null;
        DateTime? next = null;
        // The year's allowance is checked first, so an employee who has used it up is told when it
        // resets, even if they also have no entitled leave.
        if (left < WeeksStep)
        {
            // The reset date is the end of the leave year, which is exclusive, so it is also the
            // first day of the next one.
            next = leaveYear.End;
            problem = $"You have cashed out {Weeks(AnnualWeeksPerYear)} of annual leave this leave year. You can cash out annual leave again from {Day(leaveYear.End)}.";
        }
        else if (paid < WeeksStep)
        {
            problem = f.Waiting > 0
                ? "Your entitled annual leave is already asked for in another cash-out, so there is none left to cash out."
                : $"You have no entitled annual leave to cash out. Accrued leave cannot be cashed out until it becomes entitled on your anniversary ({Day(leaveYear.End)}).";
        }
        else if (drawing > paid + 0.0001)
        {
            // The message says whether the year's allowance or the entitled balance is the limit
            // on the request.
            problem = drawing > left + 0.0001
                ? $"You can cash out up to {Weeks(paid)} this leave year. The next leave year starts on {Day(leaveYear.End)}."
                : $"You can cash out up to {Weeks(paid)}: that is the entitled annual leave you have.";
        }
        else if (drawing > 0 && Math.Abs(Steps(drawing) - drawing) > 0.0001)
        {
            problem = $"Annual leave is cashed out in steps of {Number(WeeksStep)} weeks (a day of a five-day week).";
        }

        return new Plan(paid, lines, problem, next, from);
    }

    // Alternative leave is counted in whole days.
    private static Plan AlternativePlan(Facts f, double? amount)
    {
        // The available alternative leave is worked out by LeaveRequestRules from the entitled and
        // accrued figures, to two places.
        var entitled = LeaveRequestRules.Available(f.Entitled, f.Accrued, 2);
        var after = Math.Round(Math.Max(entitled - f.Waiting, 0), 2);
        var drawing = amount is > 0 ? amount.Value : 0;

        var lines = new List<Line>
        {
            new($"Alternative leave", Days(entitled), drawing > 0 ? Days(Math.Round(after - drawing, 2)) : null),
        };

        if (f.Waiting > 0)
        {
            lines.Add(new Line($"Already asked to cash out, not yet paid", Days(f.Waiting), null));
        }

        // Rounds down to whole days. The small margin keeps 2.9999 from becoming 2. Example: 2.5
        // days gives 2.
        var paid = Math.Floor(after + 0.0001);
        string? problem = null;
        if (paid < 1)
        {
            // The message blames the pending cash-out only when at least a whole day was held
            // before it was taken off.
            problem = f.Waiting > 0 && entitled >= 1
                ? $"Your alternative leave is already asked for in another cash-out, so there is none left to cash out."
                : "You have no whole days of alternative leave to cash out.";
        }
        else if (drawing > paid + 0.0001)
        {
            problem = $"You can cash out up to {Days(paid)}: that is the alternative leave you have.";
        }
        else if (drawing > 0 && Math.Abs(Math.Floor(drawing + 0.0001) - drawing) > 0.0001)
        {
            problem = "Alternative leave is cashed out in whole days.";
        }

        return new Plan(paid, lines, problem, null, $"Whole days, up to the alternative leave you have.");
    }

    /// <summary>The largest whole number of steps within <paramref name="weeks"/>, to two places.</summary>
    private static double Steps(double weeks) => Math.Round(Math.Floor((weeks + 0.0001) / WeeksStep) * WeeksStep, 2);

    /// <summary>
    /// The ledger's words for a cash-out.
    /// </summary>
    public static string LedgerWords(LeaveBalanceType type, double amount, string? reference, string runLabel)
        => (type == LeaveBalanceType.AL4W ? "Annual" : "Alternative")
           + $" leave cashed out: {Amount(type, amount)}"
           + (string.IsNullOrEmpty(reference) ? "" : $" ({reference})")
           + $", pay run {runLabel}";

    public static string Amount(LeaveBalanceType type, double amount)
        => type == LeaveBalanceType.AL4W ? Weeks(amount) : Days(amount);

    public static string Name(LeaveBalanceType type)
        => type == LeaveBalanceType.AL4W ? "Annual leave" : "Alternative leave";

    /// <summary>
    /// Only exactly 1 takes the singular, so 0.2 reads "0.2 weeks".
    /// </summary>
    public static string Weeks(double w) => Number(w) + (w == 1 ? " week" : " weeks");

    public static string Days(double d) => Number(d) + (d == 1 ? " day" : " days");

    /// <summary>
    /// The invariant culture always writes a full stop as the decimal mark, with up to two places
    /// and no trailing zeros.
    /// </summary>
    static string Number(double n) => n.ToString("0.##", CultureInfo.InvariantCulture);

    // Dates are written day, month name, year
    static readonly CultureInfo Nz = NzCulture.Nz;
    static string Day(DateTime d) => d.ToString("d MMMM yyyy", Nz);

    public sealed record Ask(LeaveBalanceType? Type, double? Amount)
    {
        /// <summary>
        /// A request is only complete with a known balance type and a positive amount. A zero or
        /// missing amount leaves it incomplete.
        /// </summary>
        public bool Complete => Type is not null && Amount is > 0;
    }

    public sealed record Facts(
        LeaveBalanceType Type,
        double Entitled,
        double Accrued,
        double Waiting,
        double CashedThisYear,
        DateTime? EmploymentStart,
        DateTime Today,
        AnnualYear? Moved = null);

    public sealed record Line(string Label, string Now, string? After = null);

    /// <summary>
    /// Max is in weeks for annual leave and days for alternative leave. NextFrom is set only when
    /// the year's allowance is used up.
    /// </summary>
    public sealed record Plan(double Max, IReadOnlyList<Line> Lines, string? Problem, DateTime? NextFrom, string? Note);
}

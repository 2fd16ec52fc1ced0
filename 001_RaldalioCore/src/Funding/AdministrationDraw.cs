using System.Globalization;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>The inputs to one Administration draw calculation.</summary>
public readonly record struct AdministrationDrawInput(
    double AnnualAllocation,
    DateTime DocumentStart,
    DateTime DocumentEnd,
    DateTime EffectiveDate,
    DateTime PreviouslyProcessed,
    DateTime ProcessTo,
    DateTime Today,
    double AdminSpent,
    AdminFrequency Frequency,
    Func<DateTime, double> PercentageOn);

/// <summary>
/// What one Administration draw calculation came to: the amount to draw,
/// the number of weeks it covers, and why nothing could be drawn when
/// nothing could.
/// </summary>
public readonly record struct AdministrationDrawResult(double Amount, int Weeks, string? Skip);

/// <summary>
/// The amount to draw for one weekly or one-off Administration claim.
///
/// A one-off draw is the administration percentage of the annual
/// allocation, less what has already been spent. A weekly draw adds up
/// a block for each week being processed, and the draw that reaches the
/// last week of the document is settled to whatever of the expected
/// total is still owed.
/// </summary>
public static class AdministrationDraw
{
    public const double MinimumClaim = 1d;

    public const string AlreadyFullyClaimed = "All available administration has already been claimed";
    public const string NoWeeksToProcess = "No unclaimed weeks — the last draw reached the end of the period";
    public const string ZeroAllocation = "The service authorisation has no annual allocation";
    public const string NoPercentage = "Missing administration percentage on their funding";
    public const string NotStartedYet = "The service authorisation has not started yet";
    public const string NothingToDraw = "The draw came to nothing for this period";

    public static AdministrationDrawResult Draw(AdministrationDrawInput input)
    {
        if (input.Today.Date < input.EffectiveDate.Date)
            return new(0, 0, NotStartedYet);
        if (input.PercentageOn(input.EffectiveDate) <= 0)
            return new(0, 0, NoPercentage);
        if (input.AnnualAllocation <= 0)
            return new(0, 0, ZeroAllocation);

        // Weeks are counted up, so a part week counts whole: a document of 10 days is 2 weeks.
        var totalWeeks = Math.Ceiling((input.DocumentEnd - input.DocumentStart).TotalDays / 7);
        // Measured from the last processed date, so this is the weeks not yet drawn, including the
        // one being drawn now.
        var totalWeeksLeft = Math.Ceiling((input.DocumentEnd.Date - input.PreviouslyProcessed).TotalDays / 7);
        var weeksToProcess = Math.Ceiling((input.ProcessTo - input.PreviouslyProcessed).TotalDays / 7);
        // A process-to date before the last processed date gives a negative count, which is held
        // at zero here.
        if (weeksToProcess < 0) weeksToProcess = 0;

        var expected = ExpectedTotal(input, totalWeeks);
        // This check comes before the weeks check, so a fully claimed authorisation reports that
        // rather than having no weeks.
        if (input.AdminSpent >= expected)
            return new(0, 0, AlreadyFullyClaimed);

        if (weeksToProcess <= 0 || input.ProcessTo <= input.PreviouslyProcessed)
            return new(0, 0, NoWeeksToProcess);

        var amount = input.Frequency switch
        {
            AdminFrequency.OneOff => Math.Round(
                Administration(input, input.AnnualAllocation, input.DocumentStart) - input.AdminSpent, 2),
            AdminFrequency.Weekly => Weekly(input, totalWeeks, totalWeeksLeft, expected),
            _ => 0d,
        };
        // A zero or negative amount still reports the weeks, so the caller can see the period was
        // processed.
        if (amount <= 0)
            return new(0, (int)weeksToProcess, NothingToDraw);

        return new(amount, (int)weeksToProcess, null);
    }

    /// <summary>
    /// The weekly draw: for each week being processed, the share of the
    /// allocation for the weeks still left is taken at that week's
    /// percentage and spread over those weeks; when only one week is
    /// left, the block is whatever of the expected total is still owed.
    /// </summary>
    private static double Weekly(
        AdministrationDrawInput input, double totalWeeks, double totalWeeksLeft, double expected)
    {
        if (totalWeeks <= 0) return 0;

        double total = 0;
        foreach (var week in WeeksIn(input.PreviouslyProcessed, input.ProcessTo))
        {
            if (totalWeeksLeft <= 0) break;
            // The allocation shrinks with the weeks left: with 52 weeks in total and 13 left, a
            // quarter of the annual amount.
            var allocation = input.AnnualAllocation * (totalWeeksLeft / totalWeeks);
            // Spread over the weeks left. Rounding each block to cents leaves a small drift, which
            // the last week settles.
            var drawn = Math.Round(Administration(input, allocation, week) / totalWeeksLeft, 2);
            // The week that reaches the end of the document takes whatever of the expected total
            // is still owed, less what this run has drawn, so the drawn total lands on it exactly.
            if (totalWeeksLeft == 1)
                drawn = Math.Round(expected - input.AdminSpent - total, 2);

            total += drawn;
            // Each processed week counts down, so the next block is taken over one fewer week.
            totalWeeksLeft--;
        }

        return Math.Round(total, 2);
    }

    /// <summary>
    /// What the whole document is expected to come to: the one-off
    /// amount, or the weekly share of the allocation taken at each
    /// week's percentage from the effective date to the document's end.
    /// </summary>
    private static double ExpectedTotal(AdministrationDrawInput input, double totalWeeks)
    {
        if (input.Frequency == AdminFrequency.OneOff)
            return Math.Round(Administration(input, input.AnnualAllocation, input.DocumentStart), 2);

        if (input.Frequency != AdminFrequency.Weekly || totalWeeks <= 0)
            return 0;

        double total = 0;
        foreach (var week in WeeksIn(input.EffectiveDate, input.DocumentEnd))
        {
            // Each week gets an equal slice taken at that week's percentage, so a change of
            // percentage mid-document is reflected.
            total += Administration(input, input.AnnualAllocation / totalWeeks, week);
        }

        return Math.Round(total, 2);
    }

    private static double Administration(AdministrationDrawInput input, double amount, DateTime on)
        => Math.Round(amount * (input.PercentageOn(on) / 100), 2);

    /// <summary>
    /// The first days of the weeks, by the en-NZ calendar, that run from
    /// the week of <paramref name="start"/> to the week of
    /// <paramref name="end"/>; none when <paramref name="end"/> is not
    /// after <paramref name="start"/>.
    /// </summary>
    public static IEnumerable<DateTime> WeeksIn(DateTime start, DateTime end)
    {
        if (end <= start)
            yield break;

        // Sunday is counted as day 7, so the step back lands on the Sunday before a
        // Monday-to-Saturday start, or a week before a Sunday start.
        var startDay = start.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)start.DayOfWeek;
        var endDay = end.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)end.DayOfWeek;

        var from = start.AddDays(-startDay);
        // This goes a day past the Saturday after the end, so the loop below still reaches the
        // first day of the end's week.
        var to = end.AddDays(-endDay + 6 + 2);

        var firstDay = new CultureInfo("en-NZ").DateTimeFormat.FirstDayOfWeek;

        // The loop yields each date that falls on the culture's first weekday, giving one date for
        // each week in the span.
        for (var i = 0; i < (int)(to - from).TotalDays; i++)
            if (from.AddDays(i).DayOfWeek == firstDay)
                yield return from.AddDays(i);
    }
}

using System;
using System.Collections.Generic;

namespace Raldalio.Core.Funding;

/// <summary>A block of weeks between two dates, possibly cut short.</summary>
public sealed record CostingSpan(DateTime From, DateTime To, decimal Weeks, bool CutShort = false);
/// <summary>Everything a costing needs: the mode, the allocation, the percentages and the budget lines.</summary>
public sealed record CostingInput(
    CostingMode Mode,
    decimal AnnualAllocation,
    decimal AdminPercentage,
    decimal BufferPercentage,
    IReadOnlyList<CostingLine> Lines,
    decimal LeftOnAuthorisation = 0m,
    decimal WeeksLeft = 0m);
/// <summary>The whole costing answer, in one place — result and verdict together.</summary>
public sealed record CostingResult(
    decimal Weeks,
    decimal Administration,
    decimal Available,
    decimal ExpensesWeekly,
    decimal OneOff,
    decimal Expenses,
    decimal SupportWeekly,
    decimal Support,
    decimal HoursAWeek,
    decimal Buffer,
    decimal Spare,
    CostingVerdict Verdict,
    decimal SleepoversAWeek = 0m)
{
    /// <summary>
    /// Weekly rate of expenses plus support only; one-off costs, administration and buffer are not
    /// included, so multiplying this by Weeks need not equal Expenses plus Support.
    /// </summary>
    public decimal PlannedWeekly => ExpensesWeekly + SupportWeekly;
}

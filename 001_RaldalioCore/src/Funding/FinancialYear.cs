namespace Raldalio.Core.Funding;

using System;

/// <summary>
/// A tax year: 1 April to 31 March, named by the year it ends in (the year of 1 April 2026 to 31 March 2027 is 2027).
/// </summary>
public readonly record struct FinancialYear(int EndsIn)
{
    /// <summary>The year <paramref name="day"/> falls in. It rolls over on 1 April.</summary>
    public static FinancialYear Containing(DateTime day) => new(day.Month >= 4 ? day.Year + 1 : day.Year);

    /// <summary>The year as a code carries it: the year it ends in.</summary>
    public string Code => EndsIn.ToString("0000");
}

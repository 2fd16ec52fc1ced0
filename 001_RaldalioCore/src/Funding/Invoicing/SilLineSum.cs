using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Funding.Invoicing;

/// <summary>
/// The derived totals of a SIL line item, and whether the stored billed units reconcile with the
/// underlying shift hours.
/// <para>
/// <b><see cref="RoundedUp"/> is the shift total rounded up to a quarter hour.</b> Where weekly
/// hours are known, the allowed figure is those hours times the full weeks of the line's period,
/// and the expected billed units are the lesser of the rounded total and that allowance.
/// </para>
/// </summary>
public sealed record SilLineSum(
    decimal ShiftHours,
    decimal RoundedUp,
    decimal? WeeklyHours,
    decimal Weeks,
    decimal? Allowed,
    decimal Billed,
    decimal Banked,
    bool Reconciles)
{
    /// <summary>
    /// Evaluates the totals and invariants for one line from its period, the participant's weekly
    /// hours, its shift hours and its stored billed and banked units.
    /// </summary>
    /// <param name="weeklyHours">The participant's weekly hours, or <c>null</c> where there are none,
    /// in which case no allowance caps the billed units.</param>
    /// <param name="shiftHours">Each shift's hours; their sum is rounded to two decimals.</param>
    /// <param name="billed">The stored billed units.</param>
    /// <param name="banked">The stored banked units; <c>null</c> counts as <c>0m</c>.</param>
    public static SilLineSum Of(
        DateTime lineStart,
        DateTime lineEnd,
        float? weeklyHours,
        IEnumerable<decimal> shiftHours,
        decimal billed,
        decimal? banked)
    {
        var shifts = Math.Round(shiftHours.Sum(), 2);
        // Rounds up, never to nearest: 10.01 hours gives 40.04 quarters, ceiling 41, so 10.25.
        // Zero or no shifts give 0.
        var roundedUp = Math.Ceiling(shifts / 0.25m) * 0.25m;
        var weeks = Math.Round((decimal)SilInvoiceCalculator.CountFullWeeks(lineStart.Date, lineEnd.Date), 2);
        // The float is rounded to two decimals first so a value like 37.5f carries no binary noise
        // into the allowance.
        var weeklyHoursAmount = weeklyHours is not null ? Math.Round((decimal)weeklyHours, 2) : (decimal?)null;
        var allowed = weeklyHoursAmount is not null ? Math.Round((decimal)weeklyHoursAmount * weeks, 2) : (decimal?)null;
        // With no weekly hours the rounded total stands uncapped; otherwise 20 hours at 15 per
        // week over 1 week caps at 15.
        var maximumUnitsValue = allowed.HasValue ? Math.Min(roundedUp, (decimal)allowed) : roundedUp;
        var bankedValue = banked ?? 0m;
        // Exact decimal equality: billed units reconcile only when they equal the capped figure to
        // the cent, so 7.5 against 7.50 matches but 7.49 does not. Banked units play no part in
        // the check.
        var reconciles = maximumUnitsValue == billed;
        return new SilLineSum(shifts, roundedUp, weeklyHoursAmount, weeks, allowed, billed, bankedValue, reconciles);
    }
}

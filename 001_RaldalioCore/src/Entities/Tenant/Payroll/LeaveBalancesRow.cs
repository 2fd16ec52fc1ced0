using Raldalio.Core.Enums;
using System;

namespace Raldalio.Core.Entities.Tenant.Payroll;

/// <summary>
/// <c>simple.LeaveBalances</c> — one Holidays tally per person per type,
/// as SIMPLE left it. <paramref name="CountedTo"/> is the 0001 sentinel
/// while the tally is still open; <paramref name="CreatedAt"/> and
/// <paramref name="ModifiedAt"/> are SIMPLE's own audit columns and live
/// on the table, not in <c>Generation</c>.
/// <para>
/// <paramref name="Id"/> stays the whole key because
/// <paramref name="Entitled"/> is a mutable figure.
/// </para>
/// </summary>
public class LeaveBalancesRow
{
    /// <summary>SIMPLE's int identity; BalanceEntries.BalanceID points here.</summary>
    public int Id { get; set; }

    /// <summary>
    /// The person whose tally this is; together with Type it picks out one tally.
    /// </summary>
    public int PersonId { get; set; }

    /// <summary><see cref="HolidaysTypes"/>.</summary>
    public sbyte Type { get; set; }

    /// <summary>
    /// Stored as double, so fractional days are allowed and sums may carry rounding.
    /// </summary>
    public double Entitled { get; set; }

    /// <summary>
    /// Compare with Entitled to find what is left; no column here holds the difference.
    /// </summary>
    public double Accrued { get; set; }

    /// <summary>0001-01-01 while the tally is still open.</summary>
    public DateTime CountedTo { get; set; }

    /// <summary>
    /// Set once when the row is made; ModifiedAt and ModifiedBy stay null until the first change.
    /// </summary>
    public DateTime CreatedAt { get; set; }

    public int? CreatedBy { get; set; }

    public DateTime? ModifiedAt { get; set; }

    /// <summary>
    /// Null together with ModifiedAt on a row never changed since it was made.
    /// </summary>
    public int? ModifiedBy { get; set; }
}

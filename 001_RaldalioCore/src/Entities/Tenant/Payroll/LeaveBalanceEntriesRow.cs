using System;

namespace Raldalio.Core.Entities.Tenant.Payroll;

/// <summary>
/// <c>simple.BalanceEntries</c> — one effect handed to a tally at its
/// moment. The running figures are STORED, not computed, so
/// <paramref name="AccruedBefore"/> is what the balance read on the day
/// this effect landed — the step you must not lose.
/// <para>
/// <paramref name="CountedFrom"/>/<paramref name="CountedTo"/> are the
/// road's OWN period lock, NOT SIMPLE's
/// <c>balance_counted_*</c> columns; those were unused since 10/04/2003
/// and the import ignores them. SIMPLE stamped <c>CountedTo = At</c>; the road
/// deliberately stamps the tally's own dates instead. Real periods only
/// arrive with the reversal-driven adjustment, so the import never
/// supplies them — <c>0001-01-01</c> is the honest "no such period" and
/// a default property would lie.
/// </para>
/// <para>
/// <paramref name="ByUserId"/> is 0 for system-made, 9 for by-hand.
/// </para>
/// </summary>
public class LeaveBalanceEntriesRow
{
    /// <summary>
    /// The entry's own key; BalanceId ties it to its tally.
    /// </summary>
    public int Id { get; set; }

    /// <summary>LeaveBalances.Id.</summary>
    public int BalanceId { get; set; }

    /// <summary>When the effect landed; UTC+2.</summary>
    public DateTime At { get; set; }

    /// <summary>0001-01-01 when the effect carries no period.</summary>
    public DateTime CountedFrom { get; set; }

    /// <summary>0001-01-01 when the effect carries no period.</summary>
    public DateTime CountedTo { get; set; }

    /// <summary>
    /// The figure before this effect, so AccruedBefore + AccruedChange gives the figure after it,
    /// e.g. 4.5 + 1.5 = 6.0.
    /// </summary>
    public double AccruedBefore { get; set; }

    /// <summary>
    /// Paired with EntitledChange the same way AccruedBefore pairs with AccruedChange.
    /// </summary>
    public double EntitledBefore { get; set; }

    /// <summary>
    /// Signed; a negative value takes from the balance.
    /// </summary>
    public double AccruedChange { get; set; }

    /// <summary>
    /// Signed, like AccruedChange.
    /// </summary>
    public double EntitledChange { get; set; }

    /// <summary>VarChar(128).</summary>
    public string Description { get; set; }

    /// <summary>
    /// Tells a by-hand entry apart from a system-made one; ByUserId carries who made it.
    /// </summary>
    public bool ByHand { get; set; }

    /// <summary>
    /// Nullable, so an entry may name no user at all.
    /// </summary>
    public int? ByUserId { get; set; }
}

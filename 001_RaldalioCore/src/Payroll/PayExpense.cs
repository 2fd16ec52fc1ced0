namespace Raldalio.Core.Payroll;

/// <summary>Where a <see cref="PayExpense"/> originated -- and so where its edits
/// write back to on save. <see cref="Claim"/> is a visit's amount claim;
/// <see cref="OtherMileage"/> is a separate mileage claim row.</summary>
public enum PayExpenseSource
{
    /// <summary>
    /// Marks an expense raised on a visit; saving it writes back to that visit's claim, not to a
    /// mileage row.
    /// </summary>
    Claim,
    /// <summary>
    /// Marks an entry from its own mileage claim row, so Id refers to that row rather than to a
    /// visit claim.
    /// </summary>
    OtherMileage,
}

/// <summary>
/// A claim/expense entry reported for a claimant.
/// </summary>
/// <param name="Source">Origin -- see <see cref="PayExpenseSource"/>.</param>
/// <param name="Id">Identity of the entry at its source; the save writes back to
/// this id.</param>
/// <param name="ClaimantId">The claimant's id at the source, if any.</param>
/// <param name="Code">The claimant's worker code -- groups the entries per worker.
/// </param>
/// <param name="FirstName">The claimant's first name.</param>
/// <param name="LastName">The claimant's last name.</param>
/// <param name="Amount">The entered amount -- negative a deduction.</param>
/// <param name="Reference">Receipt / reference number, if any.</param>
public sealed record PayExpense(
    PayExpenseSource Source, int Id, int? ClaimantId, string Code,
    string FirstName, string LastName, decimal Amount, string Reference = null);

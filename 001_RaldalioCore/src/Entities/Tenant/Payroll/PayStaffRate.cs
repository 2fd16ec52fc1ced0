using System;

namespace Raldalio.Core.Entities.Tenant.Payroll;

/// <summary>
/// One rate a staff member worked at since <see cref="StartsOn"/> — kept as
/// history, never overwritten. Payroll takes the latest rate on or before a
/// shift's date.
/// </summary>
public class PayStaffRate
{
    /// <summary>
    /// The rate's own key; history rows are added, never changed.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The staff member this rate belongs to.
    /// </summary>
    public int UserId { get; set; }

    /// <summary>
    /// Decimal, unlike the double RatePhw a pay line copies it into.
    /// </summary>
    public decimal Rate { get; set; }

    /// <summary>
    /// A shift on or after this day takes this rate until a later StartsOn exists; two rows with
    /// the same day leave the choice open.
    /// </summary>
    public DateTime StartsOn { get; set; }

    /// <summary>
    /// When the rate was entered, which is not when it takes effect.
    /// </summary>
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// Nullable, so an imported rate may name no creator.
    /// </summary>
    public int? CreatedById { get; set; }

    /// <summary>
    /// This rate came from the PaySauce arrival, not a by-hand entry — the
    /// redo replaced every row where this is true and kept the rest, hand
    /// entries included. Decided with the disconnect (two bullets ago):
    /// disconnecting keeps this true on the rows already made.
    /// </summary>
    public bool FromPaySauce { get; set; }
}

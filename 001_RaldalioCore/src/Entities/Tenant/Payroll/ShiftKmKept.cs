using System;

namespace Raldalio.Core.Entities.Tenant.Payroll;

/// <summary>
/// The kilometres and the seat minutes a run was KEPT at, held for exactly
/// that run. Each run writes everything it keeps and deletes
/// EVERYTHING the previous run of the base wrote: an amended base keeps its
/// aged attendant's minutes at the staff rate as well as the fresh
/// minimum-rate pay. Whatever a run did not keep returns to the queue.
/// </summary>
public class ShiftKmKept
{
    /// <summary>
    /// The shift the kept figures belong to; WorkerId and Day narrow it further.
    /// </summary>
    public int ShiftId { get; set; }

    /// <summary>
    /// The worker the kept figures belong to.
    /// </summary>
    public int WorkerId { get; set; }

    /// <summary>
    /// The day the kept figures belong to.
    /// </summary>
    public DateTime Day { get; set; }

    /// <summary>
    /// The run that kept these figures; the next run of the same base deletes every row this run
    /// wrote.
    /// </summary>
    public int RunId { get; set; }

    /// <summary>
    /// Decimal kilometres, as the run kept them.
    /// </summary>
    public decimal Km { get; set; }

    /// <summary>0 for a seat leg. The minutes themselves produce no line of their own.</summary>
    public int TravelMinutes { get; set; }

    /// <summary>
    /// Null where the file carried no mileage.
    /// </summary>
    public decimal? Mileage { get; set; }

    // The two mileages the mileage rule adjusts between —
    // Mileage above is the FILE's field, these are the rule's. Calculated
    // Direct is the raw direct distance the calculated base holds, kept so
    // a later rule run decides from the same number its source did.
    // Approved Mileage is the figure the accounting system compares and
    // approves.
    public decimal? CalculatedMileageDirect { get; set; }

    /// <summary>
    /// Null until a figure is approved; it stays apart from CalculatedMileageDirect above.
    /// </summary>
    public decimal? ApprovedMileage { get; set; }

    /// <summary>PayrollBonus.ByClient's wire value, kept for the run that wrote it.</summary>
    public string ByClient { get; set; }

    /// <summary>
    /// When the run wrote this row.
    /// </summary>
    public DateTime KeptAt { get; set; }

    /// <summary>
    /// Nullable, so a run may name no user.
    /// </summary>
    public int? KeptById { get; set; }
}

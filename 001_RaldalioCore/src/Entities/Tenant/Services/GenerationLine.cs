namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// One claim a generation pass commits — everything the client-level
    /// detail dialog needs, copied from the period report as it stood at the moment of the
    /// commit so the dialog reads off the snapshot and no longer depends on the report query.
    /// </summary>
    public class GenerationLine
    {
        public int Id { get; set; }

        /// <summary>
        /// This is the owning pass. Its navigation is set in code, not loaded by include.
        /// </summary>
        public int GenerationPassId { get; set; }

        /// <summary>Denormalised so the dialog can find a client's lines without the report query.</summary>
        public int? ClientId { get; set; }

        public string? ClientName { get; set; }

        /// <summary>Traces the claim back to the agreement as it stood when the pass ran.</summary>
        public int? ServiceDocumentId { get; set; }

        /// <summary>
        /// Traces the claim back to the entitlement the pass filed against, so the one-off
        /// end-of-agreement bill can exclude the service time already covered without
        /// re-running the calculation. Null where the line was one-off all along.
        /// </summary>
        public int? ServiceLineId { get; set; }

        /// <summary>The claim the pass created. Null where nothing was filed.</summary>
        public int? ServiceClaimId { get; set; }

        /// <summary>The entitlement this claim filled, where it repaired one.</summary>
        public int? SourceLineId { get; set; }

        /// <summary>Claims filed for the opening portion — 0, 1, or 2.</summary>
        public int? ClaimsCreated { get; set; }

        /// <summary>The corridor [Start, End), half-open.</summary>
        public DateTime? LineStart { get; set; }

        /// <summary>
        /// This end is exclusive. A corridor from Monday to the next Monday therefore covers seven
        /// days.
        /// </summary>
        public DateTime? LineEnd { get; set; }

        /// <summary>
        /// This is the corridor length in weeks, snapshotted from the report.
        /// </summary>
        public decimal? Weeks { get; set; }

        /// <summary>Net of GST, in dollars.</summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Per-category support/sleepover/coordination cost for the corridor — the same
        /// breakdown the period report carries, snapshotted here so the "Service time run"
        /// detail dialog can render per-category sections straight off the generation line
        /// without re-running the report. Warrants and GST are excluded from this
        /// breakdown by definition.
        /// </summary>
        public decimal? DirectSupportHours { get; set; }

        public decimal? DirectSupportCost { get; set; }

        public decimal? SleepoverHours { get; set; }

        public decimal? SleepoverCost { get; set; }

        public decimal? CoordinationHours { get; set; }

        public decimal? CoordinationCost { get; set; }

        public decimal? PublicHolidayHours { get; set; }

        public decimal? PublicHolidayCost { get; set; }

        public decimal? MileageKm { get; set; }

        public decimal? MileageCost { get; set; }

        public decimal? ConsumablesCost { get; set; }

        public decimal? AdminPercentage { get; set; }

        /// <summary>
        /// This is the weekly rate the corridor was costed at, copied from the report.
        /// </summary>
        public decimal? WeeklyAmount { get; set; }

        public string? ServiceTypeName { get; set; }

        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Navigation maintained in code, never from an include (TENANT FK-TRAP).
        /// </summary>
        public virtual GenerationPass? Pass { get; set; }
    }
}

using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// One recorded pass of the service-funding run — a weekly sweep that files a
    /// service-time claim for every proven entitlement not already covered, or the one-shot
    /// opening claim that starts a new agreement. Kept separate from
    /// <see cref="ServiceClaim"/> for the same reason the calculation keeps its own model:
    /// this is a pass of the run, not a unit of funding in its own right.
    /// </summary>
    public class GenerationPass
    {
        public int Id { get; set; }

        /// <summary>Opaque token — never the integer.</summary>
        public string Reference { get; set; } = string.Empty;

        /// <summary>
        /// This tells a weekly sweep apart from a one-shot opening claim.
        /// </summary>
        public GenerationKind Kind { get; set; }

        /// <summary>
        /// First day the pass covered, midnight — stamped from the pass-through
        /// criteria, so it's the edge a watermark accepts next.
        /// </summary>
        public DateTime PeriodStart { get; set; }

        /// <summary>Last day the pass covered, midnight.</summary>
        public DateTime PeriodEnd { get; set; }

        /// <summary>How many claims the pass filed.</summary>
        public int ClaimCount { get; set; }

        /// <summary>
        /// How many entitlements the pass left out, stored once on the header rather than
        /// carried on every claim beside it.
        /// </summary>
        public int? SkippedCount { get; set; }

        /// <summary>Money generated (never in Units).</summary>
        public decimal Total { get; set; }

        /// <summary>
        /// This is when the pass was committed, which can differ from when the row was created.
        /// </summary>
        public DateTime CommittedAt { get; set; }

        public int? CommittedBy { get; set; }

        /// <summary>
        /// Whether committing this pass advanced the LastServiceFunding watermark.
        /// False for a pass that was entirely a repair or a one-off end-of-agreement
        /// bill — it must neither push the watermark back nor pull it forward.
        /// </summary>
        public bool WatermarkRolled { get; set; } = true;

        /// <summary>Which funding report this pass was run from.</summary>
        public int? SourceReportId { get; set; }

        /// <summary>
        /// The snapshot of what every agreement contributed to this pass.
        /// Navigation maintained in code, never from an include (TENANT FK-TRAP).
        /// </summary>
        public virtual ICollection<GenerationSkip> Skips { get; set; } = [];

        /// <summary>The claims the pass filed. Navigation loaded in code.</summary>
        public virtual ICollection<GenerationLine> Lines { get; set; } = [];

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        /// <summary>
        /// A pass is soft-deleted like the other records, so watermark reads should leave deleted
        /// passes out.
        /// </summary>
        public bool IsDeleted { get; set; }

        public DateTime? DeletedAt { get; set; }

        public int? DeletedBy { get; set; }
    }
}

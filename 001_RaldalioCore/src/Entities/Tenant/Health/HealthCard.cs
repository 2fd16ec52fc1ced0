/*
 * Records a person's health card, keyed by UserRefId, with its category, source and audit stamps.
 * The disabilities on the card are HealthCardDisability rows, and each of those links one card to
 * one HealthDisability finding.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Health
{
    public class HealthCard
    {
        public int Id { get; set; }

        public int UserRefId { get; set; }

        public DisabilityCategory? CategoryId { get; set; }

        public bool IsPrimary { get; set; }

        // Sparse: null = not recorded.
        public HealthRecordSource? Source { get; set; }
        public DateTime? SourceDate { get; set; }
        public string? Notes { get; set; }

        public DateTime? CreatedAt { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public Guid? ModifiedBy { get; set; }

        /// <summary>
        /// Starts as an empty list, so disabilities can be added to a new card without a null
        /// check.
        /// </summary>
        public virtual ICollection<HealthCardDisability> Disabilities { get; set; } = new List<HealthCardDisability>();
    }

    public class HealthCardDisability
    {
        public int Id { get; set; }
        /// <summary>
        /// CardId is the owning card's key, and Card is the navigation to that same card.
        /// </summary>
        public int CardId { get; set; }
        public virtual HealthCard? Card { get; set; }

        // -> HealthDisability.Id of the finding picked.
        public int DisabilityId { get; set; }
        public virtual HealthDisability? Disability { get; set; }

        // This condition's own severity.
        public int? Severity { get; set; }
        /// <summary>
        /// Nullable like Severity, so a condition need not record a side.
        /// </summary>
        public AffectedSide? AffectedSide { get; set; }
        public bool IsMain { get; set; }
        public string? Notes { get; set; }
        public DateTime? CreatedAt { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public Guid? ModifiedBy { get; set; }
    }
}

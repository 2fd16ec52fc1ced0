/*
 * A self-nesting tree of disability findings: each row points to its parent through ParentId, and
 * Children holds the rows below it. Each row also carries a severity scale and whether a side can
 * be recorded.
 */
using Raldalio.Core.Enums;
using Raldalio.Core.Interfaces;

namespace Raldalio.Core.Entities.Tenant.Health
{
    public class HealthDisability : IArchivableReferenceData
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }

        // Null = top-level; else this row's immediate parent.
        public int? ParentId { get; set; }
        public virtual HealthDisability? Parent { get; set; }

        public HealthSeverityScale SeverityScale { get; set; }
        public bool SupportsLaterality { get; set; }

        // The legacy disability id this row was migrated from.
        public int? LegacyDisabilityId { get; set; }

        public bool IsDeprecated { get; set; }
        public int DisplayOrder { get; set; }

        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Starts empty, so a leaf row has an empty list rather than null.
        /// </summary>
        public virtual ICollection<HealthDisability> Children { get; set; } = new List<HealthDisability>();
    }
}

using Raldalio.Core.Interfaces;

namespace Raldalio.Core.Entities.Tenant.Health
{
    /// <summary>
    /// The self-referencing condition tree the health pages pick from.
    /// </summary>
    public class HealthCondition : IArchivableReferenceData
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }

        // Null = a top-level entry, else the entry it nests under.
        public int? ParentId { get; set; }
        public virtual HealthCondition? Parent { get; set; }

        /// <summary>
        /// The legacy id this row was migrated from, where there is one.
        /// </summary>
        public int? LegacyDisabilityId { get; set; }

        /// <summary>
        /// Kept for old records but apart from IsActive.
        /// </summary>
        public bool IsDeprecated { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsActive { get; set; } = true;
        /// <summary>
        /// Inverse of Parent. ParentId defines the tree.
        /// </summary>
        public virtual ICollection<HealthCondition> Children { get; set; } = new List<HealthCondition>();
    }
}

using Raldalio.Core.Enums;
using Raldalio.Core.Interfaces;

namespace Raldalio.Core.Entities.Tenant.Health
{
    public class HealthMentalCondition : IArchivableReferenceData
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        /// <summary>
        /// Fixed on the entry itself, whatever its position in the tree.
        /// </summary>
        public MentalHealthGroup Group { get; set; }

        // Null = a top-level entry, else the entry it nests under.
        public int? ParentId { get; set; }
        public virtual HealthMentalCondition? Parent { get; set; }

        // The legacy disability id this row was migrated from.
        public int? LegacyDisabilityId { get; set; }
        /// <summary>
        /// Marks an entry that is no longer current. It stays so existing rows still resolve.
        /// </summary>
        public bool IsDeprecated { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsActive { get; set; } = true;
        public virtual ICollection<HealthMentalCondition> Children { get; set; } = new List<HealthMentalCondition>();
    }
}

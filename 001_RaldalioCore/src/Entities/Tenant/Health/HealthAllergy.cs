/*
 * A pick-list of allergies, grouped by Category and ordered by DisplayOrder; a new row starts
 * active because IsActive defaults to true.
 */
using Raldalio.Core.Enums;
using Raldalio.Core.Interfaces;

namespace Raldalio.Core.Entities.Tenant.Health
{
    public class HealthAllergy : IArchivableReferenceData
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public AllergyCategory Category { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsActive { get; set; } = true;
    }
}

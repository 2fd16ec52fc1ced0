/*
 * Links a person, by UserRefId, to one disability from the lookup table, and Card says which card
 * it sits on.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Health
{
    public class UserHealthEntry
    {
        public int Id { get; set; }

        // Found by UserRefId alone; there is no link to UserHealth.Id.
        public int UserRefId { get; set; }

        public int DisabilityRefId { get; set; }
        /// <summary>
        /// Declared nullable, while DisabilityRefId itself is required.
        /// </summary>
        public virtual Lookups.Disability? Disability { get; set; }

        public HealthEntryCard Card { get; set; }

        public DateTime? CreatedAt { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public Guid? ModifiedBy { get; set; }
    }
}

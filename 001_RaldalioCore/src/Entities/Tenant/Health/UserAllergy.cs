using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Health
{
    public class UserAllergy
    {
        public int Id { get; set; }
        public int UserRefId { get; set; }

        // FK -> HealthAllergy.Id of the pick-list entry, or null when the allergen isn't on the list.
        public int? AllergyId { get; set; }
        public virtual HealthAllergy? Allergy { get; set; }

        // When the list has no matching entry.
        public string? OtherAllergen { get; set; }

        /// <summary>
        /// No default, so severity is always stated.
        /// </summary>
        public AllergySeverity Severity { get; set; }

        /// <summary>
        /// Active by default.
        /// </summary>
        public AllergyStatus Status { get; set; } = AllergyStatus.Active;
        /// <summary>
        /// When true, EmergencyMedDetail says what is carried.
        /// </summary>
        public bool CarriesEmergencyMed { get; set; }
        public string? EmergencyMedDetail { get; set; }
        /// <summary>
        /// Free text, not a user id.
        /// </summary>
        public string? VerifiedBy { get; set; }
        public DateTime? VerifiedDate { get; set; }
        public HealthRecordSource? Source { get; set; }
        public DateTime? SourceDate { get; set; }

        public string? Notes { get; set; }
        public DateTime? CreatedAt { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public Guid? ModifiedBy { get; set; }
    }
}

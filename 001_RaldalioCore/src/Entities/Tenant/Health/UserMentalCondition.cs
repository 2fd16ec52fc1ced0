/*
 * Links a person, by UserRefId, to one HealthMentalCondition, with its status, where the record
 * came from and audit stamps. A new row starts with Status Active.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Health
{
    public class UserMentalCondition
    {
        public int Id { get; set; }
        public int UserRefId { get; set; }
        public int ConditionId { get; set; }
        public virtual HealthMentalCondition? Condition { get; set; }
        public MentalHealthStatus Status { get; set; } = MentalHealthStatus.Active;
        /// <summary>
        /// Source and SourceDate are both nullable, so either can be left unrecorded.
        /// </summary>
        public HealthRecordSource? Source { get; set; }
        public DateTime? SourceDate { get; set; }
        public string? Notes { get; set; }
        public DateTime? CreatedAt { get; set; }
        public Guid? CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public Guid? ModifiedBy { get; set; }
    }
}

/*
 * Holds one user's leave allowance in hours for one year; a new instance defaults to 160 annual,
 * 80 sick, 24 bereavement and 0 birthday hours, and it also carries creator and modifier audit
 * fields.
 */
using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core.Entities.Tenant.Scheduling
{
    public class StaffLeaveEntitlement
    {
        public int Id { get; set; }

        public int UserId { get; set; }
        public virtual User User { get; set; }

        public int Year { get; set; }

        public decimal AnnualLeaveHours { get; set; } = 160m;
        public decimal SickLeaveHours { get; set; } = 80m;
        public decimal BereavementLeaveHours { get; set; } = 24m;
        public decimal BirthdayLeaveHours { get; set; } = 0m;

        public DateTime CreatedAt { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public Guid? ModifiedBy { get; set; }
    }
}

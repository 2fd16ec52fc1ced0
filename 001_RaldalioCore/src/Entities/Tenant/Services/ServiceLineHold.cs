/*
 * A pause on a service line, recording who created it and, once lifted, who resumed it and when;
 * it counts as active until ResumedDate is set, whatever its StartDate or EndDate.
 */
using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core.Entities.Tenant.Services
{
    public class ServiceLineHold
    {
        public int Id { get; set; }
        public int ServiceLineId { get; set; }
        public virtual ServiceLine ServiceLine { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Notes { get; set; }

        public int CreatedById { get; set; }
        public virtual User CreatedBy { get; set; }
        /// <summary>
        /// Set from local DateTime.Now at construction; ServiceLine.GetActiveHold orders by it to
        /// pick the newest open hold.
        /// </summary>
        public DateTime CreatedDate { get; set; } = DateTime.Now;

        public int? ResumedById { get; set; }
        public virtual User ResumedBy { get; set; }
        public DateTime? ResumedDate { get; set; }

        public bool IsActive => !ResumedDate.HasValue;
        /// <summary>
        /// The default DateTime.MinValue means no end date was given.
        /// </summary>
        public bool HasEndDate => EndDate > DateTime.MinValue;
    }
}

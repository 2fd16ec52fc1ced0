/*
 * Holds one planned purchase under a service line: a named amount with a category and frequency,
 * optionally tied to a plan review and a life domain, and active by default.
 */
using Raldalio.Core.Entities.Tenant.Plan;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    public class PlannedPurchase
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public int ServiceLineId { get; set; }
        public virtual ServiceLine? ServiceLine { get; set; }
        /// <summary>
        /// Nullable, so a purchase can stand without any plan review behind it.
        /// </summary>
        public int? PlanReviewId { get; set; }
        public int? LifeDomainId { get; set; }
        public virtual PlanLifeDomain? LifeDomain { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public PurchaseCategory Category { get; set; }
        public decimal Amount { get; set; }
        public PurchaseFrequency Frequency { get; set; }
        /// <summary>
        /// New purchases start active until something clears the flag.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public DateTime DateCreated { get; set; }
        public DateTime DateModified { get; set; }
    }
}

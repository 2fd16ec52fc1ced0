/*
 * Holds one service claim's per-category hours and costs: direct support, sleepover, coordination,
 * public holiday, mileage and consumables, plus weekly amount, admin percentage and weeks.
 */
namespace Raldalio.Core.Entities.Tenant.Services
{
    public class ServiceClaimBreakdown
    {
        public int ServiceClaimId { get; set; }
        /// <summary>
        /// These are non-nullable doubles, while GenerationLine snapshots the same categories as
        /// nullable decimals, so copying between them needs conversion.
        /// </summary>
        public double SleepoverHours { get; set; }
        public double SleepoverCost { get; set; }
        public double DirectSupportHours { get; set; }
        public double DirectSupportCost { get; set; }
        public double Mileage { get; set; }
        public double MileageCost { get; set; }
        public double ConsumablesCost { get; set; }
        public double CoordinationHours { get; set; }
        public double CoordinationCost { get; set; }
        public double PublicHolidayHours { get; set; }
        public double PublicHolidayCost { get; set; }
        public double WeeklyAmount { get; set; }
        public double AdminPercentage { get; set; }
        public double Weeks { get; set; }
    }
}

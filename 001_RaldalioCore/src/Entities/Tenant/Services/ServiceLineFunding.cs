/*
 * Holds the bank details, funding type, purchased services, rates and admin percentage settings
 * for one service line, identified by ServiceLineId, with no Id of its own.
 * EffectiveAdminPercentage asks DatedAdminPercentage for the dated row in force on a date and
 * falls back to the flat AdminPercentage when none has started yet. Rates are stored as float and
 * dated percentages as double, and both are converted to decimal on the way out.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    public class ServiceLineFunding
    {
        public int ServiceLineId { get; set; }
        public virtual ServiceLine ServiceLine { get; set; }

        public string BankAccount { get; set; }
        public string BankAccountName { get; set; }
        public string Particulars { get; set; }
        public string Code { get; set; }
        public string Reference { get; set; }

        public BulkFundingType BulkFundingType { get; set; }
        public ServicePurchase PurchasedServices { get; set; }
        public int SupportAllocationType { get; set; }
        public int AdminAllocationType { get; set; }

        public float DirectSupportRate { get; set; }
        public float SleepoverRate { get; set; }
        public float PublicHolidayRate { get; set; }
        public float PublicHolidaySleepoverRate { get; set; }
        public float MileageRate { get; set; }
        public float MaxMileageRate { get; set; }
        public float ConsumablesRate { get; set; }
        public float CoordinationRate { get; set; }
        public float CoordinationIncluded { get; set; }
        public float SetupFee { get; set; }
        public DateTime? SetupFeeNotDueAt { get; set; }
        public int? SetupFeeNotDueBy { get; set; }
        public string SetupFeeNotDueNote { get; set; }
        public float Accrual { get; set; }

        /// <summary>
        /// Used only when no dated row in AdminPercentages has started by the requested date.
        /// </summary>
        public float AdminPercentage { get; set; }

        public virtual ICollection<ServiceLineFundingAdminPercentage> AdminPercentages { get; set; } = new List<ServiceLineFundingAdminPercentage>();

        public string Notes { get; set; }

        public string ServicesPurchased { get; set; }
        
        /// <summary>
        /// Returns the effective admin percentage for a given date.
        /// Uses dated percentages if available, otherwise falls back to the current AdminPercentage.
        /// </summary>
        public decimal EffectiveAdminPercentage(DateTime onDate)
        {
            var dated = DatedAdminPercentage(onDate);
            // Explicit float-to-decimal conversion; e.g. no dated rows and AdminPercentage 12.5
            // give 12.5m.
            return dated ?? (decimal)AdminPercentage;
        }

        /// <summary>
        /// Returns the dated admin percentage for a specific date, or null if no dated percentage applies.
        /// </summary>
        public decimal? DatedAdminPercentage(DateTime onDate)
        {
            // Picks the latest StartDate on or before the date and never checks EndDate, so a row
            // stays in force until a later one starts; with rows starting at T1 (10) and T2 (12),
            // a date between them gives 10, after T2 gives 12, and before T1 gives null. Rows with
            // the same start are decided by the higher Id.
            var pp = AdminPercentages
                .Where(p => p.StartDate.Date <= onDate.Date)
                .OrderByDescending(p => p.StartDate)
                .ThenByDescending(p => p.Id)
                .FirstOrDefault();
            // Converts the stored double to decimal.
            return pp != null ? (decimal)pp.Percentage : null;
        }
    }
}

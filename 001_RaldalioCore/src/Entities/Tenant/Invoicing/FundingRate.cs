/*
 * A rate a funder pays for a service type over an effective date range, optionally narrowed by
 * region, band and support class. It has a unit defaulting to Day, an optional unit code,
 * withdrawal details, a byte Source defaulting to 1 and audit fields.
 */
using System;
using Raldalio.Core.Funding;

namespace Raldalio.Core.Entities.Tenant.Invoicing
{
    public class FundingRate
    {
        public int Id { get; set; }

        public int FunderId { get; set; }

        public int ServiceTypeId { get; set; }

        public int? FunderRegionId { get; set; }

        public byte? Band { get; set; }

        public FunderSupportClass? SupportClass { get; set; }

        public decimal Rate { get; set; }

        public FunderRateUnit Unit { get; set; } = FunderRateUnit.Day;

        public string UnitCode { get; set; }

        public DateTime EffectiveFrom { get; set; }

        /// <summary>
        /// Nullable, so a rate can be left open-ended.
        /// </summary>
        public DateTime? EffectiveTo { get; set; }

        public string ChangeReason { get; set; }

        public DateTime? WithdrawnAt { get; set; }

        public int? WithdrawnBy { get; set; }

        public string WithdrawReason { get; set; }

        /// <summary>
        /// A non-nullable int beside the nullable withdrawal fields, so it holds 0 until assigned.
        /// </summary>
        public int WithdrawnKey { get; set; }

        public byte Source { get; set; } = 1;

        public string LegacyKey { get; set; }

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? ModifiedAt { get; set; }

        public int? ModifiedBy { get; set; }
    }
}

/*
 * Links a place to one of a funder's regions through FunderId, PlaceId and FunderRegionId. It has
 * the same byte Source default of 1, legacy key, and soft-delete and audit fields as the other
 * funding rows.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Invoicing
{
    public class FundingPlaceRegion
    {
        public int Id { get; set; }

        public int FunderId { get; set; }

        public int PlaceId { get; set; }

        public int FunderRegionId { get; set; }

        public byte Source { get; set; } = 1;

        public string LegacyKey { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime? DeletedAt { get; set; }

        public int? DeletedBy { get; set; }

        public string DeleteReason { get; set; }

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        public DateTime? ModifiedAt { get; set; }

        public int? ModifiedBy { get; set; }
    }
}

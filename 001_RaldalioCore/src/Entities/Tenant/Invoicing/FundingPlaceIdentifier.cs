/*
 * Associates a funder with a place through an identifier string. It also carries a byte Source
 * defaulting to 1, a legacy key, and soft-delete and audit fields.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Invoicing
{
    public class FundingPlaceIdentifier
    {
        public int Id { get; set; }

        public int FunderId { get; set; }

        public int PlaceId { get; set; }

        /// <summary>
        /// Defaults to an empty string, so a new instance has a non-null Identifier.
        /// </summary>
        public string Identifier { get; set; } = "";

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

/*
 * A named region of a funder. It has an optional identifier, default and active flags, a sort
 * order, a byte Source defaulting to 1, a legacy value and key, and soft-delete and audit fields.
 */
using Raldalio.Core.Funding;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Raldalio.Core.Entities.Tenant.Invoicing
{
    public class FundingFunderRegion
    {
        public int Id { get; set; }

        public int FunderId { get; set; }

        public string Name { get; set; } = "";

        public string Identifier { get; set; }

        public bool IsDefault { get; set; }

        public int SortOrder { get; set; }

        public bool IsActive { get; set; } = true;

        /// <summary>
        /// A raw byte defaulting to 1, not the RecordProvenance enum used by the house entities.
        /// </summary>
        public byte Source { get; set; } = 1;

        public int? LegacyValue { get; set; }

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

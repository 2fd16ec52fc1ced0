using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Taxis
{
    /// <summary>
    /// One client-company account - the company side of a client's
    /// ClientTaxis page. Separate from TaxiCompany and TaxiInformation
    /// because one client can be registered against several companies,
    /// each with its own reference/account number and its own
    /// booked-out / to-be-returned vouchers.
    /// </summary>
    public class TaxiAccount
    {
        public int Id { get; set; }

        public int UserId { get; set; }

        public int TaxiCompanyId { get; set; }
        public TaxiCompany? Company { get; set; }

        [MaxLength(100)]
        public string? Reference { get; set; }

        [MaxLength(100)]
        public string? AccountNumber { get; set; }

        [MaxLength(1000)]
        public string? Note { get; set; }

        /// <summary>
        /// How much the client is allowed to spend against this account.
        /// </summary>
        [Range(typeof(decimal), "0.01", "999999.99")]
        public decimal? Budget { get; set; }

        public bool IsActive { get; set; } = true;

        /// <summary>
        /// ArchivedAt and ArchivedById record who archived the account and when, next to IsActive.
        /// </summary>
        public DateTime? ArchivedAt { get; set; }
        public int? ArchivedById { get; set; }

        public DateTime? CreatedAt { get; set; }
        public int? CreatedById { get; set; }
        public DateTime? ModifiedAt { get; set; }
        public int? ModifiedById { get; set; }

        /// <summary>
        /// Starts as an empty list, so it is never null when read.
        /// </summary>
        public List<TaxiVoucherCard> Cards { get; set; } = new();
    }

    /// <summary>
    /// One voucher card - booked out to the client, or to be returned.
    /// </summary>
    public class TaxiVoucherCard
    {
        public int Id { get; set; }

        /// <summary>
        /// Cards point at TaxiInformationId, not at TaxiAccount.Id.
        /// </summary>
        public int TaxiInformationId { get; set; }

        [Required]
        [MaxLength(50)]
        public string CardNumber { get; set; } = string.Empty;

        public TaxiVoucherCardState State { get; set; }

        /// <summary>
        /// Drives auto-sorting of the to-be-returned list so new returns land
        /// at the top. Null falls back to <c>ModifiedAt ?? CreatedAt</c>.
        /// </summary>
        public DateTime? StateDate { get; set; }

        /// <summary>
        /// The manual order used when sorting does not go by date.
        /// </summary>
        public int SortOrder { get; set; }
    }
}

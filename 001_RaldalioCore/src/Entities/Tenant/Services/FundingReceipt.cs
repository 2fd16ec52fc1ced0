using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// A dated record of funds the fund-holder actually received. Exactly one of the two
    /// shapes it comes in: tied to a claim (<see cref="ServiceClaimId"/> set), or simply
    /// entered and filed under the service agreement (<see cref="ServiceClaimId"/> null).
    /// Declared arrival rows sit beside these; they are a different record and nothing here
    /// reaches into them.
    /// </summary>
    public class FundingReceipt
    {
        /// <summary>
        /// The integer stays internal, and Reference is what gets exposed.
        /// </summary>
        public int Id { get; set; }

        /// <summary>Opaque token — never the integer.</summary>
        public string Reference { get; set; } = string.Empty;

        /// <summary>The agreement's service document. Required.</summary>
        public int ServiceDocumentId { get; set; }

        /// <summary>The client this funding belongs to.</summary>
        public int ClientId { get; set; }

        /// <summary>
        /// The claim this funding arrived against. Null where funding was entered directly
        /// against the agreement rather than against a claim.
        /// </summary>
        public int? ServiceClaimId { get; set; }

        /// <summary>
        /// Money received is counted by this date, not by CreatedAt, which records when the row was
        /// entered.
        /// </summary>
        public DateTime ReceiptDate { get; set; }

        /// <summary>Dollars and cents, not units.</summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// This records how the funds came in and sits independent of the claim link.
        /// </summary>
        public FundsArrivalMethod HowItArrived { get; set; }

        /// <summary>
        /// Who actually held (or re-assigned) the service agreement when this funding
        /// arrived — the fund-holder as known at the time, not necessarily the one on the
        /// record today.
        /// </summary>
        public int? PaidByPaymentInfoId { get; set; }

        /// <summary>
        /// Optional free text when the paying body is unknown or was never one of the saved
        /// fund-holders.
        /// </summary>
        public string? PaidByName { get; set; }

        /// <summary>
        /// The bank reference as printed on the money itself; optional, but recorded where
        /// the remittance arrives.
        /// </summary>
        public string? BankReference { get; set; }

        /// <summary>
        /// Why the money arrived — the bank narrative, exactly as the money itself shows it.
        /// Optional; empty where only an amount and a date were recorded.
        /// </summary>
        public string Reason { get; set; } = string.Empty;

        /// <summary>
        /// These audit fields are stamped when the receipt is entered.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }

        /// <summary>
        /// A receipt is soft-deleted. Totals of received money have to leave out rows where this is
        /// true.
        /// </summary>
        public bool IsDeleted { get; set; }

        public DateTime? DeletedAt { get; set; }

        /// <summary>
        /// This is null until the row is deleted.
        /// </summary>
        public int? DeletedBy { get; set; }
    }
}

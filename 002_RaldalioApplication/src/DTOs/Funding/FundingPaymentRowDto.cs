using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Funding;

/// <summary>
/// One payment on Normal Payments — everything the grid shows, already resolved
/// to text and to the caller's permissions.
/// </summary>
public class FundingPaymentRowDto
{
    public int Id { get; set; }
    public int ServiceClientId { get; set; }
    public int ContractorId { get; set; }

    public string ClientName { get; set; } = string.Empty;

    /// <summary>
    /// The client's service codes.
    /// </summary>
    public string? ClientServiceCodes { get; set; }
    public string PayeeName { get; set; } = string.Empty;
    public string? PayeeCompanyName { get; set; }
    public bool PayeeIsOrganisation { get; set; }

    public bool IsSelfReimbursement { get; set; }
    public string? Description { get; set; }

    public PaymentInformationType Type { get; set; }
    public string TypeDisplay { get; set; } = string.Empty;

    public FundingPurpose Purpose { get; set; }
    public string PurposeDisplay { get; set; } = string.Empty;

    /// <summary>
    /// Rate and RateDisplay are set separately, so the display can drift from the number if only
    /// one is updated.
    /// </summary>
    public decimal Rate { get; set; }
    public string RateDisplay { get; set; } = string.Empty;

    public Frequency Frequency { get; set; }
    public string FrequencyDisplay { get; set; } = string.Empty;

    public bool PayDirect { get; set; }
    public bool GstRegistered { get; set; }

    public string? BankAccount { get; set; }
    public string? BankAccountName { get; set; }
    public string? Particulars { get; set; }
    public string? Code { get; set; }
    public string? Reference { get; set; }

    public bool PayIrd { get; set; }
    /// <summary>
    /// A percentage, read alongside PayIrd.
    /// </summary>
    public decimal IrdPercentage { get; set; }
    public string? IrdCode { get; set; }
    public string? IrdParticulars { get; set; }

    public bool IsArchived { get; set; }
    public DateTime DateCreated { get; set; }

    /// <summary>Null on pay modes that don't carry a payee kind.</summary>
    public PayeeKind? PayeeKind { get; set; }
    public string PayeeKindDisplay { get; set; } = string.Empty;

    // Submission and approval.
    public string? SubmittedByName { get; set; }
    public DateTime? SubmittedOn { get; set; }
    public string? SubmitNote { get; set; }
    public string? ApprovedByName { get; set; }
    public DateTime? ApprovedOn { get; set; }

    public ClaimReviewRule ReviewRule { get; set; }
    public string ReviewRuleDisplay { get; set; } = string.Empty;
    /// <summary>
    /// Null means no limit is set, as far as this shape shows. It is read together with ReviewRule
    /// and ReviewPeriod.
    /// </summary>
    public decimal? ReviewLimit { get; set; }
    public ClaimReviewPeriod? ReviewPeriod { get; set; }
    public InvoiceAddressee InvoiceAddressee { get; set; }

    // Return at the gate.
    public string? ReturnReason { get; set; }
    public string? ReturnedByName { get; set; }
    public DateTime? ReturnedOn { get; set; }
    public bool WasReturnedBefore { get; set; }

    // Finance's minutes: one fact each, set once.
    public string? PhoneConfirmedByName { get; set; }
    public DateTime? PhoneConfirmedOn { get; set; }
    public DateTime? FinanceSentOn { get; set; }
    public string? FinanceSentByName { get; set; }

    // Stamped at the phone confirmation.
    public GstTreatment GstTreatment { get; set; }
    public DateTime? GstEffectiveFrom { get; set; }
    public string? GstConfirmedByName { get; set; }
    public DateTime? GstConfirmedOn { get; set; }

    /// <summary>False when the payment's team boundary means this user can't see it.</summary>
    public bool ReviewReaches { get; set; } = true;

    /// <summary>
    /// The default is Approved and the display text below defaults to "Approved". A mapper that
    /// sets the status must set the display as well, or the two disagree.
    /// </summary>
    public PaymentReviewStatus ReviewStatus { get; set; } = PaymentReviewStatus.Approved;
    public string ReviewStatusDisplay { get; set; } = "Approved";

    /// <summary>
    /// The gate clock. Null once approved, returned, or when there was never a
    /// review.
    /// </summary>
    public DateTime? WaitingSince { get; set; }

    public bool ProofOfPaymentRequired { get; set; }

    /// <summary>The checks asserted on the payee's behalf.</summary>
    public string? ChecksAsserted { get; set; }

    public FundingPayeeRecordDto? PayeeRecord { get; set; }
    public string WhyWaiting { get; set; } = string.Empty;

    public int[] TeamIds { get; set; } = Array.Empty<int>();
}

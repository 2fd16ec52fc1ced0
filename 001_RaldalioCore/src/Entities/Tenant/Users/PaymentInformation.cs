/*
 * Holds one set of payment details made on behalf of a service client: the payee, the bank account
 * and statement fields, the rate and frequency, any IRD deduction, the GST treatment and the
 * review trail from submission through approval, return and sending to finance. Apart from the
 * IsSelfReimbursement check, the class holds data only and enforces no rules among its fields.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// How a payee is paid on behalf of a service client: the account, the rate,
/// any IRD deduction, and where the details stand in review.
/// </summary>
public class PaymentInformation
{
    public int Id { get; set; }
    public DateTime DateCreated { get; set; }
    public PaymentInformationStatus Status { get; set; }

    public int ServiceClientId { get; set; }
    public virtual ServiceClient? ServiceClient { get; set; }

    /// <summary>
    /// IsSelfReimbursement compares this id with ServiceClientId directly, so it reads true only
    /// when both hold the same value, e.g. both 42.
    /// </summary>
    public int ContractorId { get; set; }
    public virtual User? Payee { get; set; }

    /// <summary>The client is paying themselves back.</summary>
    public bool IsSelfReimbursement => ContractorId == ServiceClientId;

    public string? Name { get; set; }
    public string? BankAccount { get; set; }
    public string? BankAccountName { get; set; }
    public string? Particulars { get; set; }
    public string? Code { get; set; }
    public string? Reference { get; set; }
    /// <summary>
    /// Rate and IRDPercentage are float, unlike the decimal ReviewLimit, so they carry binary
    /// rounding rather than exact decimal cents.
    /// </summary>
    public float Rate { get; set; }
    public bool PayDirect { get; set; }
    public bool GSTRegistered { get; set; }
    public Frequency Frequency { get; set; }
    public FundingPurpose FundingPurpose { get; set; }

    public bool PayIRD { get; set; }
    public float IRDPercentage { get; set; }
    public string? IRDCode { get; set; }
    public string? IRDParticulars { get; set; }

    public PaymentInformationType Type { get; set; }
    public bool Archive { get; set; }

    /// <summary>
    /// Each review step keeps a who and when pair (submitted, approved, returned, sent to finance).
    /// Every pair is nullable, so a step not yet taken can stay empty.
    /// </summary>
    public PaymentReviewStatus ReviewStatus { get; set; }
    public int? SubmittedById { get; set; }
    public DateTime? SubmittedOn { get; set; }
    public string? SubmitNote { get; set; }
    public int? ApprovedById { get; set; }
    public DateTime? ApprovedOn { get; set; }
    public ClaimReviewRule ReviewRule { get; set; }
    public decimal? ReviewLimit { get; set; }
    public ClaimReviewPeriod? ReviewPeriod { get; set; }
    public InvoiceAddressee InvoiceAddressee { get; set; }
    public string? ChecksAsserted { get; set; }
    public string? ReturnReason { get; set; }
    public int? ReturnedById { get; set; }
    public DateTime? ReturnedOn { get; set; }
    public DateTime? FinanceSentOn { get; set; }
    public int? FinanceSentById { get; set; }

    /// <summary>
    /// GstEffectiveFrom, GstConfirmedById and GstConfirmedOn are nullable, so a treatment can be
    /// recorded before it is dated or confirmed.
    /// </summary>
    public GstTreatment GstTreatment { get; set; }
    public DateTime? GstEffectiveFrom { get; set; }
    public int? GstConfirmedById { get; set; }
    public DateTime? GstConfirmedOn { get; set; }

    public bool UseInvoiceNumberAsReference { get; set; }
    public PayeeKind? PayeeKind { get; set; }
    public string? TradingName { get; set; }
    public string? PayrollBureauName { get; set; }
    public DateTime? FirstEmployeeStartDate { get; set; }
    public bool? AuthorisedAsContractor { get; set; }
}

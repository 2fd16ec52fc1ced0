using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// Full PaymentInformation record — every column, named for the screens
/// that show our own payment inputs. Pay To Me is self-reimbursement for
/// the Self Managed funder's compliance; it stays the default and its
/// fields stay as they were. Payment to Provider to Me uses the Payee
/// block instead: who the payments go to, what accounts they are made
/// to, and where the IRD share goes.
/// </summary>
public class PaymentArrangementDto
{
    /// <summary>
    /// The payment record's own id, and the person it is for.
    /// </summary>
    public int Id { get; set; }
    public int ServiceClientId { get; set; }

    /// <summary>Why: the payee's identity; everything payee below it may be overridden for this person.</summary>
    public int ContractorId { get; set; }
    /// <summary>Why: the contractor's name, carried so lists that haven't resolved their contractors still have one for this person.</summary>
    public string? OwnName { get; set; }
    /// <summary>The contractor record the payee is linked to; null while it is linked to none.</summary>
    public int? PayeeContractorId => ContractorId > 0 ? ContractorId : null;
    /// <summary>Why: how many other people this payee is paid through, so the screen says a shared record shared rather than looking like a record holding no other information.</summary>
    public int SharedWithClientCount { get; set; }

    /// <summary>
    /// The Pay To Me case; the payee fields below are used by the other arrangement.
    /// </summary>
    public bool IsSelfReimbursement { get; set; }

    /// <summary>
    /// Why: the payee's own details are held on this record rather than on a payee record of their
    /// own, so editing it edits them too.
    /// </summary>
    public bool IsEmbedded { get; set; }

    /// <summary>
    /// Payee contact and bank fields below may be overridden for this person, as ContractorId says.
    /// </summary>
    public string? PayeePhone { get; set; }
    public string? PayeeEmail { get; set; }
    /// <summary>Why: the one thing that says the payment has been made rather than promised, so it is worth getting right.</summary>
    public string? BankAccount { get; set; }
    /// <summary>Why: the whole of the account's name, for a payee with other accounts to choose between. Null is the payee's own name, so a record saved before this existed is unchanged.</summary>
    public string? BankAccountName { get; set; }
    /// <summary>Where the payee's record is to be kept: null for one already on the register, else a mark for one the save adds.</summary>
    public string? StorageReference { get; set; }
    public string? Particulars { get; set; }
    public string? Code { get; set; }
    public string? Reference { get; set; }

    /// <summary>Why: the payment details are the whole point of the record, so the screen shows them rather than hiding them in the edit form.</summary>
    public decimal Rate { get; set; }
    /// <summary>
    /// Rate only has a meaning together with Frequency.
    /// </summary>
    public Frequency Frequency { get; set; }
    public bool PayDirect { get; set; }
    public FundingPurpose FundingPurpose { get; set; }
    public PaymentInformationType Type { get; set; }
    public bool IsProvider { get; set; }
    public bool GSTRegistered { get; set; }

    /// <summary>
    /// PayIRD decides whether the IRD share is taken; the percentage, code and particulars give how
    /// much and where it goes.
    /// </summary>
    public string? IRDNumber { get; set; }
    public bool PayIRD { get; set; }
    public decimal IRDPercentage { get; set; }
    public string? IRDCode { get; set; }
    public string? IRDParticulars { get; set; }

    /// <summary>
    /// Archived records cannot be claimed against, as CanBeClaimed shows.
    /// </summary>
    public bool IsArchived { get; set; }

    /// <summary>Whether a partner organisation manages this arrangement, and with it the usual
    /// funding purposes of the client's payees.</summary>
    public bool ManagedByPartner { get; set; }
    public DateTime DateCreated { get; set; }

    // Payee display names, already resolved so clients don't resolve them.
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Display strings are filled in by the server, so the screen shows the same words everywhere.
    /// </summary>
    public string LinkedTo { get; set; } = string.Empty;
    public string FrequencyDisplay { get; set; } = string.Empty;
    public string RateDisplay { get; set; } = string.Empty;
    public string PurposeDisplay { get; set; } = string.Empty;
    public string TypeDisplay { get; set; } = string.Empty;

    /// <summary>
    /// Why: the access control in one place. It was ReviewStatus = Approved && !IsArchived
    /// restated at two sites in the app (the claim form card and the services count),
    /// which is how the two come to disagree.
    /// </summary>
    public bool CanBeClaimed => ReviewStatus == PaymentReviewStatus.Approved && !IsArchived;

    /// <summary>The record's approval as a repeatable payment: Approved while <see cref="ReviewStatus"/>
    /// is, whether or not it is archived.</summary>
    public RepeatablePaymentStatus Status => ReviewStatus == PaymentReviewStatus.Approved
        ? RepeatablePaymentStatus.Approved
        : RepeatablePaymentStatus.NotApproved;

    // ---- review (the payment register) -------------------------------
    public PaymentReviewStatus ReviewStatus { get; set; } = PaymentReviewStatus.Approved;
    /// <summary>
    /// Must match ReviewStatus; both default to Approved, so a record with no review history reads
    /// as approved.
    /// </summary>
    public string ReviewStatusDisplay { get; set; } = "Approved";

    /// <summary>
    /// Submission, approval and return each keep their own who and when, so one step does not
    /// overwrite another.
    /// </summary>
    public string? SubmittedByName { get; set; }
    public DateTime? SubmittedOn { get; set; }
    public string? SubmitNote { get; set; }
    public string? ApprovedByName { get; set; }
    public DateTime? ApprovedOn { get; set; }

    /// <summary>
    /// ReviewLimit and ReviewPeriod are nullable; only some rules use them.
    /// </summary>
    public ClaimReviewRule ReviewRule { get; set; }
    public string ReviewRuleDisplay { get; set; } = string.Empty;
    public decimal? ReviewLimit { get; set; }
    public ClaimReviewPeriod? ReviewPeriod { get; set; }

    /// <summary>
    /// Set when the arrangement was sent back, with who did it and when.
    /// </summary>
    public string? ReturnReason { get; set; }
    public string? ReturnedByName { get; set; }
    public DateTime? ReturnedOn { get; set; }

    /// <summary>
    /// GstEffectiveFrom dates the treatment, so claims before that date can be taken under the
    /// earlier one.
    /// </summary>
    public GstTreatment GstTreatment { get; set; }
    public DateTime? GstEffectiveFrom { get; set; }
    public bool UseInvoiceNumberAsReference { get; set; }
    /// <summary>Why: for a personal payee, without a company IRD number, to be paid: the person has gone to the local branch for this arrangement. Not shared with anyone else's.</summary>
    public bool ProofOfPaymentRequired { get; set; }

    /// <summary>Why: null for a record saved before the payee was classified, which is not a Sole Trader shown as one.</summary>
    public PayeeKind? PayeeKind { get; set; }
    /// <summary>The payee's kind, as the payment form's support-worker check reads it: <see cref="PayeeKind"/>.</summary>
    public PayeeKind? Gender => PayeeKind;
    /// <summary>
    /// These payee details are nullable, so records saved before they were asked stay unanswered
    /// rather than false.
    /// </summary>
    public string? TradingName { get; set; }
    public string? PayrollBureauName { get; set; }
    public DateTime? FirstEmployeeStartDate { get; set; }
    public bool? AuthorisedAsContractor { get; set; }
}

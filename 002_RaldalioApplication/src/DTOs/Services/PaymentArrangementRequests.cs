using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// One payee as the search shows it, with what is needed to choose between lookalikes.
/// </summary>
public class PayeeSearchResultDto
{
    /// <summary>
    /// The contractor to link when this result is picked.
    /// </summary>
    public int ContractorId { get; set; }
    public string Name { get; set; } = string.Empty;
    /// <summary>Why: company or person — so the client can show which is which while they look.</summary>
    public string Kind { get; set; } = string.Empty;
    /// <summary>
    /// IRD number and bank account are shown so two payees with the same name can be told apart.
    /// </summary>
    public string? IRDNumber { get; set; }
    /// <summary>Why: account numbers are how the same payee turns up as two people, so show how many people already pay this one.</summary>
    public int UsedByClientCount { get; set; }
    public string? BankAccount { get; set; }
    /// <summary>The name on that bank account.</summary>
    public string? BankAccountName { get; set; }
    /// <summary>
    /// Tells the screen not to offer linking a payee this person already has.
    /// </summary>
    public bool AlreadyLinkedToClient { get; set; }
    /// <summary>Why: lets the client offer to bring back the arrangement rather than only to start a new one.</summary>
    public int? ArchivedArrangementId { get; set; }
    /// <summary>
    /// An archived contractor is still listed, with this set, so it can be recognised rather than
    /// created again.
    /// </summary>
    public bool ContractorArchived { get; set; }
    /// <summary>Why: for the new-payee confirmation, so a worker about to put one payment to a stranger can ring the number that is saved.</summary>
    public string? Mobile { get; set; }
    /// <summary>Why: as above, for an invoice settings in confirm by email to this person.</summary>
    public string? Email { get; set; }
    /// <summary>Why: the unit supporting this person assesses, so the payee's record says how the worker who deals with them checks <c>WordsYouCanHear</c>: the payee agreed to the invoice's format by email, but no worker answered for it.</summary>
    public string? PoliceCheck { get; set; }
    /// <summary>Why: the printed address, as the invoice sent from this payee reads it, so the match box can say where they sent from. One line; null when no address is recorded.</summary>
    public string? Address { get; set; }
}

/// <summary>Why: the payee record to create from within a payment entry, when the match box shows no existing one to use. Names and IRD number only; the rest is completed on the payee's own page, because this is describing a person, not a payment.</summary>
public class NewPayeeRequest
{
    /// <summary>
    /// Defaults to a company; FirstName and LastName are for a person, CompanyName for a company.
    /// </summary>
    public bool IsCompany { get; set; } = true;
    public string? CompanyName { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    /// <summary>
    /// Only the fields needed to create the payee are here.
    /// </summary>
    public string? IRDNumber { get; set; }
    /// <summary>Why: the number to confirm a payment by before its proof note is accepted; a payee nobody has a way to contact is not one to pay.</summary>
    public string? Mobile { get; set; }
    /// <summary>Why: a test proof note confirms this by email instead, as the invoice agreement does.</summary>
    public string? Email { get; set; }
    /// <summary>Why: the printed address, to match a payee's invoice by where it sent from rather than only by the name under it. Settable on the create, for an invoice already in the inbox; the payee page is what changes it afterwards.</summary>
    public MeetingPlaceRequest? Address { get; set; }
    /// <summary>Why: a new company is a company; tradesmen and other people arrive from the payment screen in an editable placeholder they move off it before saving.</summary>
    public PayeeKind Kind { get; set; }
    /// <summary>Why: the display name for a <see cref="PayeeKind.SoleTrader"/> put under a different one, which is how the same person ends up one record with a BIRTH and one with a PLT.</summary>
    public string? TradingName { get; set; }
    /// <summary>
    /// Only relevant to some payee kinds; left null otherwise.
    /// </summary>
    public string? PayrollBureauName { get; set; }
    /// <summary>
    /// Nullable, so an unknown start date is not taken for a real one.
    /// </summary>
    public DateTime? FirstEmployeeStartDate { get; set; }
    /// <summary>Why: the contractor agreement for a person who signs one, settable at the same entry as everything else the payment needs.</summary>
    public bool? AuthorisedAsContractor { get; set; }
    /// <summary>Why: the birthday the invoice held for this person, already checked in the app rather than held as the inbox's own reading of a digit.</summary>
    public DateTime? DateOfBirth { get; set; }
    /// <summary>Why: the visa line read off the inbox invoice, where there was only ever to be read before this arrangement reached the payee's page.</summary>
    public ImmigrationStatus? ImmigrationStatus { get; set; }
    /// <summary>
    /// Nullable: null means no police check status was given at creation.
    /// </summary>
    public PoliceCheckStatus? PoliceCheckStatus { get; set; }
    /// <summary>Why: the task reference on the invoice, kept for a pending <see cref="PoliceCheckStatus.Requested"/> so the read can be matched to the request that was sent.</summary>
    public string? PoliceCheckReference { get; set; }
}

/// <summary>Why: the invariants that used to live on the screen (Rate 0 = GST
/// registration; Particulars = invoice note = payee; Reference = invoice
/// number) are now enforced by the API itself, and a bank clerk receives
/// nothing a support worker hasn't set. There is no Amount on this record.</summary>
public class SavePaymentArrangementRequest
{
    /// <summary>Why: pick an existing record rather than keying the same payee's details in again and minting another contractor with the same account.</summary>
    public int? ContractorId { get; set; }
    /// <summary>
    /// An existing contractor is given through ContractorId, a new one through NewPayee.
    /// </summary>
    public NewPayeeRequest? NewPayee { get; set; }
    /// <summary>
    /// A display name for the arrangement, separate from the payee's own names.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// The payment details as they will go to the bank.
    /// </summary>
    public string? BankAccount { get; set; }
    /// <summary>Why: which account of a payee with more than one this arrangement is for: an estate and its trust are two of these, and a company can be paid in the name it is known by as well as its own. Carried with the arrangement's others so it pays the stationer as it did before.</summary>
    public string? BankAccountName { get; set; }
    public string? Particulars { get; set; }
    public string? Code { get; set; }
    public string? Reference { get; set; }

    /// <summary>
    /// Rate together with the Frequency below sets what is paid.
    /// </summary>
    public decimal       Rate { get; set; }
    /// <summary>Why: a payee's own rate is applied once, when a claim for it is saved, and read again at the payment. A
    /// second copy below the payee is one more thing to drift from it, and a rate kept outside the record is one nobody
    /// is shown when they are looking at it.</summary>
    public Frequency     Frequency { get; set; }
    /// <summary>
    /// Purpose and type sort the arrangement; GST registration is kept beside them.
    /// </summary>
    public FundingPurpose FundingPurpose { get; set; }
    public PaymentInformationType Type { get; set; }
    public bool GSTRegistered { get; set; }

    /// <summary>
    /// The IRD share: whether it is taken, how much, and the code and particulars it goes under.
    /// </summary>
    public bool PayIRD { get; set; }
    public decimal IRDPercentage { get; set; }
    public string? IRDCode { get; set; }
    public string? IRDParticulars { get; set; }

    /// <summary>
    /// Defaults to true, so a new arrangement pays directly unless the request says otherwise.
    /// </summary>
    public bool PayDirect { get; set; } = true;

    /// <summary>
    /// The note sent with the arrangement when it goes in for review.
    /// </summary>
    public string? SubmitNote { get; set; }
    /// <summary>Why: the worker's statement that the payee's bank details and IRD number were confirmed with the payee themselves, not read off an invoice.</summary>
    public bool PayeeConfirmedByPhone { get; set; }
    /// <summary>Why: invoice numbers are per payee, not per payment: the payee's invoice number is the payment's own reference.</summary>
    public bool UseInvoiceNumberAsReference { get; set; }

    /// <summary>
    /// Why: what raises a claim for this arrangement without anyone approving it.
    /// Ignored unless the registry is on, which it only is after an approval.
    /// </summary>
    public ClaimReviewRule ReviewRule { get; set; }
    /// <summary>
    /// The ceiling amount the review rule checks against; null when the rule has no limit.
    /// </summary>
    public decimal? ReviewLimit { get; set; }
    /// <summary>Why: the ceiling's cycle, required with the <see cref="ClaimReviewRule.WithinPeriod"/> rule.</summary>
    public ClaimReviewPeriod? ReviewPeriod { get; set; }
}

/// <summary>
/// Every field is nullable, so a correction names only what changes; null leaves the saved value as
/// it was.
/// </summary>
public class PaymentCorrectionRequest
{
    public FundingPurpose? FundingPurpose { get; set; }
    public decimal?        Rate           { get; set; }
    public Frequency?      Frequency      { get; set; }
    public string?         BankAccountName { get; set; }
    public string?         BankAccount    { get; set; }
    public string?         Particulars    { get; set; }
    public string?         Code           { get; set; }
    public string?         Reference      { get; set; }
}

/// <summary>Why: the contractor's own details, corrected on the arrangement screen rather than sending a reviewer to the payee's page for a phone number. It is the same record, so everyone sees the change; <c>BankAccount</c> is not here for the reason <see cref="PayeeContactCorrectionRequest"/> gives: <see cref="PaymentCorrectionRequest"/> already carries it, correcting one there corrects the other, and a record edited from two screens is two corrections that can disagree.</summary>
public class PayeeContactCorrectionRequest
{
    /// <summary>
    /// Names and contact only; the bank account is corrected through PaymentCorrectionRequest.
    /// </summary>
    public string? CompanyName { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
}

/// <summary>
/// Why: one request for all six moves, because which step comes next depends on where
/// the payment already stands (a supporter submitting a bank's return is one step; the
/// bank approving what a supporter asked them to change is two), and letting the caller
/// name that step let a progress screen record an approval nobody had given.
/// </summary>
public class PaymentReviewRequest
{
    /// <summary>
    /// The step the caller asks for; the server checks it against where the payment already stands.
    /// </summary>
    public PaymentReviewAction Action { get; set; }
    /// <summary>Why: read at approval and, when given, saved to the payment, so the supporter no longer answers it for every payment.</summary>
    public InvoiceAddressee InvoiceAddressee { get; set; }
    /// <summary>Why: the departure rule for the payment being created, kept against the registry.</summary>
    public ClaimReviewRule ReviewRule { get; set; }
    /// <summary>
    /// Only read with a rule that has a ceiling.
    /// </summary>
    public decimal? ReviewLimit { get; set; }
    /// <summary>Why: the ceiling's cycle, required with the <see cref="ClaimReviewRule.WithinPeriod"/> rule.</summary>
    public ClaimReviewPeriod? ReviewPeriod { get; set; }
    /// <summary>
    /// A reason, for a step that sends the payment back or turns it down.
    /// </summary>
    public string? Reason { get; set; }
    /// <summary>Why: our checks are support practice, not bank compliance. We record which ones we did and require a nod; the credit decision stays with The Single Bank.</summary>
    public List<string> ChecksAsserted { get; set; } = new();
}

/// <summary>Why: the finance person's word on the payment that a bank couldn't give them. Confirming takes the treatment with it; down-classifying takes just the date. Promotion is the same request with a later date.</summary>
public class FinanceDecisionRequest
{
    /// <summary>
    /// Confirm decides which of Treatment and EffectiveFrom is read.
    /// </summary>
    public bool Confirm { get; set; }
    public GstTreatment Treatment { get; set; }
    /// <summary>
    /// Nullable, so a decision with no date is kept apart from one with a real date.
    /// </summary>
    public DateTime? EffectiveFrom { get; set; }
    public string? Reason { get; set; }
}
/// <summary>
/// A reviewer's action on one claim, with an optional reason.
/// </summary>
public class ClaimReviewRequest
{
    /// <summary>
    /// The step taken on the claim.
    /// </summary>
    public ClaimReviewAction Action { get; set; }
    public string? Reason { get; set; }
}

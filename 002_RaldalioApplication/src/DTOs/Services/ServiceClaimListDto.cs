using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Application.DTOs.Services;

public class ServiceClaimListDto
{
    /// <summary>
    /// The claim's own id and the period document it belongs to.
    /// </summary>
    public int Id { get; set; }
    public int ServiceDocumentId { get; set; }

    /// <summary>
    /// Date is when the claim was dated, apart from the period it covers below.
    /// </summary>
    public string PeriodLabel { get; set; } = string.Empty;
    public DateTime Date { get; set; }

    // The actual period the claim covers, which includes any days being
    // claimed in addition to the standard 1-15 / 16-end-month split.
    // PeriodLabel above is a shorthand derived from these two dates
    // (its static ClaimPeriod.Half1/Half2 constants); it does NOT capture
    // the extra days, so it can disagree with the real date range.
    public DateTime ClaimStartDate { get; set; }
    /// <summary>
    /// Inclusive end date; can reach past the half-month split when extra days are claimed.
    /// </summary>
    public DateTime ClaimEndDate { get; set; }

    /// <summary>
    /// The display text is given beside the enum, so clients need no lookup.
    /// </summary>
    public FundingPurpose FundingPurpose { get; set; }
    public string PurposeDisplay { get; set; } = string.Empty;

    /// <summary>Why: the charge GST was worked off on determines whether the split stands, so the screen keeps it. Kept by payment and amounted at the rate in force since 2025-10-01 (two GST rates).</summary>
    public decimal Amount { get; set; }
    /// <summary>Why: the amount is who's scan represents; kept on the claim at signing so a re-costing can't retro-invalidate one already issued.</summary>
    public decimal AmountExcludingGst { get; set; }
    /// <summary>Why: amounts are read off an invoice.</summary>
    public decimal Gst { get; set; }
    /// <summary>Why: a typed or file-less charge carried none of it and is GST-Free; an amount we could not split passes into the GST-free amount rather than inventing the tax on it.</summary>
    public bool GstUnsplit { get; set; }
    /// <summary>
    /// Marks an admin-bucket claim, which draws against the admin set-aside rather than support
    /// funding.
    /// </summary>
    public bool IsAdministrationFee { get; set; }
    /// <summary>
    /// StatusDisplay is the server's wording for Status.
    /// </summary>
    public ServiceClaimStatus Status { get; set; }
    public string StatusDisplay { get; set; } = string.Empty;
    /// <summary>
    /// False for claims that do not count against the funding balance.
    /// </summary>
    public bool DrawsDownFunding { get; set; }

    /// <summary>
    /// Notes and AdminNotes are kept apart, so notes for admin can be stored separately from the
    /// general ones.
    /// </summary>
    public string? Reference { get; set; }
    public string? Notes { get; set; }
    public string? AdminNotes { get; set; }

    /// <summary>
    /// Processing and payment each keep their own who and when.
    /// </summary>
    public DateTime? DateProcessed { get; set; }
    public string? ProcessedByName { get; set; }
    public DateTime? DatePaid { get; set; }
    public string? PaidByName { get; set; }

    /// <summary>Why: the printed GST number settles whether the invoice chose to charge; of what the payee is paid, not who gets it.</summary>
    public bool? PayeeGstRegistered { get; set; }
    /// <summary>
    /// IrdRate is only meaningful when IrdClaim is set.
    /// </summary>
    public bool IrdClaim { get; set; }
    /// <summary>
    /// Nullable, so "not recorded" stays apart from false.
    /// </summary>
    public bool? PayDirect { get; set; }
    public decimal? IrdRate { get; set; }

    // The payment information this claim was paid under, and what that
    // says about where the money actually goes. PaymentInformationId is
    // the claim's own question, not a UI lookup.
    /// <summary>Why: null is the arrangement retired between this claim's period and now, which is what the client's line is shown when the name can no longer be read.</summary>
    public int? PaymentInformationId { get; set; }
    /// <summary>
    /// Read from the arrangement, so it can be null when that arrangement can no longer be
    /// resolved.
    /// </summary>
    public string? PayeeName { get; set; }
    /// <summary>Why: archived, or gone, between this claim and now. The service answers in that case too, because the record that matters, the one written while it was in use, is the one a worker still needs to read.</summary>
    public bool PayeeArchived { get; set; }
    /// <summary>
    /// Where the claim stands in a correction, with the adjustment it led to below.
    /// </summary>
    public ClaimCorrection Correction { get; set; }
    /// <summary>Why: the Credit at the end of that chain, the only leg that reached either ledger.</summary>
    public int? CorrectionAdjustmentId { get; set; }

    /// <summary>Why: auto-generated charges begin life Awaiting Admin with no
    /// timestamp or user behind them yet; the client needs this to tell a charge
    /// a real action created apart from one the monthly scan created.</summary>
    public bool AutoGenerated { get; set; }
    public string? EnteredByName { get; set; }
    /// <summary>Why: who a charge is about; distinct from who entered it, which the line above carries.</summary>
    public int? CreatedById { get; set; }

    /// <summary>Why: <see cref="ClaimReviewStatus.WaitingForReview"/> is the first thing a claim does when its rule holds one back, and is why it counts against the funding right away.</summary>
    public ClaimReviewStatus ReviewStatus { get; set; }
    /// <summary>
    /// ReviewReason and ReturnReason are kept apart, so one is not overwritten by the other.
    /// </summary>
    public string? ReviewReason { get; set; }
    public string? ReturnReason { get; set; }
    public string? ReviewedByName { get; set; }
    public DateTime? DateReviewed { get; set; }
    /// <summary>Why: the invoice's own GST question, so a disputed charge can be held next to what the invoice said without someone going back in.</summary>
    public bool? InvoiceGstShown { get; set; }
    /// <summary>Why: the accountant's printed shape for a charge, where the agreement addressed the client's manager or the people.</summary>
    public InvoiceAddressedTo InvoiceAddressedTo { get; set; }
    /// <summary>Why: the bank the payment carried on this charge's invoice, plus the sum it is made under: non-null only while the charge may hold a payment open, so the client's own does not tie a second open payment.</summary>
    public string? InvoiceBankAccount { get; set; }

    /// <summary>Why: Remaining as this claim left it, not as it stands now:
    /// claims raised after it can lower a total, and the line in the register is
    /// a statement about the day it was raised.</summary>
    public decimal? RemainingAfter { get; set; }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Application.DTOs.Services;

/// <summary>Lightweight item for lists — page 45.</summary>
public class ServiceLineListDto
{
    public int Id { get; set; }
    public int ServiceClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string? Nhi { get; set; }             // page 45: NHI shown
    public string? ServiceManagerName { get; set; }

    public bool IsPrimary { get; set; }

    public int ServiceTypeId { get; set; }
    public int[] TeamIds { get; set; } = System.Array.Empty<int>();   // teams looking after this client
    public string ServiceTypeName { get; set; } = string.Empty;
    public string ServiceTypeCode { get; set; } = string.Empty;
    public ServiceCategory Category { get; set; }
    public bool IsResidential { get; set; }
    /// <summary>The service type designates its service lines as switched off.</summary>
    public bool SwitchedOff { get; set; }
    public int ServiceTypeDisplayOrder { get; set; }

    // Where to look for what it does — from the line's document type.
    // Where invoices and claims come from is chosen per client.
    public bool AllowsClaims { get; set; }
    public bool UsesFunding { get; set; }

    // Planner date handling — from the line's document type.
    public bool MondayizeStartDate { get; set; }
    public bool SundayizeEndDate { get; set; }
    public bool SupersedeOnReissue { get; set; }
    public bool ClaimsStopAtDocumentEnd { get; set; }

    // Date range & status
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public DateTime? ReferralDate { get; set; }
    public ServiceLineStatus Status { get; set; }
    /// <summary>
    /// Statuses with no case here fall back to the enum member's name, so a new status still shows
    /// something until it is given its own wording.
    /// </summary>
    public string StatusDisplay => Status switch
    {
        ServiceLineStatus.Current => "Current",
        ServiceLineStatus.Exited => "Exited",
        ServiceLineStatus.OnHold => "On hold",
        ServiceLineStatus.AwaitingSA => "Awaiting service authorisation",
        ServiceLineStatus.PendingExit => "Processing exit",
        _ => Status.ToString()
    };

    // NASC
    public int NascId { get; set; }
    public string? NascName { get; set; }
    public string? NascCoordinator { get; set; }
    public string? NascEmail { get; set; }

    public int DocumentCount { get; set; }
    public bool HasAuthorisation { get; set; }

    // Funding snapshot — null if no matching pot active today
    public bool IsCurrentlyFunded { get; set; }
    public decimal? CurrentWeeklyHours { get; set; }
    public decimal? CurrentCoordinationHours { get; set; }
    public decimal? CurrentAnnualAllocation { get; set; }
    public decimal? AccrualPercentage { get; set; }
    public ResidentialBand? CurrentBand { get; set; }

    // Expiry (days until FundedUntil — null if not valid between)
    public DateTime? FundedUntil { get; set; }
    /// <summary>
    /// This is null when there is no FundedUntil, and WeeksRemaining then treats the line as having
    /// no end date.
    /// </summary>
    public int? DaysUntilExpiry { get; set; }

    // When the authorisation ran out, and how long ago
    public DateTime? AuthorisationRanOutOn { get; set; }
    /// <summary>
    /// This holds a day count alongside AuthorisationRanOutOn.
    /// </summary>
    public int? DaysSinceAuthorisationRanOut { get; set; }

    /// <summary>
    /// Whole weeks of authorisation left — 0 when the last day's past,
    /// int.MaxValue when nobody's keyed an end date. For sorting /releasing
    /// lines; DaysUntilExpiry still carries the day-level detail (and null
    /// for the no-end-date case).
    /// </summary>
    public int WeeksRemaining => DaysUntilExpiry is { } d
        ? Math.Max(0, (int)Math.Ceiling(d / 7.0))
        : int.MaxValue;

    // Hold status derived from service_line_holds — page 49
    public DateTime? HeldSince { get; set; }
    public string? HoldReason { get; set; }

    // Exited (page 51)
    public DateTime? EndedOn { get; set; }
    public ReasonForExit? ExitReason { get; set; }

    /// <summary>
    /// A close is scheduled but the service hasn't been wound down yet
    /// (page 51). Provisional — the close has to be approved to take effect.
    /// </summary>
    public bool IsExitPending { get; set; }

    /// <summary>The pending close notice's document — the banner links it.</summary>
    public int? ExitNoticeId { get; set; }

    /// <summary>Declined closes, for the grids (page 97).</summary>
    public int? DeclinedExitId { get; set; }

    /// <summary>The processed date — stamped alongside ended on at approval.</summary>
    public DateTime? ExitProcessedOn { get; set; }

    /// <summary>Unspent residential hours — always stay with the client (page 50).</summary>
    public bool HasAllocationPot { get; set; }

    /// <summary>Billed more than the funded pots allow — shown as "Overspent".</summary>
    public bool IsOverspent { get; set; }
}

/// <summary>Full detail for view/edit screens.</summary>
public class ServiceLineDetailDto : ServiceLineListDto
{
    public FundingPotsDto? CurrentPots { get; set; }
    public SpendRateDto? SpendRate { get; set; }
    public List<ServiceDocumentListDto> Documents { get; set; } = new();
    /// <summary>
    /// Holds lists every hold, including resumed ones, so use IsActive to tell which holds are
    /// current.
    /// </summary>
    public List<ServiceLineHoldDto> Holds { get; set; } = new();
    /// <summary>
    /// These are stretches with no live document, each tied to the document that ended it.
    /// </summary>
    public List<FundingGapDto> FundingGaps { get; set; } = new();
}

public class ServiceLineHoldDto
{
    public int Id { get; set; }
    public int ServiceLineId { get; set; }
    public DateTime StartDate { get; set; }
    /// <summary>
    /// A null end date means the hold has no planned end.
    /// </summary>
    public DateTime? EndDate { get; set; }         // optional — may be open-ended
    public string? Notes { get; set; }
    public string? CreatedByName { get; set; }
    public DateTime CreatedDate { get; set; }
    public string? ResumedByName { get; set; }
    public DateTime? ResumedDate { get; set; }

    /// <summary>
    /// A hold counts as active until someone records a resume date. EndDate plays no part here, so
    /// a hold whose planned end has passed still reads as active until it is resumed.
    /// </summary>
    public bool IsActive => ResumedDate is null;
}

/// <summary>A stretch where the line had no live document — funding went unused.</summary>
public class FundingGapDto
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    /// <summary>
    /// Both ends count as days, so a gap from the 3rd to the 5th is 3 days and a gap that starts
    /// and ends on the same day is 1. Times of day are dropped before subtracting. If EndDate falls
    /// before StartDate the result clamps to 0 rather than going negative.
    /// </summary>
    public int Days => Math.Max(0, (int)(EndDate.Date - StartDate.Date).TotalDays + 1);

    /// <summary>The document that ended the gap — open its authorisation.</summary>
    public int FollowedByDocumentId { get; set; }
}

public class CreateServiceLineRequest
{
    public int ServiceClientId { get; set; }
    public int ServiceTypeId { get; set; }
    /// <summary>
    /// This defaults to NASC 1 when the caller doesn't send one.
    /// </summary>
    public int NascId { get; set; } = 1;
    public string? NascCoordinator { get; set; }
    public string? NascEmail { get; set; }
    public DateTime? ReferralDate { get; set; }
    /// <summary>
    /// A null start date means the line starts today.
    /// </summary>
    public DateTime? StartDate { get; set; }   // null = default to today (page 45)

    /// <summary>
    /// Returning a primary service where teams have already picked up.
    /// Non-binding — shown as a notice. Page 45.
    /// </summary>
    public int? ReturningPrimaryTeamId { get; set; }

    /// <summary>Proceed despite the non-binding notices above.</summary>
    public bool OverrideRules { get; set; }
}

/// <summary>A NASC, as offered when allocating a service line — page 46.</summary>
/// <param name="Email">Their default email, pre-filled on the line.</param>
/// <param name="FunderId">The funder they belong to — picks the pre-fill and narrows the list.</param>
/// <param name="FunderName">The funder's name — matched against the client's account.</param>
public record NascOptionDto(int Id, string Name, string? Email, int FunderId, string FunderName);

public class UpdateServiceLineRequest
{
    public int NascId { get; set; }
    public string? NascCoordinator { get; set; }
    public string? NascEmail { get; set; }
    public DateTime? ReferralDate { get; set; }

    /// <summary>Primary / secondary flag — managers re-point this (page 49).</summary>
    public bool? IsPrimary { get; set; }
}

/// <summary>Place a hold (page 49).</summary>
public class PlaceHoldRequest
{
    public DateTime StartDate { get; set; }
    /// <summary>
    /// A null end date places an open-ended hold.
    /// </summary>
    public DateTime? EndDate { get; set; }
    public string? Notes { get; set; }
}

/// <summary>Resume a held service on a chosen date (page 49).</summary>
public class ResumeServiceRequest
{
    public DateTime ResumeDate { get; set; }
}

/// <summary>The close letter's addressing, drafted from the NASC's record — page 51.</summary>
public class ExitMailDraftDto
{
    public string? NascName { get; set; }
    public string To { get; set; } = string.Empty;
    public string Cc { get; set; } = string.Empty;

    /// <summary>Preset — "&lt;client&gt; service closed".</summary>
    public string Subject { get; set; } = string.Empty;

    /// <summary>Preset template with the client's name substituted.</summary>
    public string Body { get; set; } = string.Empty;
}

/// <summary>
/// Approving a pending close — page 51. The exit letter and outcomes are
/// optional now; the approval is recorded against the reason for exit.
/// </summary>
public class ApproveExitRequest
{
    /// <summary>
    /// This is optional, so an approval can go through without a close notice document.
    /// </summary>
    public int? ExitDocumentId { get; set; }       // the close notice document
    public DateTime? ExitLetterSentDate { get; set; }
    public string? OutcomesAchieved { get; set; }

    /// <summary>Proceed despite the non-binding notices — e.g. last live line.</summary>
    public bool OverrideRules { get; set; }
}

public class ApprovedExitDto
{
    public int ServiceClientId { get; set; }
    public int ExitDocumentId { get; set; }
    public DateTime LastDay { get; set; }
    public DateTime? ExitLetterSentDate { get; set; }
    public bool TellsNasc { get; set; }

    /// <summary>Non-binding: an exit letter wasn't given within 10 days — proceeded anyway (page 51).</summary>
    public bool Overridden { get; set; }

    /// <summary>Non-binding: this was the client's last live line (page 51).</summary>
    public bool ClosedLastLiveLine { get; set; }

    /// <summary>Smart suggestions for the Outcome Logger modal at the end of the approve flow. Page 65.</summary>
    public DateTime? ExitServiceFrom { get; set; }
    public DateTime? ServiceEndedOn { get; set; }
}

/// <summary>One line's funding + banking view — page 44.</summary>
public class ServiceLineFundingDto
{
    public int ServiceLineId { get; set; }
    public string ServiceTypeName { get; set; } = string.Empty;
    public ServiceCategory Category { get; set; }
    /// <summary>Bank accounts & bulk funding are funder concepts — only on funded lines.</summary>
    public bool IsApplicable { get; set; }

    public bool Exists { get; set; }

    public string? BankAccount { get; set; }
    public string? BankAccountName { get; set; }
    public string? Particulars { get; set; }
    public string? Code { get; set; }
    public string? Reference { get; set; }
    public BulkFundingType BulkFundingType { get; set; }
    public string BulkFundingDisplay { get; set; } = string.Empty;

    // What's funded & what it pays for — one per line, not per client, since a
    // residential continuation can run on different terms (page 45).
    public ServicePurchase PurchasedServices { get; set; }
    public string PurchasedServicesDisplay { get; set; } = string.Empty;
    public ServicePurchase AllowedPurchases { get; set; }
    public bool PurchaseIsChoice { get; set; }

    // How a residential service is funded — rates belong to the model,
    // and claims are built from whichever one's active (page 48).
    public FundingModel? FundingModel { get; set; }
    public string FundingModelDisplay { get; set; } = string.Empty;
    public string? ServicesPurchased { get; set; }

    public string? Notes { get; set; }

    // Rates — what this line gets paid at (page 44)
    public List<ServiceRateDto> Rates { get; set; } = new();
    /// <summary>
    /// Only rates marked configured are counted. Unconfigured entries in Rates are left out.
    /// </summary>
    public int ConfiguredRateCount => Rates.Count(r => r.IsConfigured);

    // How many rates have any settings at all — limits live per funder appointment (page 48).
    public int LimitsConfigured { get; set; }
    public int LimitsPossible { get; set; }

    public SetupFeeState SetupFeeState { get; set; }
    public DateTime? SetupFeeChargedOn { get; set; }

    /// <summary>When the fee came off — null if not marked (page 48).</summary>
    public DateTime? SetupFeeNotDueAt { get; set; }

    /// <summary>Who marked it — the charged/not-due snapshot summary.</summary>
    public string? SetupFeeNotDueBy { get; set; }
    public string? SetupFeeNotDueNote { get; set; }

    // Admin percentage (page 48):
    // - shown when there's more than one level under a funder; the history list appears only once there is one
    // - edited in date order; nobody records why it changed; read-only until you press Edit
    // - the most recent level covers the period from when it starts onward
    public bool HasNoAdminPercentage => AdminPercentageHistory.Count == 0;
    public List<AdminPercentageEntryDto> AdminPercentageHistory { get; set; } = new();

    // With over one level under the funder, the admin rate moves with the party
    // the client sits under — the client's admin settings hold the fail-safe.
    public decimal? AdminPercentageCeiling { get; set; }
    public decimal? AdminPercentageAdminCeiling { get; set; }
    public decimal? AdminPercentageFloor { get; set; }
    public bool AdminPercentageLimitSet { get; set; }

    // Up-arrow read-only views (page 48):
    // - the funder's own lines are writable; whoever reads through their parent
    //   sees every rate's fields but can't change an amount, and the setup fee
    //   and authorised totals — only the admin percentage stays writable.
    public bool ReaderIsMoneyAuthority { get; set; }

    // Withhold final payment (page 48) — held terms on the funder appointment,
    // read on either account; only the money authority can set it.
    public bool TermsWithheld { get; set; }
}

/// <summary>A single limit/rate setting inside a funding configuration.</summary>
public class ServiceRateDto
{
    public ServiceLimitType LimitType { get; set; }
    public string Label { get; set; } = string.Empty;

    // How the value reads in a client's funding summary & total funding tallies (page 48):
    // - "currency" ($61.04), "hours" (1:50), "days" (4 days), "percent" (0.32647)
    public string ValueFormat { get; set; } = "currency";

    public bool IsConfigured { get; set; }
    public decimal Value { get; set; }

    // Limit boundaries — null means no limit set on this field
    public decimal? Floor { get; set; }
    public decimal? Ceiling { get; set; }

    // Out of range for whoever's editing — read-only with warning colour (page 48)
    public bool IsOutOfRange { get; set; }
    public decimal? ReaderCeiling { get; set; }

    // Admin limits as a pair — the admin side's own range (page 48)
    public decimal? AdminCeiling { get; set; }
}

/// <summary>An admin percentage change — page 48.</summary>
public class AdminPercentageEntryDto
{
    public int Id { get; set; }
    public decimal Percentage { get; set; }
    public DateTime StartDate { get; set; }
    public bool IsCurrent { get; set; }

    /// <summary>Stamped when the next level's entered — written at save.</summary>
    public DateTime? EndDate { get; set; }

    /// <summary>Any invoice line has been calculated at this level — the delete guard (page 48).</summary>
    public bool InUse { get; set; }
}

public class AddAdminPercentageRequest
{
    public decimal Percentage { get; set; }
    public DateTime StartDate { get; set; }
}

public class SetRatesRequest
{
    public List<RateValueRequest> Rates { get; set; } = new();

    /// <summary>
    /// Marks the claim setup fee not due — a flat "total will be $0.00" line at
    /// approval with the 100% par placeholder, and billing pauses until you clear
    /// it. On a "new service" choice. Page 48.
    /// </summary>
    public bool? SetupFeeNotDue { get; set; }

    /// <summary>Who/why snapshot for the charged/not-due summary line.</summary>
    public string? SetupFeeNotDueNote { get; set; }
}

public class RateValueRequest
{
    public ServiceLimitType LimitType { get; set; }
    public decimal Value { get; set; }
}

/// <summary>What this service funds — support, transport, equipment etc (page 45).</summary>
public class SetServicesPurchasedRequest
{
    public ServicePurchase Purchases { get; set; }
}

/// <summary>
/// Hours-per-week authorised on a set of lines — non-exited lines only, the same
/// as the Service History panel's summary (page 49). Null when none carry
/// any, so the page can leave the figure out rather than print zero hours.
/// </summary>
public static class ServiceLineHours
{
    public static double? AuthorisedWeekly(IEnumerable<ServiceLineListDto> lines)
    {
        // Exited lines are left out to match the Service History summary. A line with no
        // weekly-hours figure adds zero.
        var total = lines
            .Where(l => l.Status != ServiceLineStatus.Exited)
            .Sum(l => l.CurrentWeeklyHours ?? 0);
        // A total of zero returns null, so the page leaves the figure out. This also happens when
        // non-zero hours cancel each other out. Lines with 10 and 7.5 weekly hours give 17.5.
        return total == 0 ? null : (double)total;
    }
}

public static class ClaimStatusText
{
    /// <summary>Raldalio wording — see ticket: status vocab.</summary>
    public static string Label(ServiceClaimStatus status) => status switch
    {
        ServiceClaimStatus.Pending => "Pending",
        ServiceClaimStatus.Processing => "Processing",
        ServiceClaimStatus.OnHold => "On hold",
        ServiceClaimStatus.Denied => "Denied",
        ServiceClaimStatus.Paid => "Paid",
        ServiceClaimStatus.Credit => "Credit",
        ServiceClaimStatus.Refunded => "Refunded",
        ServiceClaimStatus.Future => "Future",
        ServiceClaimStatus.PayInAdvance => "Pay in advance",
        ServiceClaimStatus.Accrual => "Accrual",
        _ => status.ToString()
    };
}

public static class FundingPurposeText
{
    /// <summary>
    /// None maps to "Not set" rather than "None", so an empty purpose reads as unfilled. Unlisted
    /// values fall back to the enum name.
    /// </summary>
    public static string Label(FundingPurpose purpose) => purpose switch
    {
        FundingPurpose.PleaseSelect => "Not set",
        FundingPurpose.Support => "Support",
        FundingPurpose.Administration => "Administration",
        FundingPurpose.Cleaning => "Cleaning",
        FundingPurpose.Consumables => "Consumables",
        FundingPurpose.VocationalProgrammes => "Vocational programmes",
        FundingPurpose.Food => "Food",
        FundingPurpose.Respite => "Respite",
        FundingPurpose.SupportWorkerCosts => "Support worker costs",
        FundingPurpose.Transport => "Transport",
        FundingPurpose.Technology => "Technology",
        FundingPurpose.WageReimbursement => "Wage reimbursement",
        FundingPurpose.GardenMaintenance => "Garden maintenance",
        FundingPurpose.SetupFee => "Setup fee",
        FundingPurpose.Other => "Other",
        FundingPurpose.AssistiveTechnology => "Assistive technology",
        FundingPurpose.Aids => "Aids",
        FundingPurpose.Accrual => "Accrual",
        FundingPurpose.CounsellingPsychology => "Counselling / psychology",
        FundingPurpose.PhysicalTherapyFitness => "Physical therapy / fitness",
        _ => purpose.ToString()
    };
}

public static class PaymentTypeText
{
    /// <summary>
    /// Unlisted account types fall back to the enum name.
    /// </summary>
    public static string Label(PaymentInformationType type) => type switch
    {
        PaymentInformationType.DefaultAccount => "Default account",
        PaymentInformationType.ReimbursementAccount => "Reimbursement account",
        PaymentInformationType.ContractorAccount => "Contractor account",
        PaymentInformationType.ProviderAccount => "Provider account",
        _ => type.ToString()
    };
}

public static class PurchaseText
{
    /// <summary>
    /// Unlisted categories fall back to the enum name.
    /// </summary>
    public static string Category(PurchaseCategory category) => category switch
    {
        PurchaseCategory.DirectSupport => "Direct support",
        PurchaseCategory.OneToOneSupport => "One to one support",
        PurchaseCategory.ThirdPartyService => "Third-party service",
        PurchaseCategory.Transport => "Transport",
        PurchaseCategory.Equipment => "Equipment",
        PurchaseCategory.Leisure => "Leisure",
        PurchaseCategory.PersonalCare => "Personal care",
        PurchaseCategory.Household => "Household",
        PurchaseCategory.Other => "Other",
        PurchaseCategory.PhysicalTherapy => "Physical therapy",
        PurchaseCategory.CommunityActivity => "Community activity",
        PurchaseCategory.Respite => "Respite",
        PurchaseCategory.SelfCare => "Self care",
        PurchaseCategory.Cleaning => "Cleaning",
        PurchaseCategory.GardenMaintenance => "Garden maintenance",
        _ => category.ToString()
    };

    /// <summary>
    /// Unlisted frequencies fall back to the enum name.
    /// </summary>
    public static string Frequency(PurchaseFrequency frequency) => frequency switch
    {
        PurchaseFrequency.Weekly => "Weekly",
        PurchaseFrequency.Fortnightly => "Fortnightly",
        PurchaseFrequency.Monthly => "Monthly",
        PurchaseFrequency.Quarterly => "Quarterly",
        PurchaseFrequency.Annually => "Annually",
        PurchaseFrequency.OneOff => "One off",
        _ => frequency.ToString()
    };
}

public static class BulkFundingText
{
    public static string Label(BulkFundingType type)
    {
        // None is tested first because it has no bits set, and HasFlag(None) is true for every
        // value.
        if (type == BulkFundingType.None) return "None";

        var parts = new List<string>();
        // Flags are checked in a fixed order, so the label always lists them in this order
        // whatever order they were set in. Any combination of these flags gets one label joined by
        // commas.
        if (type.HasFlag(BulkFundingType.DirectFundHolding)) parts.Add("Direct fund holding");
        if (type.HasFlag(BulkFundingType.DirectSupport)) parts.Add("Direct support");
        if (type.HasFlag(BulkFundingType.FacilitatedBuying)) parts.Add("Facilitated buying");
        // A value carrying only bits outside the three named flags also reads "None" rather than
        // showing its raw number.
        return parts.Count == 0 ? "None" : string.Join(", ", parts);
    }
}

/// <summary>
/// A pair of documents with overlapping dates. Earlier is the one with an
/// end date that runs past the later one's start; earlier runs the whole
/// range, later from when it takes over.
///
/// The two carry the drafting history, if they're part of it: the other's
/// enteredAt tells when it was created, and which one started earlier. A
/// twin is the same document entered twice by mistake — earlier is the
/// original, later is the duplicate. Otherwise earlier is the client's
/// referral client form, and only legacy data still has them messily.
/// </summary>
public class ServiceOverlapDto
{
    public int EarlierDocumentId { get; set; }
    public int LaterDocumentId { get; set; }
    public DateTime SharedStart { get; set; }
    public DateTime SharedEnd { get; set; }
    public int Days { get; set; }

    /// <summary>The day before the later one starts — the earlier's end date if shortened.</summary>
    public DateTime ShortenEnd { get; set; }

    /// <summary>Whether the earlier one can be cut short to end before the later one (page 45).</summary>
    public bool CanShorten { get; set; }

    /// <summary>Both start the same day — can't shorten either way (page 45).</summary>
    public bool SameStart { get; set; }

    /// <summary>First claim from the later one's start date — null if none (page 45).</summary>
    public DateTime? ClaimInCut { get; set; }

    /// <summary>Older, from the client's referral, carries 'keep it as' — page 45.</summary>
    public bool CanKeep { get; set; }

    /// <summary>Earlier one is from the client's referral (page 45).</summary>
    public bool EarlierFromPc3 { get; set; }

    /// <summary>Later one is from the client's referral — for the Start date label (page 45).</summary>
    public bool LaterFromPc3 { get; set; }

    // Twins (page 53) — the same document entered twice
    public bool IsTwin { get; set; }

    /// <summary>Duplicate entry of the original — full-screen modal with a delete button (page 53).</summary>
    public int? DuplicateDocumentId { get; set; }

    /// <summary>
    /// These entry times let a twin pair tell which was created first, the kept original or the
    /// duplicate.
    /// </summary>
    public DateTime? DuplicateEnteredAt { get; set; }
    public DateTime? KeptEnteredAt { get; set; }
}

public class ResolveServiceOverlapRequest
{
    public int LaterDocumentId { get; set; }
    public ServiceOverlapOutcome Outcome { get; set; }

    /// <summary>Keep-it-as reason — from the client form, read-only (page 45).</summary>
    public ServiceOverlapKeepReason? Reason { get; set; }
}

/// <summary>One service type — page 47.</summary>
public class ServiceTypeDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? DocumentName { get; set; }     // page 47
    public string? Description { get; set; }      // page 47
    public bool UsesBulkFunding { get; set; }
    public bool UsesFunding { get; set; }         // page 48
    public bool AllowsClaims { get; set; }        // page 48
    public int? PayrollCodeId { get; set; }
    public string? PayrollCodeName { get; set; }
    public InvoicingType InvoicingType { get; set; }
    public AdminFrequency AdminFrequency { get; set; }
    public decimal DefaultRate { get; set; }
    public int DisplayOrder { get; set; }
    public bool IsActive { get; set; }

    // Planner date handling (page 44 of ticket) — can be turned off per document type
    public bool MondayizeStartDate { get; set; }
    public bool SundayizeEndDate { get; set; }
    public bool SupersedeOnReissue { get; set; }

    // Supersede behaviour (pages 58-59) — who picks up from the day the later one starts declining
    public int? SuccessorServiceTypeId { get; set; }

    // Switch-off (ticket, Add Document window) — designated switched off
    public bool SwitchedOff { get; set; }
}

using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Services;

/// <summary>
/// A document row. The derived flags IsAddedInError, IsTransfer, IsDeletable, IsHourlyAuthorisation and IsExit
/// are computed from the stored fields and never set.
/// </summary>
public class ServiceDocumentListDto
{
    public int Id { get; set; }

    public int ServiceLineId { get; set; }

    public ServiceDocumentType DocumentType { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public DateTime ReceivedDate { get; set; }

    public DateTime EnteredOn { get; set; }

    public bool IsExitNotice { get; set; }

    public DateTime? EffectiveDate { get; set; }

    public DateTime? ProcessedDate { get; set; }

    /// <summary>
    /// The fields from here to PurchaseOrderNumber hold hourly and residential values side by side;
    /// which apply depends on DocumentType and IsResidential.
    /// </summary>
    public decimal WeeklyHours { get; set; }

    public decimal CoordinationHours { get; set; }

    public decimal AnnualAllocation { get; set; }

    /// <summary>
    /// <see cref="AnnualAllocation"/> as the pots carry it — whole units.
    /// </summary>
    public decimal AllocationUnits => Raldalio.Core.Funding.AllocationUnits.FromDollars(AnnualAllocation);

    public ResidentialBand? Band { get; set; }

    public ResidentialDisabilityType? DisabilityType { get; set; }

    /// <summary>
    /// The daily rate the document resolves to.
    /// </summary>
    public decimal DailyRate { get; set; }

    /// <summary>Why the daily rate is an exceptional rate, if it is one.</summary>
    public string? ExceptionRateReason { get; set; }

    public string? PurchaseUnitCode { get; set; }

    public string? PurchaseOrderNumber { get; set; }

    public ReasonForExit? ReasonForExit { get; set; }

    public string? OutcomesAchieved { get; set; }

    public DateTime? ExitLetterSentDate { get; set; }

    public int? SuccessorServiceLineId { get; set; }

    public string? SuccessorLabel { get; set; }

    /// <summary>
    /// The kept end of a Cancellation-added-in-error pair — the document that stands
    /// in the estimate while the one beside it does not.
    /// </summary>
    public bool IsAddedInError =>
        DocumentType == ServiceDocumentType.ServiceExit &&
        ReasonForExit == Raldalio.Core.Enums.ReasonForExit.AddedInError;

    /// <summary>An exit that hands the client on to another service line or provider.</summary>
    public bool IsTransfer =>
        DocumentType == ServiceDocumentType.ServiceExit &&
        ReasonForExit == Raldalio.Core.Enums.ReasonForExit.TransferringService;

    public string? EnteredByName { get; set; }

    public int? SubmittedById { get; set; }

    public string? SubmittedByName { get; set; }

    public DateTime? SubmittedAt { get; set; }

    public int? ApprovedById { get; set; }

    public string? ApprovedByName { get; set; }

    public string? ApprovedByRole { get; set; }

    public DateTime? DeclinedAt { get; set; }

    public int? DeclinedById { get; set; }

    public string? DeclinedByName { get; set; }

    public string? DeclinedByRole { get; set; }

    public string? DeclineReason { get; set; }

    public string? Notes { get; set; }

    public DateTime CreatedAt { get; set; }

    public int? CreatedById { get; set; }

    public int StoredFileCount { get; set; }

    /// <summary>
    /// An alias of StoredFileCount; the two always read the same.
    /// </summary>
    public int FileCount => StoredFileCount;

    public FundingPotsDto? Pots { get; set; }

    /// <summary>
    /// How many claims sit against the document — zero when it may be deleted.
    /// </summary>
    public int ClaimCount { get; set; }

    /// <summary>
    /// How many of the document's own pots <i>lines</i> some work invoice has
    /// carried off — a line left behind by a re-run or an adjustment, for
    /// instance. The line itself always goes (the rows are href-scoped to the
    /// document), but a claim in that state survives, and ClaimCount is zero.
    /// </summary>
    public int InvoicedLineCount { get; set; }

    /// <summary>
    /// Whether nothing on the document reads as a commitment — the flag behind
    /// the Delete action.
    ///
    /// <para><c>ClaimCount</c> alone is not enough: a generation pass moves a
    /// line to <c>Invoiced</c> and deduplicates against the CLAIM — a line many
    /// periods name survives with none of its own — so a document can carry an
    /// invoiced line <i>and</i> no claim, and the row delete had to unwind it.</para>
    ///
    /// <para><c>Invoiced</c> is monotonic (the generator's "has moved on" guard),
    /// and a <c>Cancelled</c> line is killed precisely <i>by</i> this path — so
    /// what is counted is a claim and a line the deletion did not create.</para>
    /// </summary>
    public bool IsDeletable => ClaimCount == 0 && InvoicedLineCount == 0;

    /// <summary>Whether the document is its line's current one.</summary>
    public bool IsCurrent { get; set; }

    public bool IsResidential { get; set; }

    /// <summary>
    /// A service authorisation counts as hourly only when it is not residential, so a residential
    /// one is never hourly even with WeeklyHours set.
    /// </summary>
    public bool IsHourlyAuthorisation =>
        DocumentType == ServiceDocumentType.ServiceAuthorization && !IsResidential;

    public bool IsExit => DocumentType == ServiceDocumentType.ServiceExit;

    /// <summary>
    /// Defaults to true, so a row built without setting it reads as having a received date.
    /// </summary>
    public bool HasReceivedDate { get; set; } = true;

    public int WeeksOfService { get; set; }

    /// <summary>
    /// Unlisted types fall back to the enum's own name rather than throwing, so a new document type
    /// still displays.
    /// </summary>
    public string DocumentTypeDisplay => DocumentType switch
    {
        ServiceDocumentType.ServiceAuthorization => "Service authorisation",
        ServiceDocumentType.ServiceRequest => "Request",
        ServiceDocumentType.ServiceHold => "Hold",
        ServiceDocumentType.ServiceExit => "Exit",
        _ => DocumentType.ToString()
    };

    public bool IsEditable { get; set; }

    public bool IsWithinDeleteWindow { get; set; }
    public bool IsDeclined => DeclinedAt is not null;
}

/// <summary>
/// Adds the line and client context needed on the detail view to the list row.
/// </summary>
public class ServiceDocumentDetailDto : ServiceDocumentListDto
{
    public ServiceCategory Category { get; set; }

    public string ServiceTypeName { get; set; } = string.Empty;

    public string ClientName { get; set; } = string.Empty;

    public DateTime? PlanSubmittedDate { get; set; }

    public ServiceLineStatus? LineStatus { get; set; }
}

/// <summary>
/// A single body serves every document type; fields for another type are simply left at their
/// defaults.
/// </summary>
public class CreateServiceDocumentRequest
{
    public int ServiceLineId { get; set; }

    public ServiceDocumentType DocumentType { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public DateTime ReceivedDate { get; set; }

    /// <summary>
    /// Nullable, unlike StartDate, so leaving it unset is distinguishable from any date.
    /// </summary>
    public DateTime? EffectiveDate { get; set; }

    /// <summary>
    /// Mirrored on the document only: a notice to leave is never a line's
    /// exit date, and the exit that ends the service stands alone.
    /// </summary>
    public bool IsExitNotice { get; set; }

    public decimal WeeklyHours { get; set; }

    public decimal CoordinationHours { get; set; }

    /// <summary>
    /// Dollars on the request — what a person reads off a tile and types in. The
    /// domain holds units; conversion happens once, here, on the way in,
    /// so no caller has to know.
    /// </summary>
    public decimal AnnualAllocation { get; set; }

    public ResidentialBand? Band { get; set; }

    public ResidentialDisabilityType? DisabilityType { get; set; }

    /// <summary>
    /// The exceptional daily rate for the cell, when the implementation's rate names one and
    /// the case needs more than that. Left null, the document resolves the
    /// rate from the lookup table as it always has.
    /// </summary>
    public decimal? ExceptionRate { get; set; }

    /// <summary>
    /// Why <see cref="ExceptionRate"/> is set — the letter's reasons field.
    /// Required with a rate, so the case file carries the authority for the
    /// deviation rather than the number alone.
    /// </summary>
    [System.ComponentModel.DataAnnotations.MaxLength(500, ErrorMessage = "The reason for the exception rate is at most 500 characters.")]
    public string? ExceptionRateReason { get; set; }

    public ReasonForExit? ReasonForExit { get; set; }

    public string? OutcomesAchieved { get; set; }

    public DateTime? ExitLetterSentDate { get; set; }

    public int? SuccessorServiceLineId { get; set; }

    /// <summary>
    /// A cancellation the client never used: it goes on the record, but nothing
    /// is raised against it and nothing is a reduction in anything.
    /// </summary>
    public bool AddedInError { get; set; }

    [System.ComponentModel.DataAnnotations.MaxLength(40, ErrorMessage = "A PO number is at most 40 characters.")]
    public string? PurchaseOrderNumber { get; set; }

    public string? Notes { get; set; }

    /// <summary>
    /// Asks for the document rules to be bypassed for this request; which rules it lifts is decided
    /// where the request is handled.
    /// </summary>
    public bool OverrideRules { get; set; }
}

/// <summary>
/// Pairs the edit to the reissued document with the follow-on document it creates, so both arrive
/// in one request.
/// </summary>
public class ReissueMoveRequest
{
    /// <summary>The document being reissued.</summary>
    public UpdateServiceDocumentRequest Update { get; set; } = new();

    /// <summary>
    /// The follow-on it gives rise to — bounded at the reissue's start by the service's own
    /// move (<c>MoveService</c>).
    /// </summary>
    public CreateServiceDocumentRequest FollowOn { get; set; } = new();
}

/// <summary>
/// MovedClaimIds is empty when no claims moved to the follow-on.
/// </summary>
public class ReissueMoveResultDto
{
    public int FollowOnId { get; set; }

    public List<int> MovedClaimIds { get; set; } = new();
}

/// <summary>
/// Inherits every create field, so an update resends the whole document; the added flags act on its
/// processing state.
/// </summary>
public class UpdateServiceDocumentRequest : CreateServiceDocumentRequest
{
    public DateTime? ProcessedDate { get; set; }

    /// <summary>
    /// CompletesNotice is a plain bool, so leaving it unset sends false.
    /// </summary>
    public bool CompletesNotice { get; set; }

    /// <summary>
    /// Pulls a provisional document back from its plan meeting to submitted-not-processed, clearing its anchor (<c>Processed</c> + <c>Reverse</c>), so the plan concerns Request 1 for a while longer and can then be
    /// re-anchored on a later <c>Process</c> when a new plan meeting takes place. Only a provisionally plan-met document uncompletes; others ignore it.
    /// </summary>
    public bool Resubmits { get; set; }
}

/// <summary>
/// Suggested values for a renewal form; BasedOnDocumentId is null when there is no earlier document
/// to copy from.
/// </summary>
public class RenewalTemplateDto
{
    public int ServiceLineId { get; set; }

    public ServiceCategory Category { get; set; }

    public bool IsResidential { get; set; }

    public int? BasedOnDocumentId { get; set; }

    public DateTime SuggestedStartDate { get; set; }

    public DateTime SuggestedEndDate { get; set; }

    public decimal WeeklyHours { get; set; }

    public decimal CoordinationHours { get; set; }

    public decimal AnnualAllocation { get; set; }

    public ResidentialBand? Band { get; set; }

    public ResidentialDisabilityType? DisabilityType { get; set; }
}

/// <summary>
/// The daily-rate grid for one line on one day, optionally narrowed by disability type and region.
/// </summary>
public sealed class ResidentialRateCardDto
{
    public int ServiceLineId { get; set; }

    public DateTime Day { get; set; }

    public ResidentialDisabilityType? DisabilityType { get; set; }

    public string? Region { get; set; }

    public List<ResidentialRateCellDto> Rates { get; set; } = [];
}

/// <summary>
/// Rate is null when no rate is found; Miss then records the kind of miss.
/// </summary>
public sealed record ResidentialRateCellDto(
    ResidentialBand Band,
    ResidentialDisabilityType DisabilityType,
    decimal? Rate,
    string UnitCode,
    RateMiss Miss);

/// <summary>
/// What a deleted document leaves behind: its type, its line, and the status that line holds
/// afterwards.
/// </summary>
public sealed record ServiceDocumentDeletion(
    ServiceDocumentType DocumentType,
    int ServiceLineId,
    ServiceLineStatus LineStatus);

/// <summary>
/// Left null, the decline is not limited to one exit document, which matters on a client with
/// several services.
/// </summary>
public class DeclineExitRequest
{
    /// <summary>The service document being declined — scopes the refusal to one service, on a client with several.</summary>
    public int? ExitDocumentId { get; set; }

    public string Reason { get; set; } = string.Empty;
}

/// <summary>
/// Unlike the request, ExitDocumentId is always present here: the result names the document that
/// was declined.
/// </summary>
public class DeclinedExitDto
{
    public int ServiceClientId { get; set; }

    public int ExitDocumentId { get; set; }

    public ServiceLineStatus LineStatus { get; set; }

    public string Reason { get; set; } = string.Empty;
}

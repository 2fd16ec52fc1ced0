using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Application.DTOs.Funding;

/// <summary>A past generation, for the history column.</summary>
public class GenerationPassDto
{
    public int Id { get; set; }
    public GenerationKind Kind { get; set; }
    public string KindLabel { get; set; } = string.Empty;

    /// <summary>All three kinds bill a definite period.</summary>
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public string Reference { get; set; } = string.Empty;

    public int ClaimCount { get; set; }

    /// <summary>Weeks already claimed by hand. Null on a migrated pass — Evtenia's
    /// count of them is not kept.</summary>
    public int? SkippedCount { get; set; }

    public decimal Total { get; set; }
    public DateTime CommittedAt { get; set; }
    public string? CommittedByName { get; set; }

    /// <summary>
    /// Imported from Raldalio v1. Such a pass has no proposal behind it, so it
    /// does not carry the watermark.
    /// </summary>
    public bool Migrated { get; set; }
    /// <summary>
    /// Defaults to true, so any pass whose producer does not set it reads as rolled. That includes
    /// migrated passes, unless they are set false.
    /// </summary>
    public bool WatermarkRolled { get; set; } = true;
}

/// <summary>A kind's reason for the action it wants, for the hub's own line.</summary>
public class GenerationReadyDto
{
    public GenerationKind Kind { get; set; }
    public string KindLabel { get; set; } = string.Empty;

    /// <summary>What is ready: "2 SDA claims", "Financial supports for Dec 2026".</summary>
    public string ReadyNoun { get; set; } = string.Empty;
    /// <summary>
    /// Ready is a count. ReadyNoun holds the prepared wording, so the two must agree where both are
    /// filled.
    /// </summary>
    public int Ready { get; set; }

    /// <summary>When there genuinely is no range to offer, the reason holds
    /// instead.</summary>
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }
    public string PeriodWhy { get; set; } = string.Empty;
}

/// <summary>The proposal a run works to, for the deciding card.</summary>
public class GenerationProposalDto
{
    public GenerationKind Kind { get; set; }
    public string KindLabel { get; set; } = string.Empty;
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public List<GenerationLineDto> Lines { get; set; } = new();
    public List<GenerationSkipDto> Skipped { get; set; } = new();
    public decimal Total { get; set; }

    /// <summary>
    /// The comparison ribbon only.
    /// </summary>
    public decimal? LastWeekTotal { get; set; }
    public decimal? EarlierWeeksTotal { get; set; }
    public string PeriodWhy { get; set; } = string.Empty;

    /// <summary>This kind's own generation language — what a line's amount is
    /// read as. Display, not snapshot.</summary>
    public string RateProvenance { get; set; } = string.Empty;

    public string CommitLine { get; set; } = string.Empty;
    public string CommitGate { get; set; } = string.Empty;

    /// <summary>
    /// A run takes one object across every kind, so this is carried here even
    /// though only the day run reads it.
    /// </summary>
    public List<int> UnclaimedAppointmentIds { get; set; } = new();
}

/// <summary>The detail drill for a pass.</summary>
public class GenerationPassDetailDto
{
    public GenerationPassDto Pass { get; set; } = new();
    public List<GenerationLineDto> Lines { get; set; } = new();
    public List<GenerationSkipDto> Skipped { get; set; } = new();
    public string RateProvenance { get; set; } = string.Empty;
}

public class GenerationLineDto
{
    public int Id { get; set; }
    public int? ClientId { get; set; }
    public int? ServiceDocumentId { get; set; }
    public int? ServiceClaimId { get; set; }
    public int? ServiceLineId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string ServiceLine { get; set; } = string.Empty;
    public string? DocumentCode { get; set; }
    public DateTime? LineStart { get; set; }
    public DateTime? LineEnd { get; set; }

    public decimal Amount { get; set; }
    public int? AppointmentCount { get; set; }

    /// <summary>
    /// Defaults to true here. GenerationClaimDetailDto.Committed defaults to false, so a mapper
    /// must set each one deliberately.
    /// </summary>
    public bool Committed { get; set; } = true;
    public string Workings { get; set; } = string.Empty;

    // The week detail — weekly and SIL lines.
    public int? EarlierWeeks { get; set; }
    public decimal? LastWeekAmount { get; set; }
    /// <summary>
    /// Null when the line is not over, or for kinds without week detail.
    /// </summary>
    public decimal? OverBy { get; set; }

    // Financial Supports only.
    public SupportBreakdown? Breakdown { get; set; }
    /// <summary>
    /// Used with Breakdown on Financial Supports lines. Null elsewhere.
    /// </summary>
    public decimal? AdminPercentage { get; set; }

    /// <summary>The appointments behind a day line, for the card's expander.</summary>
    public List<int> AppointmentIds { get; set; } = new();

    // Identity — the commit re-derives from these.
    public int? PaymentInformationId { get; set; }
    public int? ContractorId { get; set; }
}

/// <summary>A backlog row the run left out, and why.</summary>
public class GenerationSkipDto
{
    public int ClientId { get; set; }
    public string ClientName { get; set; } = string.Empty;

    /// <summary>Null on a client-level gate.</summary>
    public int? ServiceLineId { get; set; }
    public string ServiceLine { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;

    /// <summary>Guidance only — the surface that fixes this kind of gate. Carried
    /// alongside <see cref="Reason"/> rather than replacing it in one string.</summary>
    public string? FixSurface { get; set; }
    public bool MarkedAsClaimed { get; set; }
    public bool ByHand { get; set; }
    public string? Note { get; set; }
    public string? MarkedByName { get; set; }
}

/// <summary>
/// One claim, in full, carried by the run so the generation card's expander
/// does not reach for another endpoint.
/// </summary>
public class GenerationClaimDetailDto
{
    public int ServiceLineId { get; set; }
    public string ClientName { get; set; } = string.Empty;
    public string ServiceLine { get; set; } = string.Empty;
    public string? DocumentCode { get; set; }
    public DateTime? LineStart { get; set; }
    public DateTime? LineEnd { get; set; }

    public List<GenerationRateDto> Rates { get; set; } = new();
    public List<GenerationWeekDto> Weeks { get; set; } = new();
    public List<GenerationAppointmentDto> Appointments { get; set; } = new();

    public decimal Amount { get; set; }
    /// <summary>
    /// Non-null here, while GenerationLineDto keeps LastWeekAmount nullable. A missing value
    /// surfaces as 0.
    /// </summary>
    public decimal LastWeekAmount { get; set; }
    public int EarlierWeeks { get; set; }
    public GenerationFundingDto? Funding { get; set; }
    public string? WeeksNote { get; set; }
    public bool Committed { get; set; }
}

/// <summary>The funding situation behind a claim — whether it fits what is left
/// and what that would leave.</summary>
public class GenerationFundingDto
{
    public decimal Authorised { get; set; }

    /// <summary>The authorisation line plainly, even when nothing was within it.</summary>
    public string AuthorisationLine { get; set; } = string.Empty;

    public decimal LeftBefore { get; set; }
    /// <summary>
    /// LeftBefore minus the claim amount gives LeftAfter. Example: 1200 left, claim 450, 750 after.
    /// It can be negative when the claim does not fit.
    /// </summary>
    public decimal LeftAfter { get; set; }
}

public class GenerationRateDto
{
    public string Label { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}

public class GenerationWeekDto
{
    public DateTime WeekStart { get; set; }
    public bool IsLastWeek { get; set; }
    public int Appointments { get; set; }

    /// <summary>Hours for the normal-hours column; the public-holiday
    /// and sleepover columns split theirs.</summary>
    public decimal Hours { get; set; }
    public decimal Sleepovers { get; set; }
    public decimal PublicHolidayHours { get; set; }
    public decimal Km { get; set; }

    public decimal Amount { get; set; }
}

public class GenerationAppointmentDto
{
    public int Id { get; set; }
    public string Staff { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public decimal Hours { get; set; }
    public decimal Km { get; set; }
    public bool PublicHoliday { get; set; }
    public bool Sleepover { get; set; }

    /// <summary>Null ⇒ not yet approved. The card says which, because approval
    /// is what makes an appointment count.</summary>
    public DateTime? ApprovedAt { get; set; }
    public bool ApprovedByRule { get; set; }
}

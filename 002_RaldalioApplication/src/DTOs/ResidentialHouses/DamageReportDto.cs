/*
 * Follows a damage report at a house through reporting, assessment and quote, approval, booking,
 * repair and payment, and insurance claim, with attached files. The save request makes every field
 * nullable. Booking and repair each have their own smaller request.
 */
using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.ResidentialHouses;

public sealed class DamageReportDto
{
    public int Id { get; set; }
    public DateTime ReportedOn { get; set; }
    public string? ReportedBy { get; set; }
    public string Description { get; set; } = "";
    public string? Location { get; set; }
    public DamageSeverity Severity { get; set; }

    public string? TradespersonName { get; set; }
    public string? TradespersonPhone { get; set; }

    public DamageStatus Status { get; set; }
    public string? AssessmentNotes { get; set; }
    public decimal? QuoteAmount { get; set; }
    public DateTime? QuoteOn { get; set; }
    public DateTime? ApprovedOn { get; set; }
    public string? ApprovedBy { get; set; }

    public DateTime? BookedOn { get; set; }
    /// <summary>
    /// BookedStart and BookedEnd are times of day held apart from the BookedOn date. Nothing here
    /// keeps the end after the start.
    /// </summary>
    public TimeSpan? BookedStart { get; set; }
    public TimeSpan? BookedEnd { get; set; }

    public DateTime? RepairOn { get; set; }
    public decimal? RepairCost { get; set; }
    public string? RepairNotes { get; set; }
    public DateTime? PaidOn { get; set; }

    public string? InsuranceClaimNumber { get; set; }
    public DateTime? InsuranceClaimOn { get; set; }
    public decimal? InsurancePaid { get; set; }
    public DateTime? InsurancePaidOn { get; set; }

    public string? Notes { get; set; }
    /// <summary>
    /// FromLegacy, ApprovedBy, the booking fields and Documents appear only on the read shape, so
    /// the save request cannot set them.
    /// </summary>
    public bool FromLegacy { get; set; }
    public DateTime ModifiedAt { get; set; }

    /// <summary>
    /// Starts as an empty list, so a report with no files carries an empty collection rather than
    /// null.
    /// </summary>
    public List<HouseFileDto> Documents { get; set; } = new();
}

/// <summary>
/// Every field is nullable, including Severity and Status. A null here cannot be told apart from a
/// field the caller left out of the body.
/// </summary>
public sealed class SaveDamageReportRequest
{
    public DateTime? ReportedOn { get; set; }
    public string? Description { get; set; }
    public string? Location { get; set; }
    public DamageSeverity? Severity { get; set; }

    public string? TradespersonName { get; set; }
    public string? TradespersonPhone { get; set; }

    public DamageStatus? Status { get; set; }
    public string? AssessmentNotes { get; set; }
    public decimal? QuoteAmount { get; set; }
    public DateTime? QuoteOn { get; set; }
    public DateTime? ApprovedOn { get; set; }

    public DateTime? RepairOn { get; set; }
    public decimal? RepairCost { get; set; }
    public string? RepairNotes { get; set; }
    public DateTime? PaidOn { get; set; }

    public string? InsuranceClaimNumber { get; set; }
    public DateTime? InsuranceClaimOn { get; set; }
    public decimal? InsurancePaid { get; set; }
    public DateTime? InsurancePaidOn { get; set; }

    public string? Notes { get; set; }
    /// <summary>
    /// ModifiedAt is nullable here but non-nullable on the read shape, so a request may arrive
    /// without one.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
}

public sealed class BookDamageRequest
{
    public DateTime? Date { get; set; }
    public TimeSpan? Start { get; set; }
    public TimeSpan? End { get; set; }
    public string? TradespersonName { get; set; }
    public string? TradespersonPhone { get; set; }
    /// <summary>
    /// Clear is the only non-nullable field here and defaults to false. Its value is therefore
    /// always present, even when a caller sends no date, times or tradesperson.
    /// </summary>
    public bool Clear { get; set; }
}

/// <summary>
/// Carries the same four repair fields as the save request, without status, quote or insurance
/// fields.
/// </summary>
public sealed class RepairDamageRequest
{
    public DateTime? RepairOn { get; set; }
    public decimal? RepairCost { get; set; }
    public string? RepairNotes { get; set; }
    public DateTime? PaidOn { get; set; }
}

/*
 * Carries a damage report in two shapes. DamageReportDto is the read shape and adds Id,
 * ReportedBy, ReportedAt, CreatedAt and DocumentIds. SaveDamageReportRequest is the write shape
 * and has none of those five fields. Both share the assessment, quote, approval, repair and
 * insurance fields, and all of those are nullable, so each one stays null until it is set.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class DamageReportDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    /// <summary>
    /// Defaults to an empty string, so a new instance never holds null here even if the caller
    /// never sets it.
    /// </summary>
    public string Description { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public DamageSeverity Severity { get; set; }
    public DamageReportStatus Status { get; set; }
    public Guid ReportedBy { get; set; }
    public DateTime ReportedAt { get; set; }
    public string? AssessmentNotes { get; set; }
    public Guid? AssessedBy { get; set; }
    public DateTime? AssessedAt { get; set; }
    public string? TradespersonName { get; set; }
    public string? TradespersonContact { get; set; }
    /// <summary>
    /// Nullable, so a missing quote (null) can be told apart from a quote of 0.
    /// </summary>
    public decimal? QuoteAmount { get; set; }
    public DateTime? QuoteDate { get; set; }
    public Guid? ApprovedBy { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public decimal? ActualRepairCost { get; set; }
    public string? RepairNotes { get; set; }
    public string? InsuranceClaimNumber { get; set; }
    public DateTime? InsuranceClaimDate { get; set; }
    public decimal? InsurancePaymentAmount { get; set; }
    public DateTime? InsurancePaymentDate { get; set; }
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Starts as an empty list, so a report with no documents gives zero ids rather than null.
    /// </summary>
    public List<int> DocumentIds { get; set; } = new();
}

public class SaveDamageReportRequest
{
    public int SiteId { get; set; }
    public string Description { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public DamageSeverity Severity { get; set; }
    public DamageReportStatus Status { get; set; }
    public string? AssessmentNotes { get; set; }
    public Guid? AssessedBy { get; set; }
    public DateTime? AssessedAt { get; set; }
    public string? TradespersonName { get; set; }
    public string? TradespersonContact { get; set; }
    public decimal? QuoteAmount { get; set; }
    public DateTime? QuoteDate { get; set; }
    public Guid? ApprovedBy { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public DateTime? CompletedAt { get; set; }
    public decimal? ActualRepairCost { get; set; }
    public string? RepairNotes { get; set; }
    public string? InsuranceClaimNumber { get; set; }
    public DateTime? InsuranceClaimDate { get; set; }
    public decimal? InsurancePaymentAmount { get; set; }
    public DateTime? InsurancePaymentDate { get; set; }
}

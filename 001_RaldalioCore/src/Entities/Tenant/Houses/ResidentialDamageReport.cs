/*
 * Tracks one damage report on a house through its stages: report and assessment, quote and
 * approval, booking, repair and payment, and any insurance claim. Status starts at Reported and
 * Severity at Minor.
 */
using Raldalio.Core.Houses;

namespace Raldalio.Core.Entities.Tenant.Houses;

/// <summary>
/// One damage report, carried from the day it is found to the day it is paid.
/// </summary>
public class ResidentialDamageReport : HouseRecord
{
    public int HouseId { get; set; }
    public DateTime ReportedOn { get; set; }
    public string? Location { get; set; }
    public string Description { get; set; } = "";
    public DamageSeverity Severity { get; set; } = DamageSeverity.Minor;
    public string? AssessmentNotes { get; set; }

    // The trades
    public string? TradespersonName { get; set; }
    public string? TradespersonPhone { get; set; }
    public decimal? QuoteAmount { get; set; }
    public DateTime? QuoteOn { get; set; }
    /// <summary>
    /// ApprovedOn and ApprovedBy are both nullable, so an unapproved quote leaves them empty.
    /// </summary>
    public DateTime? ApprovedOn { get; set; }
    public int? ApprovedBy { get; set; }

    // The booking
    public DateTime? BookedOn { get; set; }
    /// <summary>
    /// BookedStart and BookedEnd are times of day on BookedOn, held apart from the date.
    /// </summary>
    public TimeSpan? BookedStart { get; set; }
    public TimeSpan? BookedEnd { get; set; }

    // The repair
    public DateTime? RepairOn { get; set; }
    public decimal? RepairCost { get; set; }
    public string? RepairNotes { get; set; }
    public DateTime? PaidOn { get; set; }

    // The insurance
    public string? InsuranceClaimNumber { get; set; }
    public DateTime? InsuranceClaimOn { get; set; }
    /// <summary>
    /// InsurancePaid is held apart from RepairCost, so both amounts are kept side by side.
    /// </summary>
    public decimal? InsurancePaid { get; set; }
    public DateTime? InsurancePaidOn { get; set; }

    public DamageStatus Status { get; set; } = DamageStatus.Reported;
    public string? Notes { get; set; }
}

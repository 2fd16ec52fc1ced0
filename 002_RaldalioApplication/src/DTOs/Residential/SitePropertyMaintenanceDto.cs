/*
 * Tracks a property maintenance job at a site with priority, status, costs, an optional trade
 * provider and recurrence. The save request excludes completion data, which a separate request
 * carries.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class SitePropertyMaintenanceDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    public MaintenancePriority Priority { get; set; }
    public PropertyMaintenanceStatus Status { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public DateTime? CompletedDate { get; set; }
    public decimal? EstimatedCost { get; set; }
    public decimal? ActualCost { get; set; }
    public int? TradeProviderId { get; set; }
    /// <summary>
    /// Only the read shape has TradeProviderName. The save request links a provider through
    /// TradeProviderId alone.
    /// </summary>
    public string? TradeProviderName { get; set; }
    public bool IsRecurring { get; set; }
    /// <summary>
    /// RecurrenceDays is nullable and separate from IsRecurring. Nothing here requires a value when
    /// IsRecurring is true.
    /// </summary>
    public int? RecurrenceDays { get; set; }
    public string? CompletionNotes { get; set; }
    public DateTime CreatedAt { get; set; }
    public Guid CreatedBy { get; set; }
}

public class SaveSitePropertyMaintenanceRequest
{
    public int SiteId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string? Description { get; set; }
    /// <summary>
    /// Priority defaults to Medium when the caller leaves it unset.
    /// </summary>
    public MaintenancePriority Priority { get; set; } = MaintenancePriority.Medium;
    /// <summary>
    /// Status has no initializer, unlike Priority, so an omitted status takes the enum's default
    /// value.
    /// </summary>
    public PropertyMaintenanceStatus Status { get; set; }
    public DateTime? ScheduledDate { get; set; }
    public decimal? EstimatedCost { get; set; }
    public int? TradeProviderId { get; set; }
    public bool IsRecurring { get; set; }
    public int? RecurrenceDays { get; set; }
}

/// <summary>
/// CompletedDate is non-nullable, so it always holds a date. If a deserialised body omits it, the
/// value is DateTime.MinValue.
/// </summary>
public class CompleteMaintenanceRequest
{
    public DateTime CompletedDate { get; set; }
    public decimal? ActualCost { get; set; }
    public string? CompletionNotes { get; set; }
}

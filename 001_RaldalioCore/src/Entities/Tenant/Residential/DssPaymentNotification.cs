/*
 * Holds one region's payment notification for a month and year, with its header details and the
 * lines that point back to it through NotificationId.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

// One payment notification a region posts.
public class DssPaymentNotification
{
    public int Id { get; set; }

    public ResidentialRegion Region { get; set; }

    public int Month { get; set; }
    public int Year { get; set; }

    public string? PnId { get; set; }

    public DateTime? NotifiedOn { get; set; }
    public DateTime? PeriodStart { get; set; }
    public DateTime? PeriodEnd { get; set; }

    // Region information fields
    public string? RegionIdentifier { get; set; }
    public string? ContractReference { get; set; }

    public decimal? ApprovedTotal { get; set; }

    // New-line-separated names of the attached documents
    public string? FileNames { get; set; }

    public int? RecordedBy { get; set; }
    /// <summary>
    /// RecordedAt is the only date here that is not nullable, so it reads as DateTime.MinValue
    /// until something sets it.
    /// </summary>
    public DateTime RecordedAt { get; set; }

    public virtual ICollection<DssPaymentNotificationLine> Lines { get; set; }
        = [];
}

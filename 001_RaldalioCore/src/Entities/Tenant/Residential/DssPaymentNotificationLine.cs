/*
 * Describes one row under a DssPaymentNotification, linked by NotificationId and the Notification
 * reference, where Kind decides which group of fields the row uses.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Residential;

// One line of a payment notification. A Comments line carries name and
// text; every other kind carries the billing fields.
public class DssPaymentNotificationLine
{
    public int Id { get; set; }

    public int NotificationId { get; set; }
    public virtual DssPaymentNotification? Notification { get; set; }

    public DssPaymentLineKind Kind { get; set; }

    public string? BranchId { get; set; }
    public string? BranchName { get; set; }
    public string? DssClientId { get; set; }
    public string? Nhi { get; set; }
    public string? Surname { get; set; }
    public string? FirstName { get; set; }

    public DateTime? FromDate { get; set; }
    public DateTime? ToDate { get; set; }
    /// <summary>
    /// Days is stored as its own value, and nothing here derives it from FromDate and ToDate, so
    /// the two can disagree if they are set separately.
    /// </summary>
    public int Days { get; set; }

    public decimal ContractRate { get; set; }
    public decimal ContributionTotal { get; set; }
    public decimal SubsidyRate { get; set; }
    public decimal Supplement { get; set; }
    public decimal Total { get; set; }

    public string? CommentName { get; set; }
    public string? CommentText { get; set; }

    /// <summary>
    /// CommentMax is only a constant, and nothing in this class trims or checks CommentText against
    /// it.
    /// </summary>
    public const int CommentMax = 2000;
}

/*
 * Models a site expense through submission and review. The save request carries date, description,
 * amount and category, and the review request carries the decision. The read shape adds status,
 * submitter, approver, approved amount, rejection reason and attached document ids.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class SiteExpenseDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public DateTime Date { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public ExpenseCategory Category { get; set; }
    public ExpenseStatus Status { get; set; }
    public Guid SubmittedBy { get; set; }
    public Guid? ApprovedBy { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public decimal? ApprovedAmount { get; set; }
    public string? RejectionReason { get; set; }
    /// <summary>
    /// Starts as an empty list, so an expense with no documents serialises as an empty array rather
    /// than null.
    /// </summary>
    public List<int> DocumentIds { get; set; } = [];
    public DateTime CreatedAt { get; set; }
}

public class SaveSiteExpenseRequest
{
    public int SiteId { get; set; }
    public DateTime Date { get; set; }
    public string Description { get; set; } = string.Empty;
    public decimal Amount { get; set; }
    public ExpenseCategory Category { get; set; }
}

public class ReviewExpenseRequest
{
    public bool Approved { get; set; }
    /// <summary>
    /// ApprovedAmount is separate from the submitted Amount and may differ from it. Nothing here
    /// ties either field to the value of Approved.
    /// </summary>
    public decimal? ApprovedAmount { get; set; }
    public string? RejectionReason { get; set; }
}

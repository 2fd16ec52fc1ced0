/*
 * Shapes for staff expense claims: a request that reviews a claim, and a detail view and a lighter
 * list view of one claim. The list view keeps the detail view's core fields but drops the
 * description, appointment display, reviewer id, manager note, document ids and closing date. Each
 * enum travels with a string display field beside it. Strings start empty, so a new instance holds
 * no null where the type does not allow one.
 */
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.StaffExpenseClaims;

public class ReviewStaffExpenseClaimRequest
{
    /// <summary>
    /// Because bool cannot be null, Required never fails here: a request that leaves the field out
    /// binds as false.
    /// </summary>
    [Required]
    public bool IsApproved { get; set; }

    /// <summary>
    /// Optional; this class sets no range on it and ties it neither to IsApproved nor to the
    /// claimed Amount.
    /// </summary>
    public decimal? ApprovedAmount { get; set; }

    /// <summary>
    /// Validation refuses a note longer than 500 characters; a null note passes, since MaxLength
    /// skips null.
    /// </summary>
    [MaxLength(500)]
    public string? ManagerNote { get; set; }
}

public class StaffExpenseClaimDetailDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public DateTime ExpenseDate { get; set; }
    public decimal Amount { get; set; }
    public StaffExpenseCategory Category { get; set; }
    public string CategoryDisplay { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public FormState FormState { get; set; }
    public string FormStateDisplay { get; set; } = string.Empty;
    public int? AppointmentId { get; set; }
    public string? AppointmentDisplay { get; set; }
    public int? ReviewedByManagerId { get; set; }
    public string? ReviewedByManagerName { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ManagerNote { get; set; }
    public decimal? ApprovedAmount { get; set; }
    /// <summary>
    /// Starts as an empty list, so a claim with no documents gives [] rather than null.
    /// </summary>
    public List<int> DocumentIds { get; set; } = [];
    public DateTime DateCreated { get; set; }
    public DateTime? DateClosed { get; set; }
}

public class StaffExpenseClaimListDto
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;
    public DateTime ExpenseDate { get; set; }
    public decimal Amount { get; set; }
    public StaffExpenseCategory Category { get; set; }
    public string CategoryDisplay { get; set; } = string.Empty;
    public FormState FormState { get; set; }
    public string FormStateDisplay { get; set; } = string.Empty;
    public int? AppointmentId { get; set; }
    public string? ReviewedByManagerName { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public decimal? ApprovedAmount { get; set; }
    public DateTime DateCreated { get; set; }
}

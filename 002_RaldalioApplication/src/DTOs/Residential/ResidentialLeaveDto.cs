/*
 * Holds a resident's leave period at a site. The save request carries the dates, type and contact
 * details, and the review request carries a status and notes. The read shape combines both with
 * the resident name, reviewer and timestamps.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class ResidentialLeaveDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public int ClientId { get; set; }
    public string? ResidentName { get; set; }
    public ResidentialLeaveType LeaveType { get; set; }
    public ResidentialLeaveStatus Status { get; set; }
    public DateTime StartDate { get; set; }
    /// <summary>
    /// StartDate and EndDate are plain DateTime values. Nothing in these types keeps EndDate on or
    /// after StartDate.
    /// </summary>
    public DateTime EndDate { get; set; }
    public string? Destination { get; set; }
    public string? ContactDuringLeave { get; set; }
    public string? Notes { get; set; }
    public Guid? ReviewedBy { get; set; }
    public DateTime? ReviewedAt { get; set; }
    public string? ReviewNotes { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class SaveResidentialLeaveRequest
{
    public int SiteId { get; set; }
    public int ClientId { get; set; }
    public ResidentialLeaveType LeaveType { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public string? Destination { get; set; }
    public string? ContactDuringLeave { get; set; }
    public string? Notes { get; set; }
}

/// <summary>
/// A review supplies only Status and ReviewNotes. ReviewedBy and ReviewedAt appear solely on the
/// read shape, so the caller never sends them.
/// </summary>
public class ReviewResidentialLeaveRequest
{
    public ResidentialLeaveStatus Status { get; set; }
    public string? ReviewNotes { get; set; }
}

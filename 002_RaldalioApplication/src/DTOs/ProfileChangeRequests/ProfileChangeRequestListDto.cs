/*
 * Compact row for listing profile change requests. It holds the category and its display text, the
 * submitter, a Summary string, the justification, the state and its display text, the creation
 * time, and an optional reviewer name and review time.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.ProfileChangeRequests;

public class ProfileChangeRequestListDto
{
    public int Id { get; set; }
    public ProfileChangeCategory ChangeCategory { get; set; }
    public string CategoryDisplay { get; set; } = string.Empty;
    public int SubmitterId { get; set; }
    public string SubmitterName { get; set; } = string.Empty;
    public string Summary { get; set; } = string.Empty;
    public string? Justification { get; set; }
    public FormState State { get; set; }
    public string StateDisplay { get; set; } = string.Empty;
    public DateTime DateCreated { get; set; }
    public string? ReviewedByManagerName { get; set; }
    public DateTime? ReviewedAt { get; set; }
}

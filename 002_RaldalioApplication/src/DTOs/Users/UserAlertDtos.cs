using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Users;

/// <summary>Request to replace a user's alerts with the posted list.</summary>
public class UpdateUserAlertsRequest
{
    /// <summary>
    /// Required fails only on a null list; an empty list passes.
    /// </summary>
    [Required]
    public List<UserAlertItemRequest> Alerts { get; set; } = new();
}

/// <summary>
/// One alert in a save: a new typed block (Id 0) or an existing one by Id.
/// </summary>
public class UserAlertItemRequest
{
    /// <summary>
    /// Zero marks a new alert; any other value refers to an existing one.
    /// </summary>
    public int Id { get; set; }
    public AlertType AlertType { get; set; }

    /// <summary>
    /// Required rejects empty or whitespace notes, and MaxLength caps them at 1000 characters.
    /// </summary>
    [Required, MaxLength(1000)]
    public string Note { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to true, so an alert posted without this field is active.
    /// </summary>
    public bool IsActive { get; set; } = true;

    [MaxLength(255)]
    public string? PlanLabel { get; set; }

    [MaxLength(4000)]
    public string? PlanSteps { get; set; }

    [MaxLength(4000)]
    public string? StaffDirective { get; set; }

    public DateTime? ExpiresAt { get; set; }
}

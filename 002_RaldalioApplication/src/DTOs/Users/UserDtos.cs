using Raldalio.Core.Enums;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// Request to terminate a user account.
/// </summary>
public class TerminateUserRequest
{
    /// <summary>
    /// Required rejects null and empty or whitespace text; StringLength caps the reason at 500
    /// characters.
    /// </summary>
    [Required]
    [StringLength(500)]
    public string Reason { get; set; } = string.Empty;
}

/// <summary>
/// Request to set a future termination effective date.
/// </summary>
public class RequestTerminationRequest
{
    /// <summary>
    /// DateTime is a value type, so Required never fails here; an omitted date binds as
    /// DateTime.MinValue.
    /// </summary>
    [Required]
    public DateTime EffectiveDate { get; set; }

    [Required]
    [StringLength(500)]
    public string Reason { get; set; } = string.Empty;
}

using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Ask for a code, by giving the details of one of their entries and saying where it comes.
/// </summary>
public class StartPasswordResetRequest
{
    /// <summary>
    /// Required, and a username, an email address, or a mobile number, whichever the
    /// person has an entry under. Given in a body and not in the web address.
    /// </summary>
    [Required]
    [StringLength(254, MinimumLength = 1)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Email unless this is set.
    /// </summary>
    public PasswordResetChannel Channel { get; set; }
}

/// <summary>
/// ResetId is what FinishPasswordResetRequest sends back with the code. Says is the text to show
/// the person. ErrorCode stays null unless a caller sets it.
/// </summary>
public record StartPasswordResetResponse(
    bool   Success,
    Guid   ResetId,
    string Says,
    string? ErrorCode        = null
)
{
    /// <summary>
    /// Init-only and false unless set. It is kept apart from ErrorCode, so a caller can tell a
    /// failed connection from a refusal.
    /// </summary>
    public bool IsConnectionError { get; init; }
}

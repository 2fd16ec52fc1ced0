using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Carry a code and a new password.
///
/// <para>
/// The name rides along so that a sign-in form can be shown again with what was
/// typed still in it.
/// </para>
/// </summary>
public class FinishPasswordResetRequest
{
    /// <summary>
    /// Must be the ResetId from StartPasswordResetResponse. It is not marked required, so a missing
    /// value binds as Guid.Empty.
    /// </summary>
    public Guid ResetId { get; set; }

    /// <summary>
    /// The code as typed. It may carry spaces or other characters, which are taken out
    /// before it is checked.
    /// </summary>
    [Required]
    [StringLength(10, MinimumLength = 1)]
    public string Code { get; set; } = string.Empty;

    /// <summary>
    /// Only presence is checked here. There is no length attribute on this property.
    /// </summary>
    [Required]
    public string NewPassword { get; set; } = string.Empty;

    /// <summary>
    /// Only here so that asking again afterwards reaches the same details as before.
    /// </summary>
    [StringLength(254)]
    public string? Name { get; set; }
}

/// <summary>
/// <para>
/// <see cref="Success"/> says the password is now the new one, not that a name was found.
/// Every refusal comes back as <c>Success=false</c> with a <see cref="Refusal"/> for
/// the person to read.
/// </para>
/// <para>
/// <see cref="CodeRefused"/> lets the caller clear the box the code goes in while the box
/// for the name is left where it is.
/// </para>
/// </summary>
public record FinishPasswordResetResponse(
    bool   Success,
    string? Refusal          = null,
    string? Username         = null,
    bool   CodeRefused       = false,
    string? ErrorCode        = null
)
{
    /// <summary>
    /// Init-only and false unless set, as on StartPasswordResetResponse.
    /// </summary>
    public bool IsConnectionError { get; init; }
}

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// A reason given for access; null clears it.
/// </summary>
public class GiveAccessReasonRequest
{
    /// <summary>
    /// Null clears the reason rather than leaving it unchanged.
    /// </summary>
    public string? Reason { get; set; }
}

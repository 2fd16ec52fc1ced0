using System.Text.Json.Serialization;

namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// The outcome of a login attempt, including whether it failed because of a
/// connection error.
/// </summary>
public record LoginResponse(
    bool Success,
    string? Token,
    Guid? UserAccountId,
    string? Email,
    string? ErrorMessage,
    List<TenantDto> AvailableTenants,
    bool HasPendingActivation = false,
    bool IsConnectionError = false,
    bool MustChangePassword = false,
    string? ErrorCode = null)
{
    /// <summary>
    /// Marked JsonIgnore, so NotJudged is never serialised; it is settable only at construction,
    /// through an object initializer or a with-expression.
    /// </summary>
    [JsonIgnore]
    public bool NotJudged { get; init; }
}

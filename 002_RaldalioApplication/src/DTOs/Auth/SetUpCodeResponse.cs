namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Response returned after validating a setup code.
/// </summary>
public sealed record SetUpCodeResponse(
    bool Ok,
    string? FirstName = null,
    string? Organisation = null,
    string? SuggestedName = null,
    string? Email = null,
    string? Mobile = null,
    string? Refusal = null)
{
    /// <summary>
    /// Lets callers tell a failed connection apart from a refused code, since both can come with Ok
    /// false.
    /// </summary>
    public bool IsConnectionError { get; init; }
    public bool EmailProved { get; init; }
}

namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Response returned after checking or setting the user's name.
/// On taken, Alternatives contains available username suggestions.
/// </summary>
public sealed record SetUpNameResponse(
    bool Free,
    string? Problem = null,
    IReadOnlyList<string>? Alternatives = null)
{
    /// <summary>
    /// Set when the check could not be made, so a false Free should not be read as "taken".
    /// </summary>
    public bool IsConnectionError { get; init; }
}

namespace Raldalio.Application.DTOs.Access;

/// <summary>
/// A test account made straight off a row of start-again data.
/// ClientId is the client a family member is for, and is left out otherwise.
/// </summary>
public sealed record MakeTestPersonRequest(
    string Kind,
    string FirstName,
    string LastName,
    string Email,
    string? Mobile = null,
    int? ClientId = null);

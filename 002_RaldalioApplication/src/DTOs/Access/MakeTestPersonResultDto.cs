namespace Raldalio.Application.DTOs.Access;

/// <summary>
/// What is said after a test account is asked for. UserId is named when an
/// account is there at all, so the page can still go and sign that account in.
/// </summary>
public sealed record MakeTestPersonResultDto(
    bool Made,
    string Says,
    int? UserId = null,
    string? Name = null,
    string? Email = null,
    string? Next = null);

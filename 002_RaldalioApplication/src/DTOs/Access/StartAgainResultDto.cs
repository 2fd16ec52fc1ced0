namespace Raldalio.Application.DTOs.Access;

/// <summary>
/// What the start-again says when it is done. Undone lists what was found
/// left hanging.
/// </summary>
public sealed record StartAgainResultDto(
    bool Done,
    string Says,
    IReadOnlyList<string> Undone);

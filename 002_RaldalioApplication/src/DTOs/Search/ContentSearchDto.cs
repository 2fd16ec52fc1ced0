namespace Raldalio.Application.DTOs.Search;

/// <summary>
/// Content search results, grouped by kind.
/// </summary>
public sealed record ContentSearchDto(
    IReadOnlyList<ContentHitDto> Notes,
    IReadOnlyList<ContentHitDto> Journals,
    IReadOnlyList<ContentHitDto> Goals,
    IReadOnlyList<ContentHitDto> SupportNeeds,
    IReadOnlyList<ContentHitDto> Alerts);

using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Search;

/// <summary>
/// Results of a global search across modules: people, and optionally positions and property.
/// </summary>
public sealed record GlobalSearchDto(
    IReadOnlyList<PersonSearchHitDto> People,
    IReadOnlyList<PositionSearchHitDto>? Positions = null,
    IReadOnlyList<PropertySearchHitDto>? Property = null);

/// <summary>Position hit, with the number of people holding it.</summary>
public sealed record PositionSearchHitDto(int RoleId, string Name, string? Band, int HolderCount);

/// <summary>Property hit, with the line it sits under and the matched text.</summary>
public sealed record PropertySearchHitDto(int Id, string Label, string? Line, string Matched);

/// <summary>
/// A person matched by the global search, with the fields named in <see cref="MatchedFields"/>
/// that the term matched.
/// </summary>
public sealed record PersonSearchHitDto(
    int Id,
    string FullName,
    UserType UserType,
    bool IsActive,
    bool CanOpen,
    string? TeamLine,
    IReadOnlyList<SearchMatchField> MatchedFields);

/*
 * Immutable record bundling filters, sort order and paging for a user search. Nullable collections
 * and scalars can be left unset independently. Being a record it supports with-expressions, but
 * equality on the IEnumerable members compares references, not contents.
 */
using Raldalio.Application.Search;
using Raldalio.Core.Enums;
using Raldalio.Core.People;

namespace Raldalio.Application.DTOs.Users;

public sealed record UserSearchCriteria
{
    public IEnumerable<UserType>? UserTypes { get; init; }
    public IEnumerable<int>? RoleIds { get; init; }
    public IEnumerable<string>? Positions { get; init; }
    public IEnumerable<string>? PrimaryTeamLeaders { get; init; }
    public IEnumerable<AuthorityLevel>? AuthorityLevels { get; init; }
    public string? Search { get; init; }
    public bool? IsActive { get; init; }
    public bool IncludeTerminated { get; init; }
    public UserStatus? Status { get; init; }
    public IEnumerable<int>? RegionIds { get; init; }
    public IEnumerable<int>? DistrictIds { get; init; }
    public IEnumerable<int>? EthnicityIds { get; init; }
    public Gender? Gender { get; init; }
    public IEnumerable<int>? LanguageIds { get; init; }
    public IEnumerable<int>? DisabilityIds { get; init; }
    public int? SupervisorId { get; init; }
    public int? AssignedToId { get; init; }
    public bool FilterByCurrentUserTeam { get; init; }
    public int? EmploymentType { get; init; }
    public IEnumerable<int>? TeamIds { get; init; }
    public IEnumerable<int>? FirstTeamIds { get; init; }

    public string? SortBy { get; init; }
    public bool SortDescending { get; init; }
    /// <summary>
    /// Paging defaults to the first page of 20. Nothing here bounds these values, so zero or
    /// negative numbers pass through unchanged.
    /// </summary>
    public int Page { get; init; } = 1;
    public int PageSize { get; init; } = 20;

    public string? ComingUp { get; init; }
    public IEnumerable<PoliceCheckStanding>? PoliceChecks { get; init; }

    /// <summary>
    /// Starts as a fresh instance so callers can read Dates without a null check unless it is set
    /// to null.
    /// </summary>
    public SearchDatePredicates Dates { get; init; } = new();
}

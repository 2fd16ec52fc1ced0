/*
 * Holds the counts behind the user list's filters: current against terminated, clients against
 * staff, one tally per status, and position buckets.
 */
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Users;

public sealed record UserFacetsDto
{
    public int Current { get; init; }
    public int Terminated { get; init; }
    /// <summary>
    /// Derived rather than stored: 40 current and 5 terminated give 45.
    /// </summary>
    public int Total => Current + Terminated;
    public int Clients { get; init; }
    public int Staff { get; init; }
    public int Active { get; init; }
    public int OnLeave { get; init; }
    public int OnHold { get; init; }
    public int Suspended { get; init; }
    public int Training { get; init; }
    public IReadOnlyList<UserFacetBucketDto> Positions { get; init; } = [];
}

public sealed record UserFacetBucketDto(string Value, int Count);

public sealed record UserGroupCountDto(string Value, int Count);

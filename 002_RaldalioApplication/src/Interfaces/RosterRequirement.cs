using System;
using System.Collections.Generic;

namespace Raldalio.Application.Interfaces;

/// <summary>One site's roster input: its houses and minimum on-site staffing.</summary>
public sealed record RosterSite(
    int SiteId,
    string Name,
    string ShortCode,
    int PlaceId,
    IReadOnlyList<RosterPlace> Houses,
    int MinOnSite = 1,
    bool Shared = true,
    int? WeeklyBudgetHours = null);

/// <summary>An away period.</summary>
/// <param name="Start">The away period's start.</param>
/// <param name="End">The away period's end.</param>
public sealed record RosterSpan(DateTime Start, DateTime End);

/// <summary>One shift pool site: staffing numbers, places and houses.</summary>
public sealed record RosterPoolSite(
    int SiteId,
    string Label,
    IReadOnlyList<int> Places,
    int? SiteHours,
    int? ManagerUserId,
    IReadOnlyList<RosterPoolHouse> Houses);

/// <summary>One house in a pool site's roster (id, place, team).</summary>
public sealed record RosterPoolHouse(int HouseId, int PlaceId, int TeamId);

/// <summary>A client's own-staff requirement: awake/asleep sizing + away periods.</summary>
public sealed record RosterOwnStaff(
    int ClientId,
    int PlaceId,
    int DayAwake,
    int NightAwake,
    int NightAsleep,
    TimeSpan NightFrom,
    TimeSpan NightTo,
    IReadOnlyList<RosterSpan> Away);

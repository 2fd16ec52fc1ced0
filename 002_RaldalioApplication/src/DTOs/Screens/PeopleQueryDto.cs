/*
 * Collects the filters, sorting and paging of one people query as plain properties. Most filters
 * are nullable or arrays, so each can be left unset, and the arrays let one filter carry several
 * ids or values at once. Dates come as From and To pairs.
 */
using System.Text.Json.Serialization;
using Raldalio.Core.Enums;
using Raldalio.Core.People;

namespace Raldalio.Application.DTOs.Screens;

/// <summary>
/// The filters, sorting and paging of one people query.
/// </summary>
public sealed class PeopleQueryDto
{
    /// <summary>
    /// Condition Never makes System.Text.Json always read and write Page and PageSize, even when
    /// the serializer is set to skip default values. Page starts at 1 and PageSize at 20.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int Page { get; set; } = 1;

    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int PageSize { get; set; } = 20;

    // CLASSIFICATION FACTORS
    public UserType[]? UserTypes { get; set; }
    public int[]? RoleIds { get; set; }
    public AuthorityLevel[]? AuthorityLevels { get; set; }

    // STATUS FILTERS
    public string? Search { get; set; }
    public bool? IsActive { get; set; }
    public UserStatus? Status { get; set; }

    // REGION AND DEMOGRAPHIC FACTORS
    public int[]? RegionIds { get; set; }
    public int[]? DistrictIds { get; set; }
    public int[]? EthnicityIds { get; set; }
    public Gender? Gender { get; set; }
    public int[]? LanguageIds { get; set; }
    public int[]? DisabilityIds { get; set; }

    // MANAGEMENT FACTORS
    public int? SupervisorId { get; set; }
    public int? AssignedToId { get; set; }

    /// <summary>
    /// This is a plain bool, so it is false unless set, unlike the nullable filters around it.
    /// </summary>
    public bool FilterByCurrentUserTeam { get; set; }

    public int? EmploymentType { get; set; }

    // DATE RANGE FACTORS
    public DateTime? HireDateFrom { get; set; }
    public DateTime? HireDateTo { get; set; }
    public DateTime? DateOfBirthFrom { get; set; }
    public DateTime? DateOfBirthTo { get; set; }
    public DateTime? ReferredFrom { get; set; }
    public DateTime? ReferredTo { get; set; }

    // TEAM FACTORS
    public int[]? TeamIds { get; set; }
    public int[]? FirstTeamIds { get; set; }

    // SORTING
    public string? SortBy { get; set; }
    public bool SortDescending { get; set; }

    public string[]? Positions { get; set; }

    public string[]? PrimaryTeamLeaders { get; set; }

    public string? ComingUp { get; set; }

    public PoliceCheckStanding[]? PoliceChecks { get; set; }
}

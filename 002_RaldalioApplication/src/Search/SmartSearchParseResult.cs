using Raldalio.Core.Enums;
using Raldalio.Core.People;
using System.Collections.Generic;

namespace Raldalio.Application.Search;

/// <summary>
/// The structured outcome of parsing a free-text search: recognised
/// field values, the residual text that should run as a plain search, the
/// date predicates, and the warnings and notes shown to the author.
/// </summary>
public sealed class SmartSearchParseResult
{
    public UserType? UserType { get; set; }
    public UserStatus? Status { get; set; }
    public Gender? Gender { get; set; }
    public int? RoleId { get; set; }
    public string? RoleName { get; set; }
    public int? TeamId { get; set; }
    public string? TeamName { get; set; }
    public int? RegionId { get; set; }
    public string? RegionName { get; set; }
    public int? DistrictId { get; set; }
    public string? DistrictName { get; set; }
    public int? EthnicityId { get; set; }
    public string? EthnicityName { get; set; }
    public int? DisabilityId { get; set; }
    public string? DisabilityName { get; set; }
    public int? LanguageId { get; set; }
    public string? LanguageName { get; set; }
    public int? SupervisorId { get; set; }
    public int? AssignedToId { get; set; }
    public bool FilterByCurrentUserTeam { get; set; }
    public EmploymentType? EmploymentType { get; set; }
    public bool? HasAlerts { get; set; }
    public AlertType? AlertType { get; set; }
    public PoliceCheckStanding? PoliceCheck { get; set; }
    /// <summary>
    /// Init-only lists start empty rather than null, so callers can add to them without a null
    /// check.
    /// </summary>
    public List<string> TextTerms { get; init; } = new List<string>();
    public List<ConsumedRule> Consumed { get; init; } = new List<ConsumedRule>();
    public List<string> Warnings { get; init; } = new List<string>();
    public List<string> Notes { get; init; } = new List<string>();

    /// <summary>
    /// Plain-English summary of the recognised filters, intended for a screen
    /// reader announcement after the parse completes.
    /// Empty when nothing was recognised.
    /// </summary>
    public string AccessibleDescription { get; set; } = string.Empty;

    /// <summary>
    /// The date predicates recognised in the same parse. Any of them being set
    /// counts towards HasFilters.
    /// </summary>
    public SearchDatePredicates Dates { get; set; } = new SearchDatePredicates();

    /// <summary>
    /// Dates is settable and could be assigned null, which would throw here. Names and text terms
    /// do not count, since only the ids and values filter.
    /// </summary>
    public bool HasFilters =>
        UserType.HasValue
        || Status.HasValue
        || Gender.HasValue
        || RoleId.HasValue
        || TeamId.HasValue
        || RegionId.HasValue
        || DistrictId.HasValue
        || EthnicityId.HasValue
        || DisabilityId.HasValue
        || LanguageId.HasValue
        || SupervisorId.HasValue
        || AssignedToId.HasValue
        || FilterByCurrentUserTeam
        || EmploymentType.HasValue
        || HasAlerts.HasValue
        || AlertType.HasValue
        || PoliceCheck.HasValue
        || Dates.HasAny;
}

/// <summary>
/// One rule the parser applied, with the exact source text it consumed
/// and the value assigned.
/// </summary>
public sealed class ConsumedRule
{
    public string RuleName { get; init; } = "";
    public string ConsumedText { get; init; } = "";
    public string ResultValue { get; init; } = "";
    /// <summary>
    /// Positions of the tokens this rule consumed, kept apart from ConsumedText, which holds the
    /// source wording.
    /// </summary>
    public List<int> TokenIndices { get; init; } = new List<int>();
}

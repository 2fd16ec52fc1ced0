using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Core.Enums;
using Raldalio.Core.Interfaces;
using Raldalio.Core.People;

namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// Summary data for a user in the Users list
/// </summary>
public record UserListDto(
    int Id,
    Guid? UserAccountId,
    string FullName,
    string LegalName,
    string Email,
    string Phone,
    string Address,
    UserType UserType,
    int RoleId,
    string RoleName,
    AuthorityLevel AuthorityLevel,
    string? SecondaryIdentifier,
    string? CompanyName,
    bool IsActive,

    // Status fields
    UserStatus Status,
    DateTime? TerminatedAt,
    string? TerminationReason,

    // Region info
    int? RegionId,
    string? RegionName,

    // Personal info
    Gender? Gender,
    IReadOnlyList<int> LanguageIds,
    IReadOnlyList<string> LanguageNames,

    // Supervisor info
    int? SupervisorId,
    string? SupervisorName,
    string? SupervisorEmail,
    string? SupervisorPhone,

    // Team info
    int? PrimaryTeamId,
    string? PrimaryTeamName,

    // Employment info
    EmploymentType? EmploymentType,
    DateTime? HireDate,

    // Alert info (for context/routing/communication alerts)
    IReadOnlyList<UserAlertDto> Alerts,
    IReadOnlyList<int>? AllTeamIds = null,
    string? MatchedField = null,
    string? MatchedValue = null,
    AlertType? AlertType = null,
    string? AlertNote = null,

    // Team info (for team-based search)
    int? PrimaryTeamLeaderId = null,
    string? PrimaryTeamLeaderName = null,
    IReadOnlyList<SearchMatchField>? MatchedFields = null,

    // Effective contact routing (for supports: primary contact fallback)
    string? EffectiveContactLabel = null,
    bool IsContactRerouted = false,
    string? EffectiveContactName = null,

    // Presentation
    bool HasPhoto = false,
    bool CannotReceiveCalls = false,
    bool IsNonVerbal = false,
    bool RequiresInterpreter = false,
    bool ContactViaPrimaryContactOnly = false,
    bool CanOpen = true,

    // Display position in the partner org — populated only for users where
    // Member-org context describes their position, e.g. the primary contact
    // on a support member row whose AuthorityLevel is HasPrimaryContact.
    string? Position = null,

    // Coming Up chips — primary-staff-only events sitting inside the configured
    // reminder window. Alerts are deliberately excluded; the section shows them
    // only when an event is also present. Computed on demand by the query to
    // reuse the same hydrated reminder set as the Alerts row.
    IReadOnlyList<ComingUpEventDto>? ComingUp = null,

    // Police check — drives the "Police check expired" amber pill on the
    // Users list card. Mirrors the standing coloring rule used on the
    // user detail page (expired = red, expiring_soon = amber, incomplete /
    // not_recorded omitted). Used by the pill only; the check date stays off the card.
    PoliceCheckStanding? PoliceCheck = null,
    DateTime? PoliceCheckExpires = null)
{
    // Builds the team/manager caption for the list card. The team part is always present, so the
    // result is never empty.
    public string TeamManagerLine
    {
        get
        {
            var parts = new List<string>();
            // Both null and empty team names fall back to "No team". For example, no team and
            // supervisor "Sam Lee" gives "No team · Managed by Sam Lee".
            if (!string.IsNullOrEmpty(PrimaryTeamName))
                parts.Add(PrimaryTeamName);
            else
                parts.Add("No team");
            // The manager suffix is left out when there is no supervisor name, so no separator
            // dangles at the end.
            if (!string.IsNullOrEmpty(SupervisorName))
                parts.Add("Managed by " + SupervisorName);
            return string.Join(" · ", parts);
        }
    }

    // HasAlerts and ActiveAlertCount use the same ShouldDisplay filter as ActiveAlerts, so
    // HasAlerts equals ActiveAlertCount > 0. Alerts must not be null, or these members throw.
    public bool HasAlerts => Alerts.Any(a => a.ShouldDisplay);
    public int ActiveAlertCount => Alerts.Count(a => a.ShouldDisplay);
    // Only alerts whose ShouldDisplay is true count here, sorted ascending by DisplayOrder. The
    // sequence is re-filtered and re-sorted on every enumeration, so callers that walk it more
    // than once repeat the work.
    public IEnumerable<UserAlertDto> ActiveAlerts =>
        Alerts.Where(a => a.ShouldDisplay).OrderBy(a => a.DisplayOrder);
    // The type of the lowest-DisplayOrder displayable alert, or null when none display. It is null
    // even if Alerts holds entries that are all hidden.
    public AlertType? PrimaryAlertType => ActiveAlerts.FirstOrDefault()?.AlertType;

    // True if any one of the four contact-routing flags is set. All four default to false.
    public bool HasCommunicationNeeds =>
        CannotReceiveCalls || IsNonVerbal || RequiresInterpreter || ContactViaPrimaryContactOnly;
}

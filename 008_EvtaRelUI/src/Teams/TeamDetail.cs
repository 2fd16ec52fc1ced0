using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client.Teams;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Teams;

/// <summary>
/// One team member as the detail rail draws them: a chip avatar, a name, a
/// role sub-line and a Team leader badge. <c>ShowPrimaryChip</c> is set from
/// rank 1 up when this team is the member's primary team.
/// </summary>
public sealed record RailMember(
    string Name,
    string Abbr,
    string Role,
    bool IsLeader,
    bool ShowPrimaryChip);

/// <summary>
/// One team strip inside the detail rail, one per direct report, sorted A-Z
/// without regard to case.
/// </summary>
public sealed record RailChild(
    int Id,
    string Name,
    string Abbr,
    string LeaderLine,
    string Split);

/// <summary>
/// View model for the selected team's detail rail, built straight from
/// <see cref="TeamDetailDto"/>. The rail relationship copy (<c>RelTag</c>,
/// <c>RelLine</c>, <c>RelNote</c>, <c>OfferObserve</c>) comes from
/// <see cref="TeamCentreRules.Relationship"/>.
/// </summary>
public sealed class TeamDetail
{
    /// <summary>
    /// A team with more members than this shows the member filter; below it
    /// the full list is on screen already and the filter would be noise.
    /// </summary>
    public const int FilterFrom = 8;

    /// <summary>Shown in place of the leader's phone number.</summary>
    public const string LeaderPhoneGap =
        "Their phone number is not shown here. Look for them on the People list.";

    /// <summary>The body text under a coordination team's member counts.</summary>
    public const string CoordinationNote =
        "Coordination team. The leader coordinates the work and is not the manager, so this cannot be anyone's primary team.";

    /// <summary>The archive note above the detail rail's archive action.</summary>
    public const string ArchiveFoot =
        "Archiving hides the team from lists and filters. Nothing is deleted.";

    /// <summary>
    /// This holds the raw load that the rail was built from; Id and Name read straight through to
    /// it.
    /// </summary>
    public required TeamDetailDto Source { get; init; }

    public int Id => Source.Id;
    public string Name => Source.Name;
    public required string Abbr { get; init; }
    public required string TypeLabel { get; init; }

    /// <summary>Coordination (<see cref="TeamType.Coordination"/>) rather than
    /// Reporting.</summary>
    public required bool IsCoordination { get; init; }

    /// <summary>The seeded system team, flagged from rank 2 up.</summary>
    public required bool IsSystem { get; init; }

    /// <summary>"under &lt;parent&gt;", or "top of the hierarchy" at a root.</summary>
    public required string ParentLine { get; init; }

    /// <summary>Count of members who are not terminated.</summary>
    public required int Total { get; init; }

    public required int ChildCount { get; init; }

    /// <summary>Member and child-team counts, plus the created date from rank 1 up.</summary>
    public required string CountsLine { get; init; }

    public required string LeaderName { get; init; }
    public required string LeaderAbbr { get; init; }

    /// <summary>The leader's title, shown after their name ("Name · Title").</summary>
    public required string LeaderRole { get; init; }

    /// <summary>The leader's e-mail, when the leader is among the active members.</summary>
    public required string? LeaderEmail { get; init; }

    /// <summary>The leader-label tooltip when the viewer manages members and a
    /// leader is among the active members; null otherwise.</summary>
    public required string? LeaderLockLine { get; init; }

    /// <summary><see cref="LeaderPhoneGap"/> when the team has a leader; null
    /// when none is recorded.</summary>
    public required string? LeaderPhoneLine { get; init; }

    /// <summary>Working / Led / On watch — the subject's relationship to this team.</summary>
    public required string RelTag { get; init; }

    public required string RelLine { get; init; }

    /// <summary>Extra relationship note; null where there is none.</summary>
    public required string? RelNote { get; init; }

    /// <summary>The Observe switch sits on when the viewer may start
    /// observing this team.</summary>
    public required bool OfferObserve { get; init; }

    /// <summary>True while the viewer observes this team and may observe.</summary>
    public bool OfferStopObserve { get; init; }

    /// <summary>Ids the rail Observe button would bring under observation: the
    /// selected team's direct reports, minus those already observed. Empty
    /// unless the viewer leads the team and may observe.</summary>
    public IReadOnlyList<int> ObserveBelowIds { get; init; } = System.Array.Empty<int>();

    /// <summary>Ids the rail Stop observing button would release:
    /// <see cref="ObserveBelowIds"/>' counterpart — the selected team's
    /// direct reports currently observed. Empty unless the viewer leads the
    /// team and may observe.</summary>
    public IReadOnlyList<int> StopBelowIds { get; init; } = System.Array.Empty<int>();

    /// <summary>The active staff members, leader first, then by name.</summary>
    public required IReadOnlyList<RailMember> Staff { get; init; }

    /// <summary>The active members with a client role, by name.</summary>
    public required IReadOnlyList<RailMember> Clients { get; init; }

    /// <summary>Full-strength PEOPLE section counts per kind, shown next to the
    /// kind word once the member filter is in play.</summary>
    public required int StaffTotal { get; init; }
    public required int ClientTotal { get; init; }

    /// <summary>Direct reports only — they're what the detail rail drills into,
    /// sorted A-Z without regard to case.</summary>
    public required IReadOnlyList<RailChild> ChildTeams { get; init; }

    /// <summary>
    /// ChildCount counts direct reports only, the same as ChildTeams.
    /// </summary>
    public bool HasChildren => ChildCount > 0;
    /// <summary>
    /// The check is strictly greater than, so a team of exactly 8 active members shows no filter
    /// and one of 9 does.
    /// </summary>
    public bool ShowsFilter => Total > FilterFrom;

    /// <summary>
    /// Builds the rail's whole view model from a full detail load. Only members
    /// who are not terminated are shown, staff before clients; the primary chip
    /// marks members whose primary team is this one.
    /// </summary>
    public static TeamDetail From(TeamDetailDto detail, TeamsModel model)
    {
        var rank = model.Rank;
        // Terminated members are dropped before anything is counted or split, so Total,
        // StaffTotal, ClientTotal and the leader lookup all see active members only.
        var active = detail.Members.Where(m => !m.IsTerminated).ToList();
        // Sorting leaders first and then by name puts the leader at the top of the staff list.
        // Name order here uses the default string comparer, unlike the ordinal, case-blind sort
        // used for child teams.
        var fullStaff = active
            .Where(m => !model.IsClientRole(m.RoleName))
            .OrderByDescending(m => m.IsTeamLeader)
            .ThenBy(m => m.Name)
            .ToList();
        // Clients never get a leader badge, because Member is called with showLeader false for
        // them, even when a client carries the leader flag.
        var fullClients = active
            .Where(m => model.IsClientRole(m.RoleName))
            .OrderBy(m => m.Name)
            .ToList();
        // If more than one active member carries the leader flag, only the first in DTO order
        // supplies the role, e-mail and lock line. The staff list still badges every flagged
        // member.
        var leader = active.FirstOrDefault(m => m.IsTeamLeader);
        // The DTO's leader name wins over the member flagged as leader, so the rail can name a
        // leader who is terminated or not in the member list. In that case LeaderEmail and
        // LeaderRole stay empty while LeaderPhoneLine still shows the gap note.
        var leaderName = detail.TeamLeaderName ?? leader?.Name ?? "No leader recorded";
        var isMine = model.MyTeamIds.Contains(detail.Id);
        var isLed = model.LedTeamIds.Contains(detail.Id);
        var isObserved = model.ObservedTeamIds.Contains(detail.Id);
        var (tag, line, note, offerObserve) =
            TeamCentreRules.Relationship(isMine, isLed, isObserved, model.MayObserve, model.ManagesMembers);
        // The primary chip and the created date both need rank 1 or higher, and the system-team
        // flag needs rank 2 or higher; below those ranks the chip stays off, the created text is
        // empty and IsSystem stays false whatever the DTO says.
        var showPrimary = rank >= 1;
        return new TeamDetail
        {
            Source = detail,
            Abbr = TeamHierarchyRules.Badge(detail.BadgeInitials, detail.Name),
            TypeLabel = detail.TeamType == TeamType.Coordination ? "Coordination" : "Reporting",
            IsCoordination = detail.TeamType == TeamType.Coordination,
            IsSystem = detail.IsSystemTeam && rank >= 2,
            ParentLine = detail.ParentTeamName is null ? "top of the hierarchy" : "under " + detail.ParentTeamName,
            Total = active.Count,
            ChildCount = detail.ChildTeams.Count,
            CountsLine = CountsLineFor(
                active.Count, detail.ChildTeams.Count,
                rank >= 1 ? "Created " + detail.CreatedAt.ToNz().ToStamp("d MMM yyyy") : string.Empty),
            LeaderName = leaderName,
            LeaderAbbr = TeamHierarchyRules.Abbr(leaderName),
            LeaderRole = leader?.RoleName ?? string.Empty,
            LeaderEmail = leader?.Email,
            LeaderPhoneLine = detail.TeamLeaderName is null && leader is null ? null : LeaderPhoneGap,
            LeaderLockLine = (model.ManagesMembers && leader is not null)
                ? "Change the leader before removing them from this team."
                : null,
            RelTag = tag,
            RelLine = line,
            RelNote = note,
            OfferObserve = offerObserve,
            OfferStopObserve = isObserved && model.MayObserve,
            ObserveBelowIds = isLed && model.MayObserve
                ? detail.ChildTeams.Select(c => c.Id).Where(id => !model.ObservedTeamIds.Contains(id)).ToList()
                : new List<int>(),
            StopBelowIds = isLed && model.MayObserve
                ? detail.ChildTeams.Select(c => c.Id).Where(model.ObservedTeamIds.Contains).ToList()
                : new List<int>(),
            Staff = fullStaff.Select(m => Member(m, detail.Id, showLeader: true, showPrimary)).ToList(),
            Clients = fullClients.Select(m => Member(m, detail.Id, showLeader: false, showPrimary)).ToList(),
            StaffTotal = fullStaff.Count,
            ClientTotal = fullClients.Count,
            ChildTeams = detail.ChildTeams
                .OrderBy(c => c.Name, System.StringComparer.OrdinalIgnoreCase)
                .Select(c => new RailChild(
                    c.Id,
                    c.Name,
                    TeamHierarchyRules.Badge(c.BadgeInitials, c.Name),
                    c.TeamLeaderName is null ? string.Empty : "Led by " + c.TeamLeaderName,
                    c.MemberCount == 1 ? "1 member" : c.MemberCount + " members"))
                .ToList(),
        };
    }

    /// <summary>Joins the member count, the child-team count and the created
    /// text (when not empty) with middle dots.</summary>
    public static string CountsLineFor(int members, int children, string created)
    {
        // Only the count is named "in this team only" when child teams exist, because members of
        // child teams are not included. With 3 members and 2 children the line reads "3 members in
        // this team only · 2 teams under this one".
        var parts = new List<string>
        {
            (members == 1 ? "1 member" : members + " members") + (children > 0 ? " in this team only" : string.Empty),
        };
        if (children > 0)
        {
            parts.Add(children == 1 ? "1 team under this one" : children + " teams under this one");
        }

        // Passing an empty created string leaves the date part out entirely, so no trailing middle
        // dot is left behind.
        if (created.Length > 0)
        {
            parts.Add(created);
        }

        return string.Join(" · ", parts);
    }

    /// <summary>Case-insensitive match on name or role.</summary>
    public static bool Matches(RailMember m, string needle)
    {
        // An empty needle matches every member, so clearing the filter box restores the full list.
        return needle.Length == 0
               || m.Name.Contains(needle, System.StringComparison.OrdinalIgnoreCase)
               || m.Role.Contains(needle, System.StringComparison.OrdinalIgnoreCase);
    }

    private static RailMember Member(
        TeamMemberDto m,
        int teamId,
        bool showLeader,
        bool showPrimary) =>
        new(m.Name, TeamHierarchyRules.Abbr(m.Name), m.RoleName ?? string.Empty,
            showLeader && m.IsTeamLeader,
            showPrimary && m.PrimaryTeamId == teamId);
}

/*
 * Drives a two-step dialog that replaces a team's leader. The constructor works out the current
 * leader's details and builds a sorted list of active, non-client members. It then starts a
 * background load of outside users, which fills a searchable list capped at eight entries. Picking
 * a candidate enables the next step and marks the workflow dirty, and the confirm step shows
 * difference lines derived from that choice. Finishing adds an outside candidate to the team, then
 * sets the new leader, and calls Done only when RunAsync returns true.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// <b>Change the leader</b> — the new leader is picked from the team or from elsewhere; one who is
/// not yet a member joins the team when the change is saved.
/// </summary>
public sealed class ChangeLeaderWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly TeamDetailDto _team;
    private readonly TeamsModel _model;

    /// <summary>
    /// Holds every loaded outside candidate unfiltered, so each search can re-filter without
    /// another API call.
    /// </summary>
    private List<LeaderCandidate> _allElsewhere = new();
    private const int ElsewhereShown = 8;

    public ChangeLeaderWorkflow(IRaldalioApiClient api, TeamDetailDto team, TeamsModel model)
    {
        _api = api;
        _team = team;
        _model = model;
        Subtitle = team.Name;

        var members = team.Members.Where(m => !m.IsTerminated).ToList();
        var leader = members.FirstOrDefault(m => m.IsTeamLeader);
        // The name prefers the team's recorded leader name, then an active member flagged as
        // leader. The meta line stays empty when no such member exists, even if a name is
        // recorded.
        CurrentLeaderName = team.TeamLeaderName ?? leader?.Name ?? "No leader recorded";
        CurrentLeaderAbbr = WfWorkflow.Abbr(CurrentLeaderName);
        CurrentLeaderMeta = leader == null
            ? string.Empty
            : $"{leader.RoleName} · since {NzClock.ToNz(leader.JoinedAt).ToStamp("d MMM yyyy")}";

        // Leaves out clients and the current leader. Each candidate is tagged "Leads N other" or
        // null, and IsMember is true.
        InTeam = members
            .Where(m => !model.IsClientRole(m.RoleName) && !m.IsTeamLeader)
            .OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
            .Select(m => new LeaderCandidate(m.UserId, m.Name, WfWorkflow.Abbr(m.Name), m.RoleName ?? string.Empty,
                LeadsTag(m.Name), true))
            .ToList();

        // This task is not awaited, so errors are caught inside LoadElsewhereAsync and shown
        // through Failure. ElsewhereLoading starts true until its finally block runs.
        _ = LoadElsewhereAsync();
    }

    public override string Title => "Change the leader";
    public override IReadOnlyList<string> StepNames => new[] { "Choose the new leader", "Confirm the change" };
    public override string FinishLabel => "Change the leader";
    public override bool Fill => Step == 1;

    public override string Rule => Step == 1
        ? "A leader who is not already a member joins the team when you save. Clients are not offered — a leader is staff."
        : "Nobody's primary team changes, and nobody joins or leaves — except a leader who was not yet a member.";

    public string TeamName => _team.Name;

    public string CurrentLeaderName { get; }

    public string CurrentLeaderAbbr { get; }

    public string CurrentLeaderMeta { get; }

    public IReadOnlyList<LeaderCandidate> InTeam { get; }
    public IReadOnlyList<LeaderCandidate> Elsewhere { get; private set; } = Array.Empty<LeaderCandidate>();
    public bool ElsewhereLoading { get; private set; } = true;
    public string Search { get; private set; } = string.Empty;
    public string? ElsewhereMoreLine { get; private set; }
    public LeaderCandidate? Chosen { get; private set; }

    public override bool CanNext => Chosen != null;

    public override bool IsDirty => Chosen != null;

    public override string DiscardLine => $"Your change to {_team.Name}'s leader hasn't been saved.";

    public string DiffLeads => Chosen == null ? string.Empty
        : $"{Chosen.Name} leads {_team.Name} and membership requests for it route to them.";

    public string DiffStays => $"{CurrentLeaderName} stays a member.";

    public string DiffStops => Chosen == null ? string.Empty
        : $"{CurrentLeaderName} stops receiving this team's requests; open requests move to {Chosen.Name}.";

    /// <summary>
    /// Only tags starting with "Leads" qualify, which excludes outside candidates tagged "Not a
    /// member". For example, "Leads 2 other" becomes "leads 2 other team".
    /// </summary>
    public string? CheckLine => Chosen?.Tag is { } t && t.StartsWith("Leads", StringComparison.Ordinal)
        ? $"{Chosen.Name} already {t.ToLowerInvariant().Replace("other", "other team")}. One person can lead more than one team — this does not take the other one away."
        : null;

    public string? JoinsLine => Chosen is { IsMember: false }
        ? $"{Chosen.Name} is not yet a member and joins {_team.Name} when you save."
        : null;

    private string? LeadsTag(string name)
    {
        // Matches leaders by exact name string, not by user id, and skips this team's own row.
        var n = _model.Rows.Count(r => r.LeaderName == name && r.Id != _team.Id);
        return n <= 0 ? null : $"Leads {n} other";
    }

    private async Task LoadElsewhereAsync()
    {
        ElsewhereLoading = true;
        try
        {
            var users = await _api.GetAvailableUsersForTeamAsync(_team.Id, false);
            // Clients are dropped and the rest sorted by name ignoring case. Every outside
            // candidate is tagged "Not a member" with IsMember false, which FinishAsync uses to
            // decide whether to add them.
            _allElsewhere = users.Where(u => !_model.IsClientRole(u.RoleName))
                .OrderBy(u => u.Name, StringComparer.OrdinalIgnoreCase)
                .Select(u => new LeaderCandidate(u.UserId, u.Name, WfWorkflow.Abbr(u.Name), u.RoleName ?? string.Empty,
                    "Not a member", false))
                .ToList();
            RebuildElsewhere();
        }
        catch (Exception ex)
        {
            Failure = ex.ToUserMessage();
        }
        finally
        {
            ElsewhereLoading = false;
            Notify();
        }
    }

    /// <summary>Filters and caps the candidates from outside the team.</summary>
    private void RebuildElsewhere()
    {
        // An empty or whitespace search is passed to Matches as an empty needle.
        var needle = Search.Trim();
        var matched = _allElsewhere
            .Where(c => WfWorkflow.Matches(needle, c.Name, c.Role))
            .ToList();
        Elsewhere = matched.Take(ElsewhereShown).ToList();
        // With 20 matches, the first 8 are shown with the line "Showing 8 of 20 — keep typing to
        // narrow". With 8 or fewer matches, the line is null.
        ElsewhereMoreLine = matched.Count > ElsewhereShown
            ? $"Showing {ElsewhereShown} of {matched.Count:N0} — keep typing to narrow"
            : null;
    }

    public void Pick(LeaderCandidate candidate)
    {
        Chosen = candidate;
        Notify();
    }

    public void SetSearch(string value)
    {
        Search = value;
        RebuildElsewhere();
        Notify();
    }

    protected override async Task FinishAsync()
    {
        // Nothing is saved when no candidate is chosen.
        if (Chosen is not { } chosen) return;
        if (await RunAsync(async () =>
            {
                // A leader who comes from outside joins first.
                if (!chosen.IsMember) await _api.AddTeamMemberAsync(_team.Id, chosen.UserId, false);
                // If adding the member throws, RunAsync stops before the leader update is
                // attempted.
                await _api.UpdateTeamAsync(_team.Id,
                    TeamRequests.Update(_team, r => r.TeamLeaderId = chosen.UserId));
            }))
            Done(_team.Id);
    }
}

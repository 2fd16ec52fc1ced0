using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// Archive a team. People mustn't be left with no primary team, so everyone who has this one as
/// theirs is reassigned before the archive runs. Strict order — every move lands first, and the
/// archive is last, so a failure part-way leaves the team intact:
/// 1. each primary-team holder reassigns — required, because a team can't be archived while
///    someone still has it as their primary one;
/// 2. all members are optionally moved wholesale into another team;
/// 3. the team is archived — its children move up one level and its grants are revoked.
/// Nothing is written until the workflow is finished.
/// </summary>
public sealed class ArchiveTeamWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly TeamDetailDto _team;
    private readonly TeamsModel _model;
    private readonly IReadOnlyList<TeamOption> _otherTeams;

    private TeamArchiveImpactDto? _impact;
    private IReadOnlyList<string> _steps = new[] { "Review the impact", "Confirm" };

    public ArchiveTeamWorkflow(IRaldalioApiClient api, TeamDetailDto team, TeamsModel model,
                               IReadOnlyList<TeamOption> otherTeams)
    {
        _api = api; _team = team; _model = model; _otherTeams = otherTeams;
        Subtitle = team.Name;
        // Coordination teams are the wrong home for a person's primary team, so they never
        // appear as a destination for one.
        PrimaryTargets = otherTeams.Where(t => !t.IsCoordination).ToList();
        // The load runs unawaited, so the constructor returns with Loading true; CanNext stays
        // false until the finally block in LoadAsync clears it, and failures surface through
        // Failure rather than an exception.
        _ = LoadAsync();
    }

    public bool Loading { get; private set; } = true;
    public IReadOnlyList<PrimaryReassign> Reassignments { get; private set; } = Array.Empty<PrimaryReassign>();
    public string ReassignBlockedLine { get; private set; } = string.Empty;
    public IReadOnlyList<ImpactTile> Tiles { get; private set; } = Array.Empty<ImpactTile>();
    public string Reason { get; private set; } = string.Empty;
    public IReadOnlyList<ConfirmLine> ConfirmLines { get; private set; } = Array.Empty<ConfirmLine>();
    public string LastStepLine { get; private set; } = string.Empty;

    public override string Title => "Archive a team";
    public override IReadOnlyList<string> StepNames => _steps;
    public override string FinishLabel => "Archive team";
    public override bool IsDanger => true;
    public override bool Fill => HasReassign && Step == 1;

    // Whether there's anyone to reassign decides whether that step exists at all.
    public bool HasReassign => Reassignments.Count > 0;
    private bool OnReassign => HasReassign && Step == 1;
    /// <summary>
    /// Review is step 2 when the reassign step exists and step 1 otherwise; any step past it is the
    /// confirm step.
    /// </summary>
    private bool OnReview => Step == (HasReassign ? 2 : 1);

    public override string Rule => OnReassign
        ? "Everyone must be on a team, so nobody can be left without a primary one. Coordination teams are not offered — they cannot be a primary team."
        : OnReview
            ? "Nothing is written yet. Archiving hides the team and keeps its history; it deletes nothing."
            : "Reassignments and any move land first, and the team is archived last — a failure part-way leaves people in two teams, never in none.";

    /// <summary>Why the team can't be archived here, if it can't, so the workflow says so on
    /// step one instead of failing at the end.</summary>
    public string? BlockedLine { get; private set; }

    public string TeamName => _team.Name;
    public bool MovesPeople => _model.ManagesMembers;
    public IReadOnlyList<TeamOption> PrimaryTargets { get; }
    public IReadOnlyList<TeamOption> MoveAllTargets => _otherTeams;
    public int? BulkTargetId { get; private set; }
    public int Unresolved => Reassignments.Count(r => !r.IsResolved);
    public TeamOption? MoveAllTarget { get; private set; }

    public string MoveAllLine => MoveAllTarget != null
        ? $"All {_impact?.MemberCount ?? 0} members join {MoveAllTarget.Name} before the team is archived."
        : "Optional. Archiving on its own leaves members where they are — they simply lose this team.";

    /// <summary>
    /// Unresolved only gates the reassign step; on later steps a blocked or still-loading workflow
    /// can't advance either.
    /// </summary>
    public override bool CanNext => !Loading && BlockedLine == null && (!OnReassign || Unresolved <= 0);

    /// <summary>
    /// Any resolved destination, move-all target or non-blank reason counts as unsaved work.
    /// </summary>
    public override bool IsDirty => Reassignments.Any(r => r.IsResolved) || MoveAllTarget != null
                                 || Reason.Trim().Length > 0;

    public override string DiscardLine => "Nothing has been archived. Your choices for " + _team.Name + " haven't been saved.";

    // ── choices ──────────────────────────────────────────────────────

    /// <summary>Picks one place for every person still to move — the common answer when a team
    /// has absorbed its members. It is applied by <see cref="ApplyBulk"/>.</summary>
    public void SetBulkTarget(int? id)
    {
        BulkTargetId = id;
        Notify();
    }

    public void ApplyBulk()
    {
        // Only non-coordination teams can be picked; an id that isn't among them, or null, leaves
        // every destination as it was.
        var target = PrimaryTargets.FirstOrDefault(t => t.Id == BulkTargetId);
        if (target == null) return;
        // This overwrites every person's destination, including ones already chosen individually.
        foreach (var r in Reassignments) r.Destination = target;
        Notify();
    }

    /// <summary>
    /// An id not among the primary targets clears the destination, which makes the person
    /// unresolved again.
    /// </summary>
    public void SetDestination(PrimaryReassign r, int? id) { r.Destination = PrimaryTargets.FirstOrDefault(t => t.Id == id); Notify(); }
    /// <summary>
    /// Without Manage team members, any pick is dropped to null so the move-all step can never run.
    /// </summary>
    public void SetMoveAll(int? id) { MoveAllTarget = MovesPeople ? _otherTeams.FirstOrDefault(t => t.Id == id) : null; Notify(); }
    public void SetReason(string v) { Reason = v; Notify(); }

    // ── load ─────────────────────────────────────────────────────────

    private async Task LoadAsync()
    {
        try
        {
            var impact = await _api.GetArchiveImpactAsync(_team.Id);
            if (impact == null) { Failure = "The impact of archiving this team could not be read."; return; }
            _impact = impact;

            // Only the first matching reason is shown: a system team beats being an ancestor of
            // the user's team, which beats lacking member rights while primary holders exist.
            if (_team.IsSystemTeam) BlockedLine = _team.Name + " is a system team. System teams are part of how the app works and cannot be archived.";
            else if (impact.IsAncestorOfUserTeam) BlockedLine = _team.Name + " sits above " + (impact.AncestorOfTeamName ?? "a team you belong to") + ", so you cannot archive it. Someone outside that branch has to.";
            else if (!MovesPeople && impact.PrimaryTeamMembers.Count > 0) BlockedLine = (impact.PrimaryTeamMembers.Count == 1 ? "1 person has " + _team.Name + " as their primary team." : $"{impact.PrimaryTeamMembers.Count} people have {_team.Name} as their primary team.") + " Moving a primary team needs Manage team members, so someone who holds it has to move them before the team can be archived.";

            // People are ordered by name so the list reads the same every time.
            Reassignments = impact.PrimaryTeamMembers
                .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .Select(p => new PrimaryReassign
                {
                    UserId = p.UserId, Name = p.Name,
                    Abbr = string.IsNullOrWhiteSpace(p.Initials) ? WfWorkflow.Abbr(p.Name) : p.Initials,
                    Role = p.RoleName ?? string.Empty, IsLeader = p.IsLeader,
                }).ToList();
            // This count is taken before any choice is made, so it is the total needing a new
            // team; the blocked line and the fourth tile both use it.
            var unresolved = Reassignments.Count;
            ReassignBlockedLine = unresolved == 1
                ? "1 person has " + _team.Name + " as their primary team. They need a new primary team before it can be archived."
                : $"{unresolved} people have {_team.Name} as their primary team. Every one of them needs a new primary team before it can be archived.";

            // The step list depends on the load: with nobody to reassign, the reassign step is
            // dropped and review becomes step 1, which OnReview and Fill both rely on.
            _steps = unresolved > 0 ? new[] { "Reassign primary teams", "Review the impact", "Confirm" } : new[] { "Review the impact", "Confirm" };

            var clients = impact.AllMembers.Count(m => _model.IsClientRole(m.RoleName));

            // Four tiles — members, teams under it, grants, and how many people get a new
            // primary team.
            var staff = impact!.AllMembers.Count - clients;
            Tiles = new[]
            {
                new ImpactTile("Members", impact.MemberCount.ToString(), $"{staff} staff · {clients} clients"),
                new ImpactTile("Teams under it", impact.ChildTeamCount.ToString(), impact.ChildTeamCount == 0 ? "Nothing moves up" : "They move up one level"),
                new ImpactTile("Visibility grants", impact.GrantsCount.ToString(), impact.GrantsCount == 0 ? "None to revoke" : "Revoked with the team"),
                new ImpactTile("Primary reassigned", unresolved.ToString(), unresolved == 0 ? "Nobody had it as theirs" : "Done on step one"),
            };
        }
        catch (Exception ex) { Failure = ex.ToUserMessage(); }
        finally { Loading = false; Notify(); }
    }

    protected override void OnStepEntered()
    {
        // Confirm lines are rebuilt each time the last step is entered, so they reflect choices
        // changed after going back.
        if (Step != TotalSteps) return;
        var lines = new List<ConfirmLine> { new("−", _team.Name + " is archived.") };
        if (_impact is { GrantsCount: > 0 }) lines.Add(new("−", _impact.GrantsCount == 1 ? "1 visibility grant is revoked." : $"{_impact.GrantsCount} visibility grants are revoked."));
        if (_impact is { ChildTeamCount: > 0 }) lines.Add(new("→", _impact.ChildTeamCount == 1 ? "1 team under it moves up one level." : $"{_impact.ChildTeamCount} teams under it move up one level."));
        var moved = Reassignments.Count(r => r.IsResolved);
        if (moved > 0) lines.Add(new("+", moved == 1 ? "1 person gets a new primary team." : $"{moved} people get a new primary team."));
        if (MoveAllTarget != null) lines.Add(new("+", $"All {_impact?.MemberCount ?? 0} members join {MoveAllTarget.Name} first."));
        ConfirmLines = lines;
        // The wording tracks the grant count: one grant gives "the grant", more give "the grants",
        // none ends the sentence.
        LastStepLine = "Archiving takes effect immediately. Restoring is a separate three-step flow" + (_impact is { GrantsCount: > 0 } ? (_impact.GrantsCount == 1 ? " and does not reinstate the grant." : " and does not reinstate the grants.") : ".");
    }

    // ── finish ───────────────────────────────────────────────────────

    protected override async Task FinishAsync()
    {
        // Nothing runs out of order: every move lands first and the archive is last, so a
        // failure part-way leaves the team intact.
        var problems = new List<string>();
        var stopped = false;
        var done = await RunAsync(async () =>
        {
            // Each reassignment is tried even if an earlier one failed, so the notice can list
            // every person who didn't move.
            foreach (var r in Reassignments.Where(x => x.IsResolved))
            {
                try { await _api.ReassignPrimaryTeamAsync(_team.Id, r.UserId, r.Destination!.Id); }
                catch (Exception ex) { problems.Add($"{r.Name}'s primary team did not move to {r.Destination!.Name}: {ex.Message}"); }
            }
            // Any failed reassignment stops before the move-all and the archive, because the
            // archive can't succeed while someone still has this team as primary.
            if (problems.Count > 0)
            {
                Notice = "The team was NOT archived — it cannot be while anyone has it as their primary team. " + string.Join(" ", problems);
                stopped = true; return;
            }

            if (MoveAllTarget != null && _impact != null)
            {
                // Everyone in AllMembers is added to the target, not just those without a new
                // primary team; the empty array means nobody is removed from it.
                var ids = _impact.AllMembers.Select(m => m.UserId).ToList();
                if (ids.Count > 0)
                {
                    var result = await _api.BatchUpdateTeamMembersAsync(MoveAllTarget.Id, ids, Array.Empty<int>());
                    problems.AddRange(result.Errors);
                }
                // Errors from the batch stop the archive too; reassignments already made stay in
                // place.
                if (problems.Count > 0)
                {
                    Notice = "The team was NOT archived. Some members did not join " + MoveAllTarget.Name + ": " + string.Join(" ", problems);
                    stopped = true; return;
                }
            }

            // A blank or whitespace reason is sent as null; any other reason is trimmed.
            await _api.ArchiveTeamAsync(_team.Id, string.IsNullOrWhiteSpace(Reason) ? null : Reason.Trim());
        });
        // A stop after partial work keeps the dialog open with the notice instead of closing it.
        if (!done || stopped) { Notify(); return; }
        // On success the view returns to the parent team, since this one is now archived.
        Done(_team.ParentTeamId);
    }
}

/*
 * Stages additions, removals and moves for one team across three steps, and writes nothing until
 * FinishAsync. The constructor copies the team's members into _allMembers and starts loading
 * candidates without waiting for them. Searches and filters rebuild the visible Candidates and
 * Members lists from those two backing lists. Entering the confirm step builds the summary lines
 * from what is picked, marked or moving. On finish, moves run first, then one batch call adds
 * picked people and removes marked or moved ones, and only after a batch with no errors do picked
 * people leave their other teams.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Teams;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// Add and remove members of a team, in one pass. A member may sit in several teams at once,
/// so what "adding to a team" means and what "removing" means are decided together, and
/// moving someone adds them to the other team before taking them off this one.
///
/// Nothing is written until the confirm step.
///
/// Adds and moves land before the removals, so a part-way failure leaves somebody in two
/// teams, never in none.
/// </summary>
public sealed class ManageMembersWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly TeamDetailDto _team;
    private readonly TeamsModel _model;
    /// <summary>
    /// The only teams a move can point at; SetMove looks the chosen id up here, so an id not in
    /// this list clears the move.
    /// </summary>
    private readonly IReadOnlyList<TeamOption> _otherTeams;

    /// <summary>The people who could be added, together with anyone already picked.</summary>
    private List<MemberPick> _allCandidates = new();
    /// <summary>
    /// The filtered view shown in the add pane, rebuilt from _allCandidates; picked people stay in
    /// it whatever the search says.
    /// </summary>
    public IReadOnlyList<MemberPick> Candidates { get; private set; } = Array.Empty<MemberPick>();

    /// <summary>True while the list is loading, so the pane can say so rather than sit blank.</summary>
    public bool CandidatesLoading { get; private set; } = true;

    public string AddSearch { get; private set; } = string.Empty;

    /// <summary>Everyone on the team, leader first.</summary>
    private readonly List<MemberRemove> _allMembers;
    public IReadOnlyList<MemberRemove> Members { get; private set; } = Array.Empty<MemberRemove>();

    public string RemoveSearch { get; private set; } = string.Empty;

    public IReadOnlyList<ConfirmLine> ConfirmLines { get; private set; } = Array.Empty<ConfirmLine>();

    public ManageMembersWorkflow(IRaldalioApiClient api, TeamDetailDto team,
        TeamsModel model, IReadOnlyList<TeamOption> otherTeams)
    {
        _api = api;
        _team = team;
        _model = model;
        _otherTeams = otherTeams;
        Subtitle = team.Name;
        // Both counts are read once from the team as passed in and do not change as people are
        // marked or moved.
        CurrentCount = team.Members.Count(m => !m.IsTerminated);
        TerminatedCount = team.Members.Count(m => m.IsTerminated);
        // States are tested in order, so terminated wins over leader and leader over only-team;
        // for example, a current non-leader with TeamCount 1 becomes OnlyTeam, and with TeamCount
        // 3 becomes Member.
        _allMembers = team.Members
            .OrderByDescending(m => m.IsTeamLeader)
            .ThenBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
            .Select(m => new MemberRemove
            {
                UserId = m.UserId,
                Name = m.Name,
                Abbr = WfWorkflow.Abbr(m.Name),
                Role = m.RoleName ?? string.Empty,
                State = m.IsTerminated ? RemoveRowState.Terminated
                    : m.IsTeamLeader ? RemoveRowState.Leader
                    : m.TeamCount <= 1 ? RemoveRowState.OnlyTeam
                    : RemoveRowState.Member,
                TeamCount = m.TeamCount,
                IsTerminated = m.IsTerminated,
            })
            .ToList();
        // The task is discarded, so LoadCandidatesAsync catches its own errors into Failure;
        // CandidatesLoading starts true so the pane shows loading until it ends.
        _ = LoadCandidatesAsync();
    }

    public override string Title => "Manage members";

    public override IReadOnlyList<string> StepNames => ["Add people", "Remove people", "Confirm the changes"];

    public override string FinishLabel => "Save the changes";

    /// <summary>
    /// Fill holds on the add and remove steps only.
    /// </summary>
    public override bool Fill => Step < 3;

    public override string Rule => Step switch
    {
        1 => "Adding someone searches your whole organisation, showing names and positions only. "
            + "Nothing is written until the confirm step.",
        2 => "The leader cannot be removed here, and everyone must stay in at least one team — "
            + "an only-team member moves instead.",
        _ => "Adds and moves land before any removal, so a failure part-way leaves people in two teams, never in none.",
    };

    public string TeamName => _team.Name;

    public IReadOnlyList<TeamOption> MoveTargets => _otherTeams;

    public bool AddShowTerminated { get; private set; }

    public int PickedCount => _allCandidates.Count(c => c.IsPicked);

    public int PickedMovingCount => _allCandidates.Count(c => c.IsPicked && c.RemoveFromOthers);

    public string AddHint => AddShowTerminated
        ? "Adding a terminated person puts them on this team but does not bring them back. "
            + "Rehire a staff member from their profile; a client returns on a New referral."
        : "A person already in another team keeps it unless you say otherwise.";

    public bool RemoveShowTerminated { get; private set; }

    public int CurrentCount { get; }

    public int TerminatedCount { get; }

    public int MarkedCount => _allMembers.Count(m => m.IsMarked);

    public int MovingCount => _allMembers.Count(m => m.IsMoving);

    /// <summary>
    /// Set when a terminated person is among the additions, because adding them here does not
    /// bring them back.
    /// </summary>
    public string? ReinstateLine { get; private set; }

    /// <summary>
    /// On the confirm step there must be at least one staged change, so an empty save cannot be
    /// finished.
    /// </summary>
    public override bool CanNext => Step < 3 || ConfirmLines.Count > 0;

    public override bool IsDirty =>
        _allCandidates.Any(c => c.IsPicked) || _allMembers.Any(m => m.IsMarked || m.IsMoving);

    public override string DiscardLine => $"Your staged changes to {_team.Name} haven't been saved.";

    public void SetAddSearch(string v) { AddSearch = v; RebuildCandidates(); Notify(); }

    public void SetRemoveSearch(string v) { RemoveSearch = v; RebuildMembers(); Notify(); }

    /// <summary>
    /// Switching the filter reloads from the server, because the terminated flag is passed to the
    /// API rather than applied only to the local list.
    /// </summary>
    public async Task SetAddFilterAsync(bool terminated)
    {
        AddShowTerminated = terminated;
        await LoadCandidatesAsync();
    }

    public void SetRemoveFilter(bool terminated) { RemoveShowTerminated = terminated; RebuildMembers(); Notify(); }

    /// <summary>
    /// Unpicking also resets RemoveFromOthers, so a later re-pick starts out keeping the person's
    /// other teams.
    /// </summary>
    public void TogglePick(MemberPick c) { c.IsPicked = !c.IsPicked; if (!c.IsPicked) c.RemoveFromOthers = false; Notify(); }

    public void KeepOthers(MemberPick c) { c.RemoveFromOthers = false; Notify(); }

    public void DropOthers(MemberPick c) { c.RemoveFromOthers = true; Notify(); }

    public void ToggleMark(MemberRemove m) { m.IsMarked = !m.IsMarked; Notify(); }

    public void ToggleAsk(MemberRemove m) { m.IsAsking = !m.IsAsking; Notify(); }

    public void SetMove(MemberRemove m, int? teamId)
    {
        m.MoveTarget = teamId is { } id ? _otherTeams.FirstOrDefault(t => t.Id == id) : null;
        m.IsAsking = false;
        Notify();
    }

    public void ClearMove(MemberRemove m) { m.MoveTarget = null; m.IsAsking = false; Notify(); }

    /// <summary>The section-header checkbox — clients or staff, current or terminated.</summary>
    public void MarkAll(bool clients, bool on)
    {
        // This walks _allMembers rather than Members, so rows hidden by the search box are marked
        // too; only rows with a remove toggle on the current terminated side and in the chosen
        // section change.
        foreach (var m in _allMembers.Where(m => m.ShowRemoveToggle
            && m.IsTerminated == RemoveShowTerminated && IsClient(m) == clients))
        {
            m.IsMarked = on;
        }

        Notify();
    }

    /// <summary>The callout — back to how they were, nobody removed, no moves.</summary>
    public void KeepEveryone()
    {
        // Only the remove side is reset; picked candidates stay picked.
        foreach (var m in _allMembers) { m.IsMarked = false; m.MoveTarget = null; m.IsAsking = false; }
        Notify();
    }

    private bool IsClient(MemberRemove m) => _model.IsClientRole(m.Role);

    private async Task LoadCandidatesAsync()
    {
        CandidatesLoading = true;
        Notify();
        try
        {
            // The result is filtered again below so that only people on the current terminated
            // side are kept.
            var users = await _api.GetAvailableUsersForTeamAsync(_team.Id, AddShowTerminated);

            // Keep what the person has already picked, even if a later filter hides them.
            var carried = _allCandidates.Where(c => c.IsPicked).ToDictionary(c => c.UserId);
            // Already-picked people are dropped from the fresh list and their existing objects are
            // appended instead, so their pick and RemoveFromOthers survive the reload; for
            // example, a current person picked before switching to terminated still shows, still
            // picked.
            _allCandidates = users
                .Where(m => AddShowTerminated ? m.IsTerminated : !m.IsTerminated)
                .Where(m => !carried.ContainsKey(m.UserId))
                .Select(m => new MemberPick
                {
                    UserId = m.UserId,
                    Name = m.Name,
                    Abbr = WfWorkflow.Abbr(m.Name),
                    Role = m.RoleName ?? string.Empty,
                    IsTerminated = m.IsTerminated,
                    TeamCount = m.TeamCount,
                    OtherTeamIds = m.TeamIds,
                    OtherTeamNames = m.TeamIds.Select(id => _model.Find(id)?.Name ?? "another team").ToList(),
                })
                .Concat(carried.Values)
                .OrderBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // A successful load clears an earlier load failure.
            Failure = null;
            RebuildCandidates();
        }
        catch (Exception ex)
        {
            Failure = ex.ToUserMessage();
        }
        finally
        {
            // Runs on failure as well, so the pane never stays in the loading state.
            CandidatesLoading = false;
            Notify();
        }
    }

    private void RebuildCandidates()
    {
        var needle = AddSearch.Trim();
        Candidates = _allCandidates
            .Where(c => c.IsPicked || WfWorkflow.Matches(needle, c.Name, c.Role))
            .ToList();
    }

    private void RebuildMembers()
    {
        var needle = RemoveSearch.Trim();
        Members = _allMembers
            .Where(m => m.IsTerminated == RemoveShowTerminated && WfWorkflow.Matches(needle, m.Name, m.Role))
            .ToList();
    }

    protected override void OnStepEntered()
    {
        // Members starts empty and the constructor does not fill it, so the first entry to the
        // remove step builds it; a non-empty search is left as it is.
        if (Step == 2 && Members.Count == 0 && RemoveSearch.Length == 0) RebuildMembers();
        // Rebuilt on every entry, so going back and changing picks or marks updates the summary.
        if (Step == 3) BuildConfirm();
    }

    private void BuildConfirm()
    {
        var toSave = new List<ConfirmLine>();
        var terminatedAdding = new List<string>();
        foreach (var c in _allCandidates.Where(c => c.IsPicked))
        {
            // The wording follows the count, for example TeamCount 0 gives the first-team text,
            // and TeamCount 2 without RemoveFromOthers gives "keeping their other teams".
            var otherSide = c.TeamCount == 0 ? "their first team — it becomes their primary team"
                : c.RemoveFromOthers ? $"leaving their other {(c.TeamCount > 1 ? "teams" : "team")}"
                : $"keeping their other {(c.TeamCount > 1 ? "teams" : "team")}";
            toSave.Add(new ConfirmLine("+", $"{c.Name} joins {_team.Name} ({otherSide})."));
            if (c.IsTerminated) terminatedAdding.Add(c.Name);
        }

        // Lines run adds, then moves, then removals, in the same order FinishAsync writes them.
        foreach (var m in _allMembers.Where(m => m.IsMoving))
            toSave.Add(new ConfirmLine("→", m.MoveLine));
        foreach (var m in _allMembers.Where(m => m.IsMarked))
            toSave.Add(new ConfirmLine("−", m.IsTerminated
                ? $"{m.Name} (terminated) is removed — the team comes off the record; nothing is deleted."
                : $"{m.Name} is removed from {_team.Name}."));

        ConfirmLines = toSave;
        // Null when nobody terminated is being added; one name and several names get their own
        // wording, and the rehire sentence is appended in both cases.
        ReinstateLine = terminatedAdding.Count is 0 ? null
            : (terminatedAdding.Count is 1
                ? $"{terminatedAdding[0]} is terminated and stays terminated. Adding them here puts them on "
                    + "this team; it does not bring them back."
                : $"{string.Join(", ", terminatedAdding)} are terminated and stay terminated. "
                    + "Adding them here puts them on this team; it does not bring them back.")
                        + " Rehire a staff member from their profile; a client returns on a New referral from "
                        + "their Services tab.";
    }

    protected override async Task FinishAsync()
    {
        var problems = new List<string>();
        var teamId = _team.Id;

        // Each write failure inside is caught and added to problems rather than thrown, so the
        // block can run through while parts of it failed.
        var ran = await RunAsync(async () =>
        {
            // Moves first, before anyone is removed, so a failure part-way leaves somebody in
            // two teams, never in none.
            foreach (var m in _allMembers.Where(m => m.IsMoving).ToList())
            {
                try
                {
                    // The person is added to the target as a non-primary member, then that team is
                    // made their primary; after a failure the target is cleared before the remove
                    // list below is read.
                    await _api.AddTeamMemberAsync(m.MoveTarget!.Id, m.UserId, false);
                    await _api.SetPrimaryTeamAsync(m.MoveTarget.Id, m.UserId);
                }
                catch (Exception ex) { problems.Add($"{m.Name} was not moved: {ex.Message}"); m.MoveTarget = null; }
            }

            // The add and the remove-from-this-team are one batch call.
            var add = _allCandidates.Where(c => c.IsPicked).Select(c => c.UserId).ToList();
            // Moved people leave this team in the same batch as the marked ones.
            var remove = _allMembers.Where(m => m.IsMarked || m.IsMoving).Select(m => m.UserId).ToList();
            var batchFailed = false;
            // The batch call is skipped when there is nothing to add or remove.
            if (add.Count > 0 || remove.Count > 0)
            {
                var result = await _api.BatchUpdateTeamMembersAsync(teamId, add, remove);
                problems.AddRange(result.Errors);
                // Any batch error stops the leave-other-teams step below, so nobody is taken out
                // of their other teams unless the adds went through cleanly.
                batchFailed = result.Errors.Any();
            }

            // Then, once the batch reports no errors, the people added here leave their other
            // teams where asked.
            foreach (var c in _allCandidates.Where(c => !batchFailed && c.IsPicked && c.RemoveFromOthers))
            {
                // This team's own id is skipped if it appears among the person's teams.
                foreach (var otherId in c.OtherTeamIds.Where(id => id != teamId))
                {
                    // Each removal stands alone; a failure is recorded and the loop carries on
                    // with the next team.
                    try { await _api.RemoveTeamMemberAsync(otherId, c.UserId); }
                    catch (Exception ex) { problems.Add($"{c.Name} stays in {_model.Find(otherId)?.Name ?? "another team"}: {ex.Message}"); }
                }
            }
        });

        // When RunAsync reports the block did not run, nothing more is done here.
        if (!ran) return;

        if (problems.Count > 0)
        {
            // With partial failures the workflow stays open and every problem is listed in one
            // notice, instead of finishing.
            Notice = $"Part of this did not happen. {string.Join(" ", problems)}";
            Notify();
            return;
        }

        // Reached only when every write reported success.
        Done(teamId);
    }
}

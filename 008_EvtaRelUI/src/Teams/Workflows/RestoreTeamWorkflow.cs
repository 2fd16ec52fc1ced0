/*
 * Drives a three-step wizard for bringing an archived team back: choose who gets it as their
 * primary team, review who returns, then confirm. The constructor works out the parent choice at
 * once and starts an impact lookup in the background; until that finishes, Loading blocks moving
 * forward. Entering steps two and three rebuilds their summaries from the loaded impact and the
 * current picks. FinishAsync unarchives the team with the picked users, then moves it to a
 * different parent only if one was chosen, and reports a restore that succeeded without the move.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

public sealed class RestoreTeamWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly int _teamId;
    private readonly string _teamName;
    private readonly int? _previousParentId;
    private readonly TeamsModel _model;
    /// <summary>
    /// Null until LoadAsync reads it, and stays null if the read fails; OnStepEntered does nothing
    /// while it is null.
    /// </summary>
    private TeamRestoreImpactDto? _impact;

    public bool Loading { get; private set; } = true;

    /// <summary>
    /// Restoring a team does not bring its primary-team assignments back. The people
    /// who were primary members last time are pre-selected.
    /// </summary>
    public IReadOnlyList<RestorePrimary> Candidates { get; private set; } = Array.Empty<RestorePrimary>();

    /// <summary>Screen two's tiles: members returning, and how many of them get it as their primary team.</summary>
    public IReadOnlyList<ImpactTile> Tiles { get; private set; } = Array.Empty<ImpactTile>();

    /// <summary>Everyone rejoining the team, with the wording screen two shows.</summary>
    public IReadOnlyList<ReturningPerson> Returning { get; private set; } = Array.Empty<ReturningPerson>();

    public IReadOnlyList<ConfirmLine> ConfirmLines { get; private set; } = Array.Empty<ConfirmLine>();

    public RestoreTeamWorkflow(
        IRaldalioApiClient api,
        TeamListDto team,
        TeamsModel model,
        IReadOnlyList<TeamOption> possibleParents)
    {
        _api = api;
        _teamId = team.Id;
        _teamName = team.Name;
        _previousParentId = team.ParentTeamId;
        _model = model;

        Subtitle = team.Name;
        // The team itself is left out so it can never be offered as its own parent.
        ParentTargets = possibleParents.Where(t => t.Id != team.Id).ToList();
        // The former parent is pre-selected only if it is still offered: with a previous parent of
        // 7 and 7 in ParentTargets, ParentId is 7; if 7 is gone, ParentId is null and the team
        // would land at the top level.
        ParentId = _previousParentId is { } p && ParentTargets.Any(t => t.Id == p) ? p : null;
        ParentNote = ParentId is not null
            ? "The team it used to sit under still exists, so it is offered first. Pick another if the structure has moved on."
            : _previousParentId is null
                ? "This team sat at the top level. Leave it there, or pick a team for it to sit under."
                : "The team it used to sit under is gone. Pick where it belongs now, or leave it at the top level.";

        // Started without awaiting; LoadAsync catches every exception and clears Loading in its
        // finally, so the discarded task does not fault.
        _ = LoadAsync();
    }

    public override string Title => "Restore a team";
    public override IReadOnlyList<string> StepNames => ["Set primary teams", "Review what returns", "Confirm"];
    public override string FinishLabel => "Restore team";
    public override bool Fill => Step < 3;

    /// <summary>
    /// Whether primary teams can be set here. That needs the right to manage team members.
    /// </summary>
    public bool SetsPrimary => _model.ManagesMembers;

    public override string Rule => Step switch
    {
        1 when !SetsPrimary => "Setting primary teams needs Manage team members. The team comes back and nobody's primary team changes.",
        1 => "Ticking someone makes the restored team their primary team, replacing the one they have today. Terminated people are not offered.",
        2 => "Everyone who was in the team when it was archived comes back with it. Visibility grants do not.",
        _ => "The team becomes active again immediately, and its history from before archiving continues rather than restarting.",
    };

    public string TeamName => _teamName;

    /// <summary>The line explaining when the team was archived and why, shown under its name.</summary>
    public string ArchiveReasonLine { get; private set; }

    /// <summary>
    /// Counts over Candidates, which is empty when the user cannot manage members, so both counts
    /// are then 0.
    /// </summary>
    public int PreviousCount => Candidates.Count(c => c.WasPrimaryBefore);
    public int PickedCount => Candidates.Count(c => c.IsPicked);

    public string? TerminatedCheckLine { get; private set; }

    /// <summary>
    /// The team may have been restored under a different parent than the one it had
    /// when it was archived, so the parent gets its own step rather than being assumed.
    /// </summary>
    public IReadOnlyList<TeamOption> ParentTargets { get; }

    public int? ParentId { get; private set; }

    /// <summary>Says why this team's former parent is, or is not, the one pre-selected.</summary>
    public string ParentNote { get; }

    public override bool CanNext => !Loading;

    /// <summary>
    /// Starts out false, because each IsPicked starts equal to WasPrimaryBefore and ParentId starts
    /// as the former parent when it is still offered. If that parent is gone, ParentId is null but
    /// _previousParentId is not, so the workflow counts as dirty from the start.
    /// </summary>
    public override bool IsDirty =>
        Candidates.Any(c => c.IsPicked != c.WasPrimaryBefore) || ParentId != _previousParentId;

    public override string DiscardLine => $"Nothing has been restored. Your choices for {_teamName} haven't been saved.";

    /// <summary>
    /// Each selection method changes the shared RestorePrimary objects in place and then calls
    /// Notify so the view refreshes.
    /// </summary>
    public void Toggle(RestorePrimary c)
    {
        c.IsPicked = !c.IsPicked;
        Notify();
    }

    public void SelectAll()
    {
        foreach (var c in Candidates) c.IsPicked = true;
        Notify();
    }

    public void SelectPrevious()
    {
        foreach (var c in Candidates) c.IsPicked = c.WasPrimaryBefore;
        Notify();
    }

    public void SelectNone()
    {
        foreach (var c in Candidates) c.IsPicked = false;
        Notify();
    }

    public void SetParent(int? id)
    {
        ParentId = id;
        Notify();
    }

    private async Task LoadAsync()
    {
        try
        {
            _impact = await _api.GetRestoreImpactAsync(_teamId);
            if (_impact is null)
            {
                Failure = "What this team holds could not be read, so restoring it cannot be described.";
                return;
            }

            // Picks one of three wordings: no reason and no name, a name without a reason, or the
            // quoted reason with the name added only when one was recorded.
            ArchiveReasonLine = string.IsNullOrEmpty(_impact.ArchiveReason)
                ? string.IsNullOrEmpty(_impact.ArchivedByName)
                    ? "No reason was recorded when this team was archived."
                    : $"Archived by {_impact.ArchivedByName}. No reason was recorded."
                : $"Reason given when it was archived{(string.IsNullOrEmpty(_impact.ArchivedByName) ? string.Empty : $", by {_impact.ArchivedByName}")}: “{_impact.ArchiveReason}”";

            // Without the right to manage members no candidates are built at all, so nothing can
            // be picked and the unarchive sends an empty list.
            Candidates = _model.ManagesMembers
                ? _impact.PrimaryTeamCandidates
                    .OrderBy(c => c.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(c => new RestorePrimary
                    {
                        UserId = c.UserId,
                        Name = c.Name,
                        Abbr = string.IsNullOrWhiteSpace(c.Initials) ? WfWorkflow.Abbr(c.Name) : c.Initials,
                        Role = c.RoleName ?? string.Empty,
                        CurrentLine = string.IsNullOrEmpty(c.CurrentPrimaryTeamName)
                            ? "No primary team today"
                            : $"Primary today: {c.CurrentPrimaryTeamName}",
                        WasPrimaryBefore = c.WasPreviousPrimaryTeam,
                        IsPicked = c.WasPreviousPrimaryTeam,
                    })
                    .ToList()
                : new List<RestorePrimary>();

            // Leaders sort first (true before false when descending), then everyone is ordered by
            // name, ignoring case.
            Returning = _impact.Members
                .OrderByDescending(m => m.IsLeader)
                .ThenBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
                .Select(m => new ReturningPerson(
                    m.UserId,
                    m.Name,
                    string.IsNullOrWhiteSpace(m.Initials) ? WfWorkflow.Abbr(m.Name) : m.Initials,
                    m.RoleName ?? string.Empty,
                    m.IsLeader,
                    m.IsTerminated))
                .ToList();

            var terminated = _impact.Members.Count(m => m.IsTerminated);
            // With 2 terminated out of 5 members this reads "2 of the 5 are terminated…"; with
            // none, the line is null.
            TerminatedCheckLine = terminated switch
            {
                0 => null,
                1 => $"1 of the {_impact.Members.Count} is terminated. They return to the team as a terminated record and are not offered a primary team.",
                _ => $"{terminated} of the {_impact.Members.Count} are terminated. They return to the team as terminated records and are not offered a primary team.",
            };
        }
        catch (Exception ex)
        {
            Failure = ex.ToUserMessage();
        }
        finally
        {
            Loading = false;
            Notify();
        }
    }

    /// <summary>
    /// Summaries are rebuilt each time a step is entered, so going back, changing picks and coming
    /// forward again shows the current PickedCount.
    /// </summary>
    protected override void OnStepEntered()
    {
        if (_impact is null) return;

        if (Step == 2)
        {
            // Counts the members whose role the model treats as a client role; the remainder is
            // the other figure.
            var staff = _impact.Members.Count(m => _model.IsClientRole(m.RoleName));
            var clients = _impact.Members.Count - staff;
            Tiles =
            [
                new ImpactTile("Members returning", _impact.Members.Count.ToString(), $"{clients} staff · {staff} clients"),
                new ImpactTile("Primary set here", PickedCount.ToString(), "From step one"),
            ];
        }

        if (Step == 3)
        {
            var returning = _impact.Members.Count;
            // Example: 3 members returning with 0 picked gives "3 members return. Nobody's primary
            // team changes."; with 2 picked it gives "3 members return, 2 with it as their primary
            // team."
            var member = returning == 1 ? "1 member returns" : $"{returning} members return";
            ConfirmLines =
            [
                new("+", $"{_teamName} becomes active again."),
                new("+", PickedCount == 0
                    ? $"{member}. Nobody's primary team changes."
                    : $"{member}, {PickedCount} with it as their primary team."),
                new("−", "Visibility grants are not restored."),
            ];
        }
    }

    protected override async Task FinishAsync()
    {
        // If the unarchive succeeds and the parent move then fails, the team is back but
        // may be under the wrong parent. That needs saying, not retrying blindly.
        var restoredButNotMoved = false;

        var done = await RunAsync(async () =>
        {
            // Only ticked candidates are sent, as user ids, together with the unarchive call.
            var picked = Candidates.Where(c => c.IsPicked).Select(c => c.UserId).ToList();
            await _api.UnarchiveTeamAsync(_teamId, picked);

            // When the parent choice matches the former parent, the unarchive alone is enough.
            if (_previousParentId == ParentId)
                return;

            // Only the lookup and the move sit inside this try; a failed unarchive is not caught
            // here and is left to RunAsync.
            try
            {
                var current = await _api.GetTeamByIdAsync(_teamId);
                // Reads the team again after the unarchive; if it cannot be read, or already sits
                // under the chosen parent, no update is sent.
                if (current is null ||
                    current.ParentTeamId == ParentId)
                {
                    return;
                }

                await _api.UpdateTeamAsync(_teamId, TeamRequests.Update(current, r =>
                {
                    r.ParentTeamId = ParentId;
                    // Active is set together with the new parent, so the update request marks the
                    // team as active.
                    r.IsActive = true;
                }));
            }
            catch (Exception ex)
            {
                Notice = $"{_teamName} is restored, but it could not be moved under " +
                    $"{ParentTargets.FirstOrDefault(t => t.Id == ParentId)?.Name ?? "the top level"}: {ex.Message}";
                restoredButNotMoved = true;
            }
        });

        // If RunAsync reports that it did not complete, the method stops here and Done is not
        // called.
        if (!done) return;
        // A restore without the move stays open with the Notice shown instead of finishing, so the
        // user sees that the parent still needs attention.
        if (restoredButNotMoved) { Notify(); return; }
        Done(_teamId);
    }
}

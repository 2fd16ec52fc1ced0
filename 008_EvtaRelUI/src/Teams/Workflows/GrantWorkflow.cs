/*
 * Drives a four-step form that creates a visibility grant from a viewing team to a target team, or
 * replaces an existing grant. The constructor seeds target, reason and scope from the grant being
 * replaced. It snapshots those starting choices so IsDirty can compare against them. Rule and
 * CanNext switch on the current step. The scope labels and review lines are derived from the
 * target's member and child counts. FinishAsync creates the new grant and, when replacing, then
 * deletes the old one. It remembers what it created so a retry after a failed delete does not
 * create the grant again.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// Creates a visibility grant, and replaces one.
///
/// A grant is written to the activity log against the person who makes it. Four steps: the team
/// that is looking, the team it may see, the reason, and a review before the write.
/// </summary>
public sealed class GrantWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly VisibilityGrantDto? _replacing;
    /// <summary>
    /// The last grant successfully created by this workflow. It stays null until the first create
    /// succeeds and is compared on retry.
    /// </summary>
    private (int Viewer, int Target, bool Descendants, string Reason)? _created;
    /// <summary>
    /// The choices as they stood when the workflow opened, either empty or taken from the replaced
    /// grant.
    /// </summary>
    private readonly (int? Viewer, int? Target, string Reason, bool Descendants) _start;

    public GrantWorkflow(IRaldalioApiClient api, IReadOnlyList<TeamOption> teams, int? viewerTeamId, VisibilityGrantDto? replacing = null)
    {
        _api = api;
        _replacing = replacing;
        Teams = teams;
        // The viewer comes from the viewerTeamId argument, not from the replaced grant. It is kept
        // only if that team is in the visible list.
        ViewerId = viewerTeamId is { } id && teams.Any(t => t.Id == id) ? id : null;
        // The target comes from the replaced grant, but only when that team is visible to this
        // user.
        TargetId = replacing is { } r && teams.Any(t => t.Id == r.ToTeamId) ? r.ToTeamId : null;
        Reason = replacing?.Reason ?? string.Empty;
        // A new grant starts with descendants included. A replacement starts with the old grant's
        // scope.
        IncludeDescendants = replacing?.IncludeDescendants ?? true;
        _start = (ViewerId, TargetId, Reason, IncludeDescendants);
        Subtitle = replacing is null ? null : $"Replacing: {replacing.FromTeamName} can see {replacing.ToTeamName}";

        // When replacing and either team is missing from the list, the workflow opens with a
        // failure message rather than a half-filled form.
        if (replacing is not null && (ViewerId is null || TargetId is null))
            Failure = $"This grant is between {replacing.FromTeamName} and {replacing.ToTeamName}, and at least one of those teams is not visible to you. Replacing it needs someone who can see both.";
    }

    public override string Title => _replacing is null ? "Create a visibility grant" : "Replace a grant";

    public override IReadOnlyList<string> StepNames =>
        ["Which team is looking", "What it may see", "Why, and for how long", "Review and grant"];

    public override string FinishLabel => _replacing is null ? "Create grant" : "Replace the grant";

    public override bool Fill => Step == 1;

    /// <summary>
    /// Any step beyond 3 takes the default arm, the review text.
    /// </summary>
    public override string Rule => Step switch
    {
        1 => "A team already sees its own branch. A grant is only needed to reach across branches.",
        2 => "A grant discloses that these people EXIST, not only their details — they appear in search results and counts.",
        3 => "Write the reason for someone auditing this in a year, not for yourself today.",
        _ => _replacing is null
            ? "One grant, one decision: a start, a reason and an actor, written to the activity log against your name."
            : "Two entries are written, not one amended: the old grant ends and the new one begins.",
    };

    public const string ExpiryLine = "This grant stays until someone revokes it. An end date is not stored yet, so it cannot be set here.";

    public IReadOnlyList<TeamOption> Teams { get; }

    public int? ViewerId { get; private set; }

    public int? TargetId { get; private set; }

    public TeamOption? Viewer => Teams.FirstOrDefault(t => t.Id == ViewerId);

    public TeamOption? Target => Teams.FirstOrDefault(t => t.Id == TargetId);

    public string Search { get; private set; } = string.Empty;

    /// <summary>
    /// The current viewer stays listed even when the search excludes it, so the selection stays
    /// visible.
    /// </summary>
    public IReadOnlyList<TeamOption> Shown => Teams.Where(t => t.Id == ViewerId || WfWorkflow.Matches(Search.Trim(), t.Name, t.LeaderName)).ToList();

    public bool IncludeDescendants { get; private set; }

    public string Reason { get; private set; } = string.Empty;

    public string ScopeThisTeamLabel => Target is not null ? $"This team only — {Records(Target.MemberCount)}" : "This team only";

    public string ScopeDescendantsLabel =>
        Target is not null ? $"With the teams under it — {Records(Target.SubtreeMemberCount)}" : "With the teams under it";

    /// <summary>
    /// The wording follows ChildCount: 0 gives "no teams", 1 gives the singular, and 3 gives "The 3
    /// teams under it".
    /// </summary>
    public string ScopeThisTeamNote => Target is null
        ? "The team's own members only. Anything under it stays hidden."
        : $"{Target.Name}'s own {Target.StaffCount} staff and {Target.ClientCount} clients. " +
          (Target.ChildCount == 0 ? "It has no teams under it." :
           Target.ChildCount == 1 ? "The 1 team under it stays hidden." :
                                    $"The {Target.ChildCount} teams under it stay hidden.");

    public string ScopeDescendantsNote => Target is not null
        ? $"{Target.Name} and everything under it, now and in future. A team added under it later is visible without anyone granting it again."
        : "The team and everything under it, now and in future.";

    public string ScopeHint => IncludeDescendants
        ? "Including the teams under it is the wider of the two, and it keeps widening on its own. Pick it when the reason is about the team and every team below it, not about one team."
        : "This team only is fixed. If a team is added under this one, nobody gains access to it without a second grant.";

    private static string Records(int n) => n == 1 ? "1 record" : $"{n} records";

    /// <summary>
    /// Step 2 rejects a target that is the viewer itself. The final step rechecks that both teams
    /// are still resolvable.
    /// </summary>
    public override bool CanNext => Step switch
    {
        1 => Viewer is not null,
        2 => Target is not null && Target.Id != ViewerId,
        3 => Reason.Trim().Length > 0,
        _ => Viewer is not null && Target is not null,
    };

    // Anything moved from where the workflow opened (empty, or the grant being replaced).
    public override bool IsDirty => (ViewerId, TargetId, Reason, IncludeDescendants) != _start;

    public override string DiscardLine => "Nothing has been granted. Your choices haven't been saved.";

    /// <summary>
    /// Picking a new viewer leaves TargetId as it was, so the step-2 check is what stops a target
    /// equal to the viewer.
    /// </summary>
    public void PickViewer(TeamOption t) { ViewerId = t.Id; Notify(); }

    public void SetSearch(string v) { Search = v; Notify(); }

    public void SetTarget(int? id) { TargetId = id; Notify(); }

    public void SetScope(bool descendants) { IncludeDescendants = descendants; Notify(); }

    public void SetReason(string v) { Reason = v; Notify(); }

    public IReadOnlyList<ConfirmLine> ReviewLines
    {
        get
        {
            // The record count follows the scope. With MemberCount 4 and SubtreeMemberCount 12,
            // including descendants gives 12, otherwise 4. With no target it is 0.
            var records = Target is null ? 0 : IncludeDescendants ? Target.SubtreeMemberCount : Target.MemberCount;
            var lines = new List<ConfirmLine>();
            // For a replacement, the ending of the old grant is listed first.
            if (_replacing is not null)
                lines.Add(new ConfirmLine("−", $"The grant letting {_replacing.FromTeamName} see {_replacing.ToTeamName} ends."));
            lines.Add(new ConfirmLine("◉", IncludeDescendants
                ? $"{Viewer?.Name} can see {Target?.Name} and everything under it."
                : $"{Viewer?.Name} can see {Target?.Name}, that team only."));
            lines.Add(new ConfirmLine("+", records == 1
                ? "1 record becomes readable to the viewing team."
                : $"{records} records become readable to the viewing team."));
            return lines;
        }
    }

    public string CheckLine =>
        $"A grant discloses that these people exist, not only their details. Everyone in {Viewer?.Name} will see {Target?.Name}'s clients in search results and counts.";

    public IReadOnlyList<string> DoesNotDo
    {
        get
        {
            var does = new List<string>
            {
                $"It does not let {Viewer?.Name} edit anything in {Target?.Name}.",
                $"It is one direction. {Target?.Name} still cannot see {Viewer?.Name}.",
                "It does not survive archiving. If the team is archived the grant lapses and is not restored with it.",
            };
            if (_replacing is not null)
                does.Add("The old grant stays readable in the list with its end date and who ended it.");
            return does;
        }
    }

    protected override async Task FinishAsync()
    {
        // Both teams must still resolve from the list before anything is written.
        if (Viewer is null || Target is null) return;

        // Set inside the run when the old grant could not be deleted, and read after the run
        // returns.
        var oldStillActive = false;
        // If the run does not succeed, the workflow returns without calling Done and stays open.
        if (!await RunAsync(async () =>
        {
            // A finish pressed again after the old grant failed to end does not make the same grant twice.
            var grant = (Viewer.Id, Target.Id, IncludeDescendants, Reason.Trim());
            // The create is skipped when the same viewer, target, scope and reason were already
            // created. For example, if the first press creates the grant but the delete fails, a
            // second press only retries the delete. A changed reason produces a different tuple,
            // so a new grant is created.
            if (_created != grant) await _api.CreateVisibilityGrantAsync(new CreateVisibilityGrantRequest
            {
                FromTeamId = Viewer.Id,
                ToTeamId = Target.Id,
                IncludeDescendants = IncludeDescendants,
                Reason = Reason.Trim(),
            });
            // This is reached only after a create succeeds or is skipped, because an exception
            // from the create leaves the lambda first.
            _created = grant;

            // A plain creation needs nothing more.
            if (_replacing is null) return;

            // Ends the old grant only once the new one exists. If that removal fails, the
            // workflow stays open with a notice rather than finishing.
            try
            {
                await _api.DeleteVisibilityGrantAsync(_replacing.Id);
            }
            catch (Exception ex)
            {
                // The delete error is caught here, so the run still counts as successful. The new
                // grant is kept, and the notice explains what is left to do.
                Notice = "The new grant was created, but the old one is STILL ACTIVE and must be revoked from the list: " + ex.Message;
                oldStillActive = true;
            }
        }))
            return;

        // The workflow stays open and redraws so the notice about the still-active grant is seen.
        if (oldStillActive) { Notify(); return; }

        // No id is passed on completion.
        Done(null);
    }
}

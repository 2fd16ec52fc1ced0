/*
 * Collects a new team's name, description, type, parent and leader over two steps, then sends one
 * create request. The constructor starts loading leader candidates without waiting for them, so
 * the form opens at once and shows a loading state until the list arrives. Each setter changes one
 * value and calls Notify so the view redraws. The leader search filters a cached full list rather
 * than calling the API again. FinishAsync sends trimmed values and passes the new team's id to
 * Done only when the run succeeds.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// Creates a team, wherever it sits in the tree. A parent can be picked here so a team that
/// belongs somewhere does not have to be created at the top level and dragged into place later.
/// </summary>
public sealed class CreateTeamWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly int? _notLeader;
    /// <summary>
    /// Holds every loaded candidate, sorted by name. Leaders is the search-filtered view that
    /// RebuildLeaders rebuilds from it.
    /// </summary>
    private List<LeaderOption> _allLeaders = new();

    public CreateTeamWorkflow(IRaldalioApiClient api, IReadOnlyList<TeamOption> parents, int? preselectedParentId, int? notLeader)
    {
        _api = api;
        _notLeader = notLeader;
        Parents = parents;
        // A preselected parent is kept only if it is among the offered parents. For example, 7
        // with no parent 7 in the list falls back to null, the top level.
        ParentId = preselectedParentId is { } id && parents.Any(p => p.Id == id) ? id : null;
        // The load is not awaited. Its errors are caught inside LoadLeadersAsync and reported
        // through Failure, so nothing escapes the discarded task.
        _ = LoadLeadersAsync();
    }

    public override string Title => "Create a team";

    public override IReadOnlyList<string> StepNames => new[] { "Team details", "Review and create" };

    public override string FinishLabel => "Create team";

    public override bool Fill => Step == 1;

    public override string Rule => Step == 1
        ? "Every team has a leader — membership requests for this team route to them, and they become its first member."
        : "Nothing else is added. Members come from the team's own panel once it exists.";

    // ── detail ──────────────────────────────────────────────────────────────

    public string Name { get; private set; } = string.Empty;

    public string Description { get; private set; } = string.Empty;

    public TeamType TeamType { get; private set; } = TeamType.Reporting;

    public bool IsCoordination => TeamType == TeamType.Coordination;

    public IReadOnlyList<TeamOption> Parents { get; }

    public int? ParentId { get; private set; }

    public LeaderOption? Leader { get; private set; }

    public IReadOnlyList<LeaderOption> Leaders { get; private set; } = Array.Empty<LeaderOption>();

    public bool LeadersLoading { get; private set; } = true;

    public string LeaderSearch { get; private set; } = string.Empty;

    public string TypeConsequence => IsCoordination
        ? "The leader coordinates the work only, and this team can never be anyone's primary team."
        : "The leader is the manager, and this team can be someone's primary team.";

    public string? NameError => Name.Trim().Length == 0 ? "A team needs a name." : null;

    /// <summary>
    /// A whitespace-only name such as "  " trims to empty and blocks the step, just as a missing
    /// leader does.
    /// </summary>
    public override bool CanNext => Name.Trim().Length > 0 && Leader is not null;

    public override bool IsDirty => Name.Trim().Length > 0 || Description.Trim().Length > 0 || Leader is not null;

    public override string DiscardLine => "Nothing has been created. The details you typed haven't been saved.";

    /// <summary>
    /// Both a null ParentId and an id absent from Parents read as "Top level".
    /// </summary>
    public string ParentName => Parents.FirstOrDefault(p => p.Id == ParentId)?.Name ?? "Top level";

    public string TypeSummary => IsCoordination ? "Coordination" : "Reporting";

    public IReadOnlyList<string> OnCreateLines
    {
        get
        {
            var lines = new List<string>
            {
                ParentId is null ? "One new team at the top level." : $"One new team under {ParentName}.",
                $"{Leader?.Name ?? "The leader"} becomes the leader and its first member.",
                "No one else is added. Members come from the team's own panel.",
            };
            if (IsCoordination)
                lines.Add("As a Coordination team it can never be anyone's primary team.");
            return lines;
        }
    }

    public void SetName(string v) { Name = v; Notify(); }

    public void SetDescription(string v) { Description = v; Notify(); }

    public void SetType(TeamType t) { TeamType = t; Notify(); }

    public void SetParent(int? id) { ParentId = id; Notify(); }

    public void PickLeader(LeaderOption option) { Leader = option; Notify(); }

    /// <summary>
    /// The filter is rebuilt before Notify so the redraw already shows the narrowed list.
    /// </summary>
    public void SetLeaderSearch(string v) { LeaderSearch = v; RebuildLeaders(); Notify(); }

    private async Task LoadLeadersAsync()
    {
        try
        {
            // Only one page of up to 200 active staff and volunteers is requested.
            var page = await _api.GetUsersAsync(
                userTypes: new[] { UserType.Staff, UserType.Volunteer },
                isActive: true,
                pageSize: 200);

            // The excluded user is dropped by id. When _notLeader is null the comparison is true
            // for everyone, so no one is excluded. Sorting ignores case.
            _allLeaders = page.Items.Where(p => p.Id != _notLeader)
                .Select(p => new LeaderOption(p.Id, p.FullName, WfWorkflow.Abbr(p.FullName), p.RoleName))
                .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
            RebuildLeaders();
        }
        catch (Exception ex)
        {
            // On failure the candidate lists stay empty and the message is shown instead.
            Failure = ex.ToUserMessage();
        }
        finally
        {
            // This runs on success and failure alike, so the loading state always clears and the
            // view redraws.
            LeadersLoading = false;
            Notify();
        }
    }

    private void RebuildLeaders()
    {
        var needle = LeaderSearch.Trim();
        Leaders = _allLeaders
            .Where(l => l == Leader || WfWorkflow.Matches(needle, l.Name, l.Role))
            .ToList();
    }

    protected override async Task FinishAsync()
    {
        // Guards the finish. CanNext already requires a leader.
        if (Leader is null) return;

        int? created = null;
        // The id is captured inside the lambda, and Done receives it only when RunAsync reports
        // success.
        if (await RunAsync(async () =>
        {
            // A blank description is sent as null, not as an empty string.
            created = await _api.CreateTeamAsync(new CreateTeamRequest
            {
                Name = Name.Trim(),
                Description = Description.Trim().Length == 0 ? null : Description.Trim(),
                ParentTeamId = ParentId,
                TeamLeaderId = Leader.UserId,
                TeamType = TeamType,
            });
        }))
            Done(created);
    }
}

using Raldalio.Application.DTOs.Teams;
using Raldalio.Client;
using Raldalio.Client.Teams;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>
/// Put a team under a different parent, or take it to the top level. The teams under it move
/// with it, and who reports to whom follows the team tree, so a move can change managers —
/// which is why the "what changes" step is shown and nothing is written until the confirm is
/// finished.
/// </summary>
public sealed class MoveTeamWorkflow : TeamWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly TeamDetailDto _team;

    /// <summary>The choice meaning the top level, to tell it apart from "nothing picked yet".</summary>
    public const string TopLevel = "top";

    public MoveTeamWorkflow(IRaldalioApiClient api, TeamDetailDto team, IReadOnlyList<TeamNode> rows)
    {
        _api = api; _team = team;
        Subtitle = team.Name;
        NowLine = team.ParentTeamName is { } parent
            ? $"{team.Name} sits under {parent} now."
            : $"{team.Name} is a top-level team now.";
        // A team cannot sit under itself or a team under it.
        var branch = MoveTeamRules.TeamAndBelow(team.Id, rows);
        Targets = rows.Where(r => !branch.Contains(r.Id)).Select(r => TeamOption.From(r, rows)).ToList();
        TopLevelOffered = team.ParentTeamId is not null;
    }

    public override string Title => "Move team";

    public override IReadOnlyList<string> StepNames => ["Where it goes", "What changes"];

    public override string FinishLabel => "Move team";

    public override bool Fill => Step == 2;

    public override string Rule => Step switch
    {
        1 => "The teams under it move with it. Its members, leader and grants stay as they are.",
        _ => "Who reports to whom follows the team tree, so moving a team can change the "
            + "manager of the people who lead it.",
    };

    public string TeamName => _team.Name;

    public string NowLine { get; }

    public IReadOnlyList<TeamOption> Targets { get; }

    public bool TopLevelOffered { get; }

    public string Pick { get; private set; } = string.Empty;

    public string Reason { get; private set; } = string.Empty;

    public bool Loading { get; private set; }

    public TeamMoveImpactDto? Impact { get; private set; }

    /// <summary>
    /// Anything that is neither the top-level choice nor a number gives null, the same as top
    /// level.
    /// </summary>
    private int? ParentId => Pick == TopLevel ? null : int.TryParse(Pick, out var id) ? id : null;

    public override bool CanNext => Step switch
    {
        1 => Pick.Length > 0,
        _ => !Loading && Impact is { Refusal: null },
    };

    public override bool IsDirty => Pick.Length > 0 || Reason.Trim().Length > 0;

    public override string DiscardLine => $"{_team.Name} has not been moved.";

    /// <summary>
    /// A new pick drops the impact read for the old one, so step two can never show another
    /// destination's changes.
    /// </summary>
    public void SetPick(string value)
    {
        Pick = value ?? string.Empty;
        Impact = null;
        Notify();
    }

    public void SetReason(string value) { Reason = value ?? string.Empty; Notify(); }

    public IReadOnlyList<ConfirmLine> Lines => Impact is null
        ? Array.Empty<ConfirmLine>()
        : MoveTeamRules.Lines(Impact);

    /// <summary>
    /// The impact is fetched while leaving step one; returning false keeps the dialog on step one.
    /// </summary>
    protected override async Task<bool> LeavingStepAsync()
    {
        if (Step != 1) return true;

        Loading = true;
        Failure = null;
        Notify();
        try
        {
            Impact = await _api.GetMoveImpactAsync(_team.Id, ParentId);
            if (Impact is null)
                Failure = "What moving this team changes could not be read, so it cannot be moved from here.";
            return Impact is not null;
        }
        catch (Exception ex)
        {
            Failure = ex.ToUserMessage();
            // After a failed read Impact is still null from SetPick, so this keeps the dialog on
            // step one.
            return Impact is not null;
        }
        finally
        {
            Loading = false;
            Notify();
        }
    }

    protected override async Task FinishAsync()
    {
        var reason = Reason.Trim();
        // A reason that is blank after trimming is sent as null.
        if (await RunAsync(() => _api.MoveTeamAsync(_team.Id, ParentId, reason.Length == 0 ? null : reason)))
            Done(_team.Id);
    }
}

/// <summary>
/// Which teams sit under a team, and the lines that say what moving it changes.
/// </summary>
public static class MoveTeamRules
{
    /// <summary>
    /// The team itself and every team under it, walking the parent chain downwards.
    /// Each team is visited once, so a damaged tree cannot loop the page.
    /// </summary>
    public static HashSet<int> TeamAndBelow(int teamId, IReadOnlyList<TeamNode> rows)
    {
        // Top-level teams have no parent, so they are never anyone's child.
        var children = rows.Where(r => r.ParentId is not null)
            .ToLookup(r => r.ParentId!.Value, r => r.Id);

        // Marks every team already reached; Add returning false stops a cycle from being walked
        // again.
        var since = new HashSet<int> { teamId };
        var queue = new Queue<int>([teamId]);
        while (queue.TryDequeue(out var current))
        {
            foreach (var child in children[current])
            {
                if (since.Add(child)) queue.Enqueue(child);
            }
        }

        return since;
    }

    public static IReadOnlyList<ConfirmLine> Lines(TeamMoveImpactDto i)
    {
        var lines = new List<ConfirmLine>
        {
            new("→", $"{i.TeamName} moves from {Where(i.FromParentName, i.FromParentId)} to {Where(i.ToParentName, i.ToParentId)}."),
        };

        // TeamsMoving counts the team itself, so 4 moving means 3 below it.
        var below = i.TeamsMoving - 1;
        lines.Add(new ConfirmLine("→", below switch
        {
            0 => $"{People(i.PeopleMoving)} in it. Nobody joins or leaves a team.",
            1 => $"The 1 team under it moves too. {People(i.PeopleMoving)} in them. Nobody joins or leaves a team.",
            _ => $"The {below} teams under it move too. {People(i.PeopleMoving)} in them. Nobody joins or leaves a team.",
        }));

        if (i.ReportingChanges.Count == 0)
            lines.Add(new ConfirmLine("→", "Nobody's manager changes."));
        foreach (var c in i.ReportingChanges)
            lines.Add(new ConfirmLine("→",
                $"{c.Name} will report to {c.ToManager ?? "nobody"} instead of {c.FromManager ?? "nobody"}."));

        lines.Add(new ConfirmLine("→",
            $"Leaders above it: {Names(i.LeadersAboveNow)} today, {Names(i.LeadersAboveAfter)} after."));

        foreach (var g in i.GrantChanges)
            lines.Add(new ConfirmLine(g.Kind, g.Text));

        return lines;
    }

    /// <summary>
    /// A known parent whose name came back empty is shown as hidden rather than as the top level.
    /// </summary>
    private static string Where(string? name, int? id)
        => id is null ? "the top level" : "under " + (name ?? "a team you cannot see");

    private static string People(int n) => n == 1 ? "1 person is" : $"{n} people are";

    private static string Names(IReadOnlyList<string> names)
        => names.Count == 0 ? "none" : string.Join(", ", names);
}

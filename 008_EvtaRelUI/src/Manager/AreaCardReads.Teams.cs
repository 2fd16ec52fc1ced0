using Raldalio.Client;

namespace EvtaRel.UI.Manager;

/// <summary>The People cards about teams and the reader's own induction, over the teams and induction reads.</summary>
public sealed partial class AreaCardReads
{
    /// <summary>Teams with no leader, the teams the reader can see.</summary>
    private async Task<AreaFigure> TeamsHealthAsync(IRaldalioApiClient api)
    {
        var teams = await Shared("teams", api.GetTeamsAsync);
        var leaderless = teams.Where(t => !t.IsSystemTeam && t.TeamLeaderId is null && InTeam(t.Id))
            .OrderBy(t => t.Name).ToList();
        return new AreaFigure(N(leaderless.Count),
            leaderless.Count == 0 ? "Every team has a leader." : Plural(leaderless.Count, "team has", "teams have") + " no leader.",
            leaderless.Count > 0)
        {
            Rows = leaderless.Select(t => new AreaRow(t.Name, "No leader · " + Plural(t.MemberCount, "member", "members"), true)).ToList(),
            Empty = "Every team has a leader.",
            Go = CardTarget.For("teams-health"),
        };
    }

    /// <summary>Team membership requests waiting for the reader to decide, oldest first.</summary>
    private async Task<AreaFigure> TeamRequestsWaitingAsync(IRaldalioApiClient api)
    {
        var waiting = (await Shared("team-requests", api.GetPendingApprovalsAsync)).OrderBy(r => r.RequestedAt).ToList();
        return new AreaFigure(N(waiting.Count),
            waiting.Count == 0 ? "No team request is waiting on you." : Plural(waiting.Count, "team request waits", "team requests wait") + " on you.",
            waiting.Any(r => r.HasWarning))
        {
            Rows = waiting.Select(r => new AreaRow(
                $"{r.TargetUserName} · {(r.Action == Raldalio.Core.Enums.RequestAction.Remove ? "leave" : "join")} {r.TeamName}",
                $"Asked by {r.RequestedByName} {Day(r.RequestedAt)}" + (r.HasWarning ? " · " + r.WarningMessage : ""), r.HasWarning)).ToList(),
            Empty = "No team request is waiting on you.",
            Go = CardTarget.For("team-requests-waiting"),
        };
    }

    /// <summary>The reader's own induction: not started, under way with its manager and follow-ups, done or stopped.</summary>
    private async Task<AreaFigure> MyInductionAsync(IRaldalioApiClient api)
    {
        var me = await MeAsync(api);
        var person = await Shared($"my-induction-{me}", () => api.GetInductionPersonAsync(me));
        if (person?.Induction is not { } i)
            return new AreaFigure("Not started", "No induction is set up for you.") { Empty = "No induction is set up for you." };
        if (i.StoppedAt is { } stopped)
            return new AreaFigure("Stopped", $"Stopped {Day(stopped)}" + (i.StopReason is { Length: > 0 } why ? " · " + why : "."));
        if (i.CompletedAt is { } done)
            return new AreaFigure("Done", $"Finished {Day(done)}" + (i.Outcome is { Length: > 0 } outcome ? " · " + outcome : "."));
        return new AreaFigure(Day(i.StartsOn), $"With {i.ManagerName}", i.OpenFollowUps > 0)
        {
            Counts = [new AreaCount("follow-ups open", N(i.OpenFollowUps), i.OpenFollowUps > 0)],
            Empty = "Nothing is left to follow up.",
        };
    }
}

using Raldalio.Client;

namespace EvtaRel.UI.Manager;

/// <summary>The People cards about teams and the reader's own induction, over the teams and induction reads.</summary>
public sealed partial class AreaCardReads
{
    /// <summary>Teams with no leader, and people with no team.</summary>
    private async Task<AreaFigure> TeamsHealthAsync(IRaldalioApiClient api)
    {
        var teams = await Shared("teams", api.GetTeamsAsync);
        var leaderless = teams.Where(t => !t.IsSystemTeam && t.TeamLeaderId is null && InTeam(t.Id))
            .OrderBy(t => t.Name).ToList();
        var teamless = (await Shared("unassigned-users", api.GetUnassignedUsersAsync)).OrderBy(u => u.FullName).ToList();
        var total = leaderless.Count + teamless.Count;
        return new AreaFigure(N(total),
            total == 0 ? "Every team has a leader, and everyone is in a team."
                : $"{Plural(leaderless.Count, "team", "teams")} with no leader, {Plural(teamless.Count, "person", "people")} in no team.",
            total > 0)
        {
            Counts = [new AreaCount("teams with no leader", N(leaderless.Count), leaderless.Count > 0), new AreaCount("people in no team", N(teamless.Count), teamless.Count > 0)],
            Rows = leaderless.Select(t => new AreaRow(t.Name, "No leader · " + Plural(t.MemberCount, "member", "members"), true))
                .Concat(teamless.Select(u => new AreaRow(u.FullName, "In no team", true))).ToList(),
            Empty = "Every team has a leader, and everyone is in a team.",
            Go = CardTarget.For("teams-health"),
        };
    }

    /// <summary>Cover asks to the reader, and access and team membership requests for the reader to decide, oldest first.</summary>
    private async Task<AreaFigure> TeamRequestsWaitingAsync(IRaldalioApiClient api)
    {
        var board = await Shared("leave-cover", api.GetLeaveCoverBoardAsync);
        var covers = board.Covers.Where(c => c.CoverUserId == board.ViewerUserId && c.State == Raldalio.Core.LeaveCoverState.Asked)
            .Select(c => (At: c.AskedAt, Row: new AreaRow($"Cover {c.TeamName} for {c.ManagerName}",
                $"{Day(c.FromDate)} to {Day(c.ToDate)} · asked by {c.AskedByName}", c.Running))).ToList();
        var access = await Shared("access-requests", api.GetAccessRequestQueueAsync);
        var asked = (access.Decides ? access.Waiting : [])
            .Select(a => (At: a.SentAt, Row: new AreaRow($"{a.SubjectName} · {a.What}", $"Asked by {a.AskerName} {Day(a.SentAt)}"))).ToList();
        var members = (await Shared("team-requests", api.GetPendingApprovalsAsync))
            .Select(r => (At: r.RequestedAt, Row: new AreaRow(
                $"{r.TargetUserName} · {(r.Action == Raldalio.Core.Enums.RequestAction.Remove ? "leave" : "join")} {r.TeamName}",
                $"Asked by {r.RequestedByName} {Day(r.RequestedAt)}" + (r.HasWarning ? " · " + r.WarningMessage : ""), r.HasWarning))).ToList();
        var total = covers.Count + asked.Count + members.Count;
        return new AreaFigure(N(total),
            total == 0 ? "Nothing is waiting on you." : Plural(total, "request waits", "requests wait") + " on you.",
            covers.Count > 0)
        {
            Counts = [new AreaCount("cover asks", N(covers.Count), covers.Count > 0), new AreaCount("access", N(asked.Count)), new AreaCount("team membership", N(members.Count))],
            Rows = covers.Concat(asked).Concat(members).OrderBy(x => x.At).Select(x => x.Row).ToList(),
            Empty = "Nothing is waiting on you.",
            Go = CardTarget.For("team-requests-waiting"),
        };
    }

    /// <summary>The reader's own induction: its weeks, whose turn each is, and what is left; or that it is not started, done or stopped.</summary>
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
        // The weeks still to do, in the order they fall due, each with whose turn it is.
        var weeksDone = i.Weeks.Count(w => w.State == "completed");
        var left = i.Weeks.Where(w => w.State != "completed").OrderBy(w => w.DueOn).ToList();
        static string Whose(Raldalio.Application.DTOs.Inductions.InductionWeekDto w) => w.WaitingOn is { Length: > 0 } who ? "with " + who + " · " : "";
        return new AreaFigure($"{N(weeksDone)} of {N(i.Weeks.Count)}",
            left.FirstOrDefault(w => w.State == "current") is { } now
                ? $"{now.Name}: {Whose(now)}due {Day(now.DueOn)}."
                : $"Your induction with {i.ManagerName} starts {Day(i.StartsOn)}.",
            left.Any(w => w.Overdue) || i.OpenFollowUps > 0)
        {
            Counts = [new AreaCount("weeks done", $"{N(weeksDone)} of {N(i.Weeks.Count)}"), new AreaCount("follow-ups open", N(i.OpenFollowUps), i.OpenFollowUps > 0)],
            Rows = left.Select(w => new AreaRow($"Week {w.Number} · {w.Name}", $"{Whose(w)}due {Day(w.DueOn)}", w.Overdue)).ToList(),
            Empty = "Nothing is left of your induction.",
        };
    }
}

using EvtaRel.UI.Components;

using Raldalio.Application.DTOs.Dashboard.Charts;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The area cards on the co-ordinator hub, and the level under each, read from the endpoints they reuse
/// rather than a figures list of their own.
/// </summary>
public sealed partial class AreaCardReads
{
    /// <summary>
    /// Reads the housing attention of the given kinds into a figure: how much is waiting, how much of it
    /// is overdue, and the rows themselves. Asked for more than one kind, the counts split it by kind.
    /// </summary>
    public async Task<AreaFigure?> ResHousesLevelAsync(IRaldalioApiClient api, string[] kinds, string none)
    {
        var centre = await ResHousesCentreAsync(api);
        // Overdue rows come first, then by due date with undated rows last (DateTime.MaxValue),
        // then by house name.
        var attention = centre.Attention.Where(a => kinds.Contains(a.Kind))
            .OrderBy(a => ResOverdue(a) ? 0 : 1).ThenBy(a => a.Due ?? DateTime.MaxValue).ThenBy(a => a.HouseName).ToList();
        var overdue = attention.Count(ResOverdue);
        // Everything not overdue is counted as due soon, including rows with no due date.
        var dueSoon = attention.Count - overdue;
        // With more than one kind the split assumes the hazard review and fire safety kinds; any
        // other kind asked for still counts in the total but in neither split.
        var counts = kinds.Length > 1
            ? new[]
            {
                new AreaCount("hazards", N(attention.Count(a => a.Kind == ResKindHazardReview))),
                new AreaCount("plans", N(attention.Count(a => a.Kind == ResKindFireSafety)))
            }
            : new[] { new AreaCount("due soon", N(dueSoon)) };
        // The figure is flagged as a warning whenever anything is overdue.
        return new AreaFigure(N(attention.Count), attention.Count == 0 ? none : $"{N(overdue)} overdue, {N(dueSoon)} due in the next week.", overdue > 0)
        {
            Counts = [new AreaCount("overdue", N(overdue), overdue > 0), .. counts],
            Rows = attention.Select(a => new AreaRow($"{a.HouseName} · {a.Title}",
                a.Due is { } d ? $"{(ResOverdue(a) ? "Overdue, was due" : "Due")} {Day(d)}" : a.State, ResOverdue(a))).ToList(),
            Empty = none
        };
    }

    /// <summary>
    /// Reads the houses into a figure: people moving in and the checklists still owed on them.
    /// </summary>
    public async Task<AreaFigure?> ResRosterLevelAsync(IRaldalioApiClient api)
    {
        var centre = await ResHousesCentreAsync(api);
        var movingIn = centre.Houses.Sum(h => h.MovingIn);
        var attention = centre.Attention.Where(a => a.Kind == ResKindMoveIn)
            .OrderBy(a => ResOverdue(a) ? 0 : 1).ThenBy(a => a.Due ?? DateTime.MaxValue).ThenBy(a => a.HouseName).ToList();
        var overdue = attention.Count(ResOverdue);
        // Houses that already have a move-in checklist are listed through their checklist rows, so
        // they are left out of the plain moving-in rows below.
        var withCheck = attention.Select(a => a.HouseId).ToHashSet();
        var houses = centre.Houses.Where(h => h.MovingIn > 0 && !withCheck.Contains(h.Id)).OrderBy(h => h.Name).ToList();
        // The total is people moving in, not checklists; for example 3 people in two houses with
        // one open checklist reads "3 moving in, 1 checklist not finished."
        return new AreaFigure(N(movingIn), movingIn == 0 && attention.Count == 0 ? "Nobody is moving in." : $"{N(movingIn)} moving in, {Plural(attention.Count, "checklist", "checklists")} not finished.", overdue > 0)
        {
            Counts = new[] { new AreaCount("moving in", N(movingIn)), new AreaCount("checklists to finish", N(attention.Count)), new AreaCount("overdue", N(overdue), overdue > 0) },
            Rows = attention.Select(a => new AreaRow(a.HouseName, $"{a.Title}{(a.Due is { } d ? $" · {(ResOverdue(a) ? "moved in" : "moves in")} {Day(d)}" : "")}", ResOverdue(a)))
                .Concat(houses.Select(h => new AreaRow(h.Name, $"{N(h.MovingIn)} moving in", false))).ToList(),
            Empty = "Nobody is moving in."
        };
    }

    /// <summary>
    /// The level behind the cancellations card: the week's shifts that did not go ahead for the teams
    /// this login can see, with the late cancellations that are still claimed called out.
    /// </summary>
    public static async Task<AreaLevel> RosterCancellationsLevelAsync(IRaldalioApiClient api, DateTime week)
    {
        const string opens = "A shift opens at the side, where it can be reviewed.";
        var read = await api.GetRosterCancellationShiftsAsync(week);
        // A team id of 0 is passed to InTeam as null, so shifts without a team are judged by
        // whatever InTeam does with no team rather than as team 0.
        var shifts = read.Shifts.Where(s => InTeam(s.TeamId != 0 ? s.TeamId : null)).ToList();
        // Late cancellations are the rows grouped as "short"; claimed counts across every group,
        // so the note can say more are claimed than are late.
        var late = shifts.Count(s => s.Group == "short");
        var claimed = shifts.Count(s => s.Claimed);

        var level = new AreaLevel($"Shifts that did not go ahead, week from {read.WeekFrom:d MMMM}");
        level.Back = "All weeks";
        level.Columns = new[]
        {
            new AreaLevelColumn("when", "When") { Width = "minmax(150px,0.9fr)", Noun = "time" },
            new AreaLevelColumn("client", "Client") { Width = "minmax(140px,1fr)", Filter = true, Noun = "client" },
            new AreaLevelColumn("staff", "Staff member") { Width = "minmax(140px,1fr)", Filter = true, Noun = "staff member" },
            new AreaLevelColumn("what", "What happened") { Width = "minmax(170px,1fr)", Noun = "outcome" }
        };
        level.Rows = shifts.Select(s => new AreaLevelRow($"s{s.ShiftId}", new Dictionary<string, string>
        {
            ["when"] = $"{s.Start:ddd d MMM}",
            ["client"] = s.ClientName ?? "No client",
            ["staff"] = s.StaffName ?? "Open shift",
            ["what"] = s.Outcome
        })
        {
            // Each sub-line sits under the cell with the same key; empty strings leave the cell
            // with no second line rather than dropping the key.
            Subs = new Dictionary<string, string>
            {
                ["when"] = $"{s.Start:h:mmtt} to {s.End:h:mmtt}".ToLowerInvariant(),
                ["client"] = s.OtherClients > 0 ? $"and {Plural(s.OtherClients, "other client", "other clients")}" : "",
                ["staff"] = s.Kind ?? "",
                ["what"] = s.Claimed ? "Still claimed" : ""
            },
            Sorts = new Dictionary<string, IComparable> { ["when"] = s.Start },
            Tile = s.Group,
            Shift = s.ShiftId,
            Warn = s.Claimed
        }).ToList();
        // A tile appears only for an outcome group that has at least one shift this week, in the
        // order RosterOutcomeKeys lists them.
        level.Tiles = RosterOutcomeKeys.Where(k => shifts.Any(s => s.Group == k.Key))
            .Select(k => new AreaLevelTile(k.Key, k.Label, k.Tone)).ToList();
        level.TilesLabel = "What happened";
        level.WayOut = "Open the team roster for this week";
        level.WayOutTo = TeamRosterFor(read.WeekFrom);
        // With no late cancellations the note is only the opening hint, even if some other shift
        // is still claimed.
        level.Note = late <= 0
            ? opens
            : $"{N(claimed)} of the {Plural(late, "late cancellation", "late cancellations")} {(claimed == 1 ? "is" : "are")} still claimed. {opens}";
        level.Noun = "shifts";
        level.Empty = "No shifts were cancelled, stood down or did not go ahead that week for the people you can see.";
        return level;
    }
}

/*
 * Checks LeaveCoverBoard over one team's covers, all set relative to a fixed today: which leader
 * line a viewer sees, how an ended cover reads, who may end a cover, and the day a finished cover
 * is logged on.
 */
using Raldalio.Application.DTOs.Teams;
using Raldalio.Client.Teams;
using Raldalio.Core;

namespace Raldalio.Tests.Client.Rules;

/// <summary>Who sees which cover line on a team card, and how a closed cover reads.</summary>
public class LeaveCoverBoardTests
{
    private static readonly DateTime Today = new(2026, 3, 10);

    /// <summary>
    /// Dates are whole-day offsets from Today, and LastDay always equals ToDate here.
    /// </summary>
    private static LeaveCoverDto Cover(LeaveCoverState state, int fromDay, int toDay, bool withdrawn = false,
        DateTime? answeredAt = null) => new()
    {
        Id = 1, TeamId = 7, TeamName = "North", ManagerUserId = 1, ManagerName = "Ana Reid", CoverUserId = 2,
        CoverName = "Priya Shah", AskedByUserId = 1, AskedByName = "Ana Reid", State = state,
        FromDate = Today.AddDays(fromDay), ToDate = Today.AddDays(toDay), LastDay = Today.AddDays(toDay),
        AskedAt = Today.AddDays(-5), Withdrawn = withdrawn, AnsweredAt = answeredAt,
    };

    private static LeaveCoverBoardDto Board(int viewer, bool seesAll, params LeaveCoverDto[] covers) =>
        new() { ViewerUserId = viewer, SeesAll = seesAll, Covers = [.. covers] };

    [Theory]
    [InlineData(1, false, true)]   // the manager away sees the waiting ask
    [InlineData(2, false, true)]   // so does the person asked
    [InlineData(9, true, true)]    // and one who sees all
    [InlineData(9, false, false)]  // nobody else does
    public void A_waiting_ask_shows_only_to_those_it_concerns(int viewer, bool seesAll, bool shown) =>
        Assert.Equal(shown, LeaveCoverBoard.LeaderLine(Board(viewer, seesAll, Cover(LeaveCoverState.Asked, 1, 3)), 7, Today) is not null);

    [Fact]
    public void A_running_cover_wins_over_a_waiting_ask()
    {
        var line = LeaveCoverBoard.LeaderLine(Board(1, true, Cover(LeaveCoverState.Asked, 1, 3),
            Cover(LeaveCoverState.Accepted, -1, 2)), 7, Today)!;
        // The accepted cover that began yesterday is shown instead of the pending ask, in the
        // accent tone, naming the cover and its last day two days ahead.
        Assert.Equal(("Covered by Priya Shah until Thu 12 Mar", "accent"), (line.Text, line.Tone));
    }

    [Fact]
    public void A_withdrawn_cover_past_its_last_day_no_longer_covers() =>
        Assert.Null(LeaveCoverBoard.LeaderLine(Board(1, false, Cover(LeaveCoverState.Ended, -4, -1)), 7, Today));

    [Theory]
    [InlineData(true, false, "Replaced by a newer ask")]
    [InlineData(true, true, "Withdrawn before it started")]
    [InlineData(false, true, "After 12 Mar")]
    public void An_ended_cover_says_how_it_ended(bool withdrawn, bool answered, string expected) =>
        Assert.StartsWith(expected, LeaveCoverBoard.Sub(Cover(LeaveCoverState.Ended, 0, 2, withdrawn, answered ? Today : null), Today));

    [Fact]
    public void Only_the_manager_away_may_end_an_accepted_cover()
    {
        var c = Cover(LeaveCoverState.Accepted, 0, 2);
        // Viewer 1 is the manager away and viewer 2 the cover, and not even the manager may end a
        // cover that is still only asked.
        Assert.True(LeaveCoverBoard.CanEnd(Board(1, true, c), c));
        Assert.False(LeaveCoverBoard.CanEnd(Board(2, true, c), c));
        Assert.False(LeaveCoverBoard.CanEnd(Board(1, true, c), c with { State = LeaveCoverState.Asked }));
    }

    [Fact]
    public void A_finished_cover_is_logged_the_day_after_its_end()
    {
        var rows = LeaveCoverBoard.HistoryRows(Board(1, false, Cover(LeaveCoverState.Finished, -5, -2),
            Cover(LeaveCoverState.Accepted, 0, 1)));
        // Only the finished cover yields a row, dated the day after its last day: two days ago
        // plus one.
        Assert.Equal(Today.AddDays(-1), Assert.Single(rows).Day);
    }
}

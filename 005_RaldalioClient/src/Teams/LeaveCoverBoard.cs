using Raldalio.Application.DTOs.Teams;
using Raldalio.Core;
using Raldalio.Core.Time;

namespace Raldalio.Client.Teams;

/// <summary>
///     One lit sentence under the leader's name on the team card — while cover
///     runs, or the newest ask still waiting, or nothing at all.
/// </summary>
public sealed record CoverLine(string Text, string Tone);

/// <summary>
///     One row of the finished-covers archive, shaped the same whatever puts it in
///     front of the page — a finished cover on the server's Leave-and-cover board,
///     or one cover event in the team's audit log — so the page draws one
///     row and never leaks the difference.
/// </summary>
public sealed record CoverHistoryRow(int CoverId, DateTime Day, string Action, string Team, string Detail);

/// <summary>
///     The home page's <b>Leave and cover</b> board, worked out once beside the
///     component — which row reads which way, what the grid shows, and who has cover
///     over whom — so a glance at what a manager sees never needs the service behind
///     it.
/// </summary>
public static class LeaveCoverBoard
{
    private static readonly System.Globalization.CultureInfo Nz = NzCulture.Nz;

    public static string Day(DateTime d)
    {
        return d.ToString("ddd d MMM", Nz);
    }

    public static string Short(DateTime d)
    {
        return d.ToString("d MMM", Nz);
    }

    public static string Range(DateTime from, DateTime to)
    {
        return Day(from) + " to " + Day(to);
    }

    public static string Compact(DateTime from, DateTime to)
    {
        return Short(from) + " – " + Short(to);
    }

    public static string DaysWord(DateTime from, DateTime to)
    {
        var n = LeaveCoverRules.Days(from, to);
        return n == 1 ? "1 day" : $"{n} days";
    }

    /// <summary>
    ///     The covers on the Leave and cover archive log — one row per finished
    ///     cover or lapsed ask, each wording its own end (a finished
    ///     cover, or an ask that lapsed unanswered). Pass a leader's teams, or none for
    ///     every cover on the board.
    /// </summary>
    public static IReadOnlyList<CoverHistoryRow> HistoryRows(LeaveCoverBoardDto board,
        IReadOnlySet<int>? ledTeamIds = null)
    {
        // Only the Finished and Lapsed states make archive rows; every other state maps to null
        // and is dropped by OfType, so it never reaches the page. A null team set means no filter,
        // but an empty set matches nothing.
        return board.Covers
            .Where(c => ledTeamIds is null || ledTeamIds.Contains(c.TeamId))
            .Select(c => c.State switch
            {
                // A finished cover ran through its last day, so it is dated on the day after.
                LeaveCoverState.Finished => new CoverHistoryRow(
                    c.Id,
                    c.ToDate.Date.AddDays(1),
                    "Cover finished",
                    c.TeamName,
                    $"{c.CoverName} covered {c.TeamName} for {c.ManagerName}, {Compact(c.FromDate, c.ToDate)}"),

                LeaveCoverState.Lapsed => new CoverHistoryRow(
                    c.Id,
                    LeaveCoverRules.LapsesOn(c.FromDate, c.ToDate, c.AskedAt),
                    "Cover ask lapsed",
                    c.TeamName,
                    $"{c.CoverName} did not answer the ask to cover {c.TeamName} for {c.ManagerName}, {Compact(c.FromDate, c.ToDate)}"),

                _ => null!
            })
            .OfType<CoverHistoryRow>()
            .ToList();
    }

    /// <summary>The first word of a name — "Priya Shah" reads as "Priya" in a sentence.</summary>
    public static string First(string name)
    {
        // An empty or all-space name has no first word, so the whole name is returned as it stands
        // instead of null.
        return name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name;
    }

    public static string StateWord(LeaveCoverState state)
    {
        return state switch
        {
            LeaveCoverState.Asked => "Asked",
            LeaveCoverState.Accepted => "Accepted",
            LeaveCoverState.Declined => "Declined",
            LeaveCoverState.Ended => "Ended early",
            LeaveCoverState.Finished => "Finished",
            _ => "Lapsed"
        };
    }

    public static string Tone(LeaveCoverDto c)
    {
        // An ended cover keeps the accent tone only while its last day is still today or later and
        // it was not withdrawn. Once that day passes, or if it was withdrawn, it turns muted like
        // the other closed states.
        return c.State switch
        {
            LeaveCoverState.Accepted => "accent",
            LeaveCoverState.Ended when c.Withdrawn == false && c.LastDay >= DateTime.Today => "accent",
            LeaveCoverState.Declined => "warn",
            LeaveCoverState.Asked => string.Empty,
            _ => "muted"
        };
    }

    /// <summary>The covers asking the reader to take a team on, soonest first.</summary>
    public static IReadOnlyList<CoverAskRow> Waiting(LeaveCoverBoardDto board, DateTime today)
    {
        // Only asks still waiting on the reader show up here. When someone asks on the manager's
        // behalf, the asker's name is shown along with whose team it is.
        return board.Covers
            .Where(c => c.CoverUserId == board.ViewerUserId && c.State == LeaveCoverState.Asked)
            .OrderBy(c => c.FromDate)
            .Select(c => new CoverAskRow(
                c.Id,
                c.AskedByUserId == c.ManagerUserId ? c.ManagerName : $"{c.AskedByName}, for {c.ManagerName}",
                First(c.AskedByName),
                c.TeamName,
                $"{Range(c.FromDate, c.ToDate)} · {DaysWord(c.FromDate, c.ToDate)} · asked {Ago(c.AskedAt, today)}",
                $"While you cover, its {Count(c.StaffCount, "staff member", "staff")} and {Count(c.ClientCount, "client", "clients")} open to you."))
            .ToList();
    }

    /// <summary>Everything the caller has asked, answered, or still got running, newest first.</summary>
    public static IReadOnlyList<CoverMineRow> Mine(LeaveCoverBoardDto board, DateTime today)
    {
        // A cover shows up when the reader either sent the ask or is the manager away, so one row
        // can match both ways. It is sorted on AskedAt, newest first.
        return board.Covers
            .Where(c => c.AskedByUserId == board.ViewerUserId || c.ManagerUserId == board.ViewerUserId)
            .Select(c =>
            {
                // When the reader is the manager, the asker is named only if it was someone else.
                // When the reader asked for another manager, that manager is named instead.
                var whose = c.ManagerUserId == board.ViewerUserId
                    ? c.AskedByUserId == c.ManagerUserId ? "" : " · asked by " + c.AskedByName
                    : " · for " + c.ManagerName;

                // A withdrawn cover with no answer time is read as an ask replaced by a newer one.
                // Every state without its own arm, including Accepted, Finished and other ended
                // covers, reads as accepted.
                var (read, in2) = c.State switch
                {
                    LeaveCoverState.Asked => ("With " + c.CoverName,
                        $"{Range(c.FromDate, c.ToDate)}{whose} · sent {c.AskedAt.ToNz().ToStamp("d MMM")}"),
                    LeaveCoverState.Lapsed => (c.CoverName + " did not answer",
                        $"{Range(c.FromDate, c.ToDate)}{whose} · sent {c.AskedAt.ToNz().ToStamp("d MMM")}"),
                    LeaveCoverState.Declined => (c.CoverName + Answered(c),
                        $"{Range(c.FromDate, c.ToDate)}{whose} · sent {c.AskedAt.ToNz().ToStamp("d MMM")}"),
                    LeaveCoverState.Ended when c.Withdrawn && c.AnsweredAt is null => (
                        "Ask replaced by a newer one",
                        $"{Range(c.FromDate, c.ToDate)}{whose} · sent {c.AskedAt.ToNz().ToStamp("d MMM")}"),
                    _ => (c.CoverName + " accepted" + Answered(c),
                        $"{Range(c.FromDate, c.ToDate)}{whose} · sent {c.AskedAt.ToNz().ToStamp("d MMM")}")
                };

                return new CoverMineRow(
                    c.Id,
                    c.TeamName + " · covered by " + c.CoverName,
                    in2,
                    read,
                    StateWord(c.State),
                    Tone(c),
                    c.State == LeaveCoverState.Declined ? c.DeclineReason : null,
                    c.State == LeaveCoverState.Declined ? First(c.CoverName) : null,
                    CanEnd(board, c),
                    c.AskedAt);
            })
            .OrderByDescending(r => r.Sort)
            .ToList();
    }

    /// <summary>
    ///     Whether the reader may end this cover — the manager away, while the cover
    ///     stands accepted.
    /// </summary>
    public static bool CanEnd(LeaveCoverBoardDto board, LeaveCoverDto c)
    {
        // Only the manager away may end the cover, and only while it stands accepted. Asked, ended
        // or finished covers cannot be ended from here.
        return c.ManagerUserId == board.ViewerUserId && c.State == LeaveCoverState.Accepted;
    }

    /// <summary>The sentence under the leader's name on the team card.</summary>
    public static CoverLine? LeaderLine(LeaveCoverBoardDto board, int teamId, DateTime today)
    {
        // A cover that ended early but was not withdrawn still counts until its last day. It can
        // stand in for a running cover; the earliest start wins.
        var covering = board.Covers
            .Where(c => c.TeamId == teamId && !c.Withdrawn && c.LastDay >= today &&
                        c.State is LeaveCoverState.Accepted or LeaveCoverState.Ended)
            .OrderBy(c => c.FromDate)
            .FirstOrDefault();

        if (covering is not null)
        {
            // A cover that has already started gets the lit accent tone. One still in the future
            // gets no tone and names its start day.
            return covering.FromDate <= today
                ? new CoverLine("Covered by " + covering.CoverName + " until " + Day(covering.LastDay), "accent")
                : new CoverLine($"{covering.CoverName} covers from {Day(covering.FromDate)} to {Day(covering.LastDay)}",
                    string.Empty);
        }

        // A waiting ask is shown only to a viewer who sees all, the manager away, or the person
        // asked. Others see no line at all.
        var waiting = board.Covers
            .Where(c => c.TeamId == teamId && c.State == LeaveCoverState.Asked &&
                        (board.SeesAll || c.ManagerUserId == board.ViewerUserId ||
                         c.CoverUserId == board.ViewerUserId))
            .OrderBy(c => c.FromDate)
            .FirstOrDefault();

        // The card line is null when there is nothing covering and nothing waiting, so the card
        // shows no sentence.
        return waiting is not null
            ? new CoverLine($"{waiting.CoverName} asked to cover {Compact(waiting.FromDate, waiting.ToDate)} · not answered",
                string.Empty)
            : null;
    }

    /// <summary>Every cover on the board, laid out as one row a grid draws.</summary>
    public static IReadOnlyList<CoverGridRow> Grid(LeaveCoverBoardDto board, DateTime today)
    {
        // The grid shows every cover on the board with no viewer filter. The asked-at stamp names
        // the manager only when someone else asked for them.
        return board.Covers
            .Select(c => new CoverGridRow(
                c.Id,
                c.TeamName,
                c.ManagerName + " away",
                c.CoverName,
                c.CoverRole ?? string.Empty,
                Compact(c.FromDate, c.ToDate),
                DaysWord(c.FromDate, c.ToDate),
                c.FromDate,
                c.AskedByName,
                c.AskedByUserId == c.ManagerUserId
                    ? c.AskedAt.ToNz().ToStamp("d MMM")
                    : c.AskedAt.ToNz().ToStamp("d MMM") + ", for " + c.ManagerName,
                StateWord(c.State),
                Sub(c, today),
                Tone(c)))
            .ToList();
    }

    public static string Sub(LeaveCoverDto c, DateTime today)
    {
        // The order of these arms matters. An unanswered withdrawal must be checked before the
        // plain withdrawn arm, or a replaced ask would read as withdrawn before it started.
        return c.State switch
        {
            LeaveCoverState.Accepted when c.FromDate <= today => "Running until " + Short(c.LastDay),
            LeaveCoverState.Accepted => "Starts " + Short(c.FromDate),
            LeaveCoverState.Asked => "Not answered yet",
            LeaveCoverState.Declined => c.DeclineReason ?? string.Empty,
            LeaveCoverState.Ended when c.Withdrawn && c.AnsweredAt is null => "Replaced by a newer ask",
            LeaveCoverState.Ended when c.Withdrawn => "Withdrawn before it started" + By(c),
            LeaveCoverState.Ended => "After " + Short(c.LastDay) + By(c),
            LeaveCoverState.Lapsed => "Not answered before it ended",
            _ => string.Empty
        };
    }

    /// <summary>The running covers the person holds — one caption per team.</summary>
    public static IReadOnlyList<(int TeamId, string Team, string Line)> Covering(LeaveCoverBoardDto board,
        int personId)
    {
        // The running flag comes from the server copy. A person covering several teams gets one
        // caption for each.
        return board.Covers
            .Where(c => c.CoverUserId == personId && c.Running)
            .Select(c => (c.TeamId, c.TeamName, "Covering " + c.ManagerName + "'s team until " + Day(c.LastDay)))
            .ToList();
    }

    private static string Answered(LeaveCoverDto c)
    {
        // An unanswered cover adds nothing, so the text reads as just the name with no trailing
        // comma.
        return c.AnsweredAt is { } at ? ", " + at.ToNz().ToStamp("d MMM") : string.Empty;
    }

    private static string By(LeaveCoverDto c)
    {
        return string.IsNullOrEmpty(c.EndedByName) ? string.Empty : ", by " + c.EndedByName;
    }

    private static string Count(int n, string one, string many)
    {
        return n == 1 ? "1 " + one : $"{n} {many}";
    }

    private static string Ago(DateTime utc, DateTime today)
    {
        // The days are counted between calendar dates in New Zealand time, not elapsed hours. An
        // ask sent late yesterday NZ time still reads as yesterday.
        var days = (today.Date - utc.ToNz().Date).Days;
        // A zero or negative gap, such as an ask dated after today, reads as today instead of a
        // negative count.
        if (days <= 0) return "today";
        return days == 1 ? "yesterday" : $"{days} days ago";
    }
}

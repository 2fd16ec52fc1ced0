using Raldalio.Application.DTOs.Teams;

namespace Raldalio.Client.Teams;

/// <summary>
/// What the cover ask screen says, before and while it is asked.
/// </summary>
public static class LeaveCoverAsk
{
    /// <summary>
    /// The line under the heading, naming the team members whose records the
    /// covering person cannot open because they hold the same rank or higher.
    /// </summary>
    public static string? RankLine(LeaveCoverPersonDto coverer, LeaveCoverTeamOptionDto team, int managerUserId)
    {
        // The covering person and the manager going away are left out even when their rank is
        // equal or higher, so only other members are named. Equal rank counts as blocked, not just
        // higher.
        var above = team.Staff.Where(s => s.UserId != coverer.UserId && s.UserId != managerUserId && s.Rank >= coverer.Rank)
            .Select(s => s.Name).ToList();

        // With nobody above, the whole line is dropped, including the role sentence, and the
        // screen shows no line.
        if (above.Count == 0) return null;

        var first = LeaveCoverBoard.First(coverer.Name);
        // An empty or null role leaves out the role sentence and the line opens straight with
        // "While covering".
        var rank = coverer.Role is { Length: > 0 }
            ? $"{first} is {Article(coverer.Role!)} {coverer.Role!.ToLowerInvariant()}. "
            : string.Empty;

        return $"{rank}While covering {team.Name}, {first} opens its staff and clients within their own position, " +
               $"but not {Names(above)}'s records: they hold the same rank or higher.";
    }

    /// <summary>The recipient line — who it goes to, and that they say yes.</summary>
    public static string GoesLine(LeaveCoverPersonDto coverer) =>
        $"Goes to {coverer.Name}, who can accept or decline";

    /// <summary>The behalf line — where it will then show.</summary>
    public static string BehalfLine(string managerName) =>
        $"It shows in {managerName}'s Your requests, marked as asked on their behalf.";

    /// <summary>The heading over the fuller description.</summary>
    public static string WillTitle(LeaveCoverPersonDto coverer) =>
        $"If {LeaveCoverBoard.First(coverer.Name)} accepts";

    /// <summary>The first sentence of what covering means, while it is asked.</summary>
    public static string WillOpen(LeaveCoverPersonDto coverer, LeaveCoverTeamOptionDto team, DateTime from, DateTime to, bool behalf, string managerName)
    {
        var first = LeaveCoverBoard.First(coverer.Name);
        // On behalf, the excluded record is the manager's, named by first name. Otherwise it is
        // the reader's own.
        var whose = behalf ? $"Not {LeaveCoverBoard.First(managerName)}'s own record." : "Not your own record.";
        return $"From {LeaveCoverBoard.Short(from)} to {LeaveCoverBoard.Short(to)} {first} opens {team.Name}'s " +
               $"staff and clients within their own position. {whose}";
    }

    /// <summary>To do list, before they say yes.</summary>
    public static string WillToDoList(LeaveCoverPersonDto coverer, IReadOnlyList<string> movingKinds)
    {
        var first = LeaveCoverBoard.First(coverer.Name);
        // An empty list gets its own sentence, so Names never sees zero items.
        return movingKinds.Count == 0
            ? $"Nothing moves to {first}'s To do list: every item stays with the manager."
            : $"{Sentence(Names(movingKinds))} move to {first}'s To do list, and come back at the end.";
    }

    /// <summary>What moves to the covering person's To do list, once asked.</summary>
    public static string? MovingLine(IReadOnlyList<string> movingKinds) =>
        movingKinds.Count == 0 ? null : $"{Sentence(Names(movingKinds))} move to your To do list while you cover.";

    /// <summary>How it ends.</summary>
    public static string WillEnd(LeaveCoverPersonDto coverer, bool behalf, string managerName) => behalf
        ? $"Only {LeaveCoverBoard.First(managerName)} can end it early."
        : $"You can end it early from Your requests. {LeaveCoverBoard.First(coverer.Name)} cannot.";

    /// <summary>What to do about the dates, when there is something to say.</summary>
    public static string DatesHint(DateTime? from, DateTime? to, DateTime today) => !from.HasValue || !to.HasValue
        ? "Pick the first and last day away."
        : to.Value < from.Value ? "The last day away is before the first." :
          to.Value < today ? "Those dates have passed." :
          $"{LeaveCoverBoard.Range(from.Value, to.Value)} · {LeaveCoverBoard.DaysWord(from.Value, to.Value)}";

    /// <summary>Whether the dates are enough to ask.</summary>
    public static bool DatesUsable(DateTime? from, DateTime? to, DateTime today) =>
        from is not null && to is not null && to >= from && to >= today;

    /// <summary>
    /// Joins with commas and a final "and" but no serial comma. For example, three names A, B, C
    /// become "A, B and C". An empty list falls to the last arm, where Take(-1) yields nothing and
    /// names[^1] throws, so callers check Count first.
    /// </summary>
    private static string Names(IReadOnlyList<string> names) => names.Count switch
    {
        1 => names[0],
        2 => $"{names[0]} and {names[1]}",
        _ => $"{string.Join(", ", names.Take(names.Count - 1))} and {names[^1]}"
    };

    /// <summary>
    /// Every letter after the first is lowered, so proper names in the kinds lose their capitals.
    /// Only "MyPlan" is put back afterwards.
    /// </summary>
    private static string Sentence(string s) =>
        s.Length == 0 ? s : (char.ToUpperInvariant(s[0]) + s[1..].ToLowerInvariant())
            .Replace("myplan", "MyPlan", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only the first character is checked, so "hour" gets "a" and "unit" gets "an". An empty word
    /// throws here; the caller only reaches this when Role has at least one character.
    /// </summary>
    private static string Article(string word) => "aeiouAEIOU".Contains(word[0]) ? "an" : "a";
}

/// <summary>
/// One item in the cover asks list.
/// </summary>
public sealed record CoverAskRow(int Id, string Asker, string AskerFirst, string Team, string Meta, string? Note);

/// <summary>
/// One line in the manager's Requests screen: a cover they asked for.
/// </summary>
public sealed record CoverMineRow(
    int Id,
    string Title,
    string? Meta,
    string With,
    string Status,
    string Tone,
    string? Said,
    string? SaidBy,
    bool CanEnd,
    DateTime Sort);

/// <summary>
/// What the coverage work area lists: who covers whom, over which dates, and
/// whether anyone has said yes.
/// </summary>
public sealed record CoverGridRow(
    int Id,
    string Team,
    string ManagerAway,
    string CoveredBy,
    string CoverRole,
    string Dates,
    string? Days,
    DateTime DatesSort,
    string AskedBy,
    string? AskedWhen,
    string State,
    string Sub,
    string Tone);

using Raldalio.Application.DTOs.Roles;

namespace Raldalio.Client.Admin;

/// <summary>
/// What moving a person from one position to another really changes, worked from the two
/// effective key sets so it cannot disagree with the server. Pure, so it is testable.
/// </summary>
public sealed record MoveDiff(
    IReadOnlyList<BundleDto> Gained,
    IReadOnlyList<BundleDto> Lost,
    IReadOnlyList<string> KeysGained,
    IReadOnlyList<string> KeysLost,
    int KeysBefore,
    int KeysAfter)
{
    /// <summary>
    /// IsSame looks only at bundles, so it can be true while KeysGained or KeysLost is not empty.
    /// </summary>
    public bool IsSame => Gained.Count == 0 && Lost.Count == 0;
}

public static class PositionMoveRules
{

    /// <summary>
    /// Bundles gained and lost are what is shown under either pane. The key counts are the
    /// whole truth: a person can be granted one twice by overlapping positions, and gaining
    /// two bundles can gain fewer keys than you would expect.
    /// </summary>
    public static MoveDiff Diff(PositionBundlesDto from, PositionBundlesDto to)
    {
        // Bundles are compared by Id alone, so a bundle whose other details differ between the two
        // positions counts as neither gained nor lost.
        var fromIds = from.Bundles.Select(b => b.Id).ToHashSet();
        var toIds = to.Bundles.Select(b => b.Id).ToHashSet();
        var gained = to.Bundles.Where(b => !fromIds.Contains(b.Id)).ToList();
        var lost = from.Bundles.Where(b => !toIds.Contains(b.Id)).ToList();
        // Keys are deduplicated first because a key granted by two bundles would otherwise be
        // counted twice in KeysBefore and KeysAfter.
        var before = from.EffectiveKeys.Distinct(StringComparer.Ordinal).ToList();
        var after = to.EffectiveKeys.Distinct(StringComparer.Ordinal).ToList();
        // Keys can change even when no bundles do, because the difference is worked from the
        // effective keys rather than from the bundles.
        return new MoveDiff(
            gained,
            lost,
            KeysGained: after.Except(before, StringComparer.Ordinal).ToList(),
            KeysLost: before.Except(after, StringComparer.Ordinal).ToList(),
            KeysBefore: before.Count,
            KeysAfter: after.Count);
    }

    public const string SameLine =
        "The two positions hold exactly the same bundles, so nobody's access changes. Only their rank and reporting line change.";

    /// The Move finish button: plural only for a real plural.
    public static string FinishLabel(int moving) => moving == 1 ? "Move them" : "Move them all";

    /// The count is part of the group's contents, so the label says what will happen.
    public static string MovingLabel(int moving, string to) =>
        $"{(moving == 1 ? "person moves to " : "people move to ")}{to}";

    /// <summary>
    /// When nobody is left, the count is dropped and the text reads as a continuation after a shown
    /// zero, such as 0 left in Sales, so it can be deleted.
    /// </summary>
    public static string LeftLabel(int left, string from) =>
        left == 0
            ? "left in " + from + ", so it can be deleted"
            : (left == 1 ? "person stays" : "people stay") + " in " + from;

    /// The confirm line, with the same count.
    public static string MoveLine(int moving, string to) =>
        $"{moving:N0}{(moving == 1 ? " person is moved to " : " people are moved to ")}{to}, at once.";

    /// <summary>
    /// The bundle count is not grouped with N0, unlike the rank and the people count.
    /// </summary>
    public static string DestinationNote(int rank, int bundles, int people) =>
        $"Rank {rank:N0} · {bundles} {(bundles == 1 ? "bundle" : "bundles")} · {PositionPaneRules.People(people)} already in it";

    /// The label of the Who moves list, with the shown count when it is filtered.
    public static string PickLabel(int shown, int total) =>
        shown == total ? "Who moves" : $"Who moves · {shown} of {total} shown";
}

/// <summary>
/// The delete confirmation: a consequence line and the button.
/// </summary>
public static class PositionDeleteRules
{
    public const string BlockedRule = "Close this and move them first.";

    /// The consequence line, used only when someone holds the position: it explains why
    /// deletion is blocked, counting holders who have left as well.
    public static string BlockedLine(string position, int holders, int left)
    {
        // With nobody holding the position the line is empty, and ClearLine with DeleteLine are
        // used instead.
        if (holders == 0)
        {
            return string.Empty;
        }

        var count = $"{PositionPaneRules.People(holders)} {(holders == 1 ? "is" : "are")} in {position}.";
        // If left equals holders the wording switches to They or All of them; otherwise it names
        // the count, for example 2 of them have left.
        var departed = left == 0
            ? string.Empty
            : left == holders
                ? (holders == 1 ? " They have left" : " All of them have left") + ", but a record that names the position still counts."
                : $" {left} of them {(left == 1 ? "has" : "have")} left, but a record that names the position still counts.";
        return count + departed + " Everybody must hold a position, so they have to go somewhere first.";
    }

    public static string ClearLine(string position) => position + " has nobody in it.";

    public static string DeleteLine(string position) =>
        "Deleting " + position + " cannot be undone. It is not archived or hidden. The position is removed from your organisation.";
}

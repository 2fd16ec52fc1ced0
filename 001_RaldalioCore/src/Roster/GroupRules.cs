namespace Raldalio.Core.Roster;

/// <summary>
/// What is and is not allowed when two or more appointments are grouped, kept free of the UI. A joined
/// shift is the same person on back-to-back shifts; a travel group is the same party travelling between
/// their clients' homes.
/// </summary>
public static class GroupRules
{
    /// <summary>
    /// One appointment for a group: what identifies it in the UI, and when it is. Keeping it to the two
    /// is what lets the same rules judge a new group and an existing one.
    /// </summary>
    public sealed record Member(string Key, DateTime Start, DateTime End);

    /// <summary>
    /// True when every member starts exactly where the one before it ends.
    /// </summary>
    public static bool BackToBack(IReadOnlyList<Member> members) =>
        members.OrderBy(m => m.Start).ToList() is var ordered &&
            Enumerable.Range(1, Math.Max(0, ordered.Count - 1)).All(i => ordered[i].Start == ordered[i - 1].End);

    /// <summary>
    /// True when a member starts after the one before it ends, leaving a gap between them.
    /// </summary>
    public static bool HasGap(IReadOnlyList<Member> members) =>
        members.OrderBy(m => m.Start).ToList() is var ordered &&
            Enumerable.Range(1, Math.Max(0, ordered.Count - 1)).Any(i => ordered[i].Start > ordered[i - 1].End);

    /// <summary>
    /// The reason a selection cannot become a group of this kind, or null when it can.
    /// </summary>
    public static string? Problem(ApptGroupKind kind, IReadOnlyList<Member> members, bool oneCheckIn)
    {
        // Values cast from ints that the enum does not name are refused before any member is
        // looked at.
        if (!Enum.IsDefined(kind)) return "Choose Joined shift or Travel group.";

        // Two is what a group is.
        if (members.Select(m => m.Key).Distinct().Count() < 2) return "Pick two or more of the staff member's shifts to group.";

        // Key identity and timing are separate checks, so shifts with distinct keys but the same
        // times still have to meet end to start.
        if (kind == ApptGroupKind.JoinedShift && !BackToBack(members))
            return "A joined shift has no gaps: each shift in it starts when the one before it ends.";

        // A group carrying the one check-in charges nothing for the travel between its shifts, which is
        // right only when the shifts leave none.
        if (oneCheckIn && !BackToBack(members)) return "One check-in and check-out needs the shifts back to back, with no gaps.";

        return null;
    }

    /// <summary>
    /// The checks on shares of the travel set by hand: every shift in the group is named once, no share
    /// is below zero, the shares add up to something, and, where the group's shared travel is known,
    /// they add up to it.
    /// </summary>
    public static string? SharesProblem(IReadOnlyCollection<string> members, IReadOnlyList<(string ApptKey, int Minutes)> shares, int? sharedMinutes)
    {
        var named = shares.Select(s => s.ApptKey).ToList();
        // The same key twice counts as not naming it once. Any key outside the group, and any
        // member left out, is also refused, so every member appears exactly once.
        if (named.Count != named.Distinct().Count() || !members.All(named.Contains) || named.Any(k => !members.Contains(k)))
            return "Set by hand: give every shift in the group its share of the travel.";

        if (shares.Any(s => s.Minutes < 0)) return "A share of the travel cannot be below 0 minutes.";

        int total = shares.Sum(s => s.Minutes);
        // Shares that are all zero pass the negative check but are refused here. Each member
        // having a share is not enough; together they must come to more than zero.
        if (total <= 0) return "Set by hand: the shares add up to nothing.";
        // The total is checked against the shared travel only when that figure is known. Unknown
        // shared travel lets any positive total through.
        if (sharedMinutes is int shared && total != shared)
            return $"The shares add up to {total} min; the group's shared travel is {shared} min.";

        return null;
    }

    /// <summary>
    /// The check-in a one-check-in group would have: from its first shift to its last. Null when the
    /// group is not one check-in, when the members leave a gap between themselves, when they hold fewer
    /// than two shifts, or when the one asked about is not among them.
    /// </summary>
    public static CheckInSpan? SpanOf(string key, bool oneCheckIn, IReadOnlyList<Member> live)
    {
        // Fewer than two members, or any gap between them, gives no span at all, not a partial
        // one.
        if (!oneCheckIn || live.Count < 2 || HasGap(live)) return null;

        var ordered = live.OrderBy(m => m.Start).ThenBy(m => m.End).ToList();
        // InByShift and OutByShift come from this position in the sorted order, not from the order
        // callers passed in.
        int at = ordered.FindIndex(m => m.Key == key);
        // A key outside the group gives null, so callers can ask about any shift without checking
        // membership first.
        if (at < 0) return null;

        // Start is the earliest shift's start, but End is the latest end of any member, which need
        // not be the last in order. With 09:00–10:00 and 09:00–11:00, End is 11:00. FirstKey and
        // LastKey follow the start-then-end order.
        return new CheckInSpan(ordered[0].Start, ordered.Max(m => m.End), ordered[0].Key, ordered[^1].Key,
            ordered.Select(m => m.Key).ToList(), at > 0, at < ordered.Count - 1);
    }

    /// <summary>
    /// What the carrier of the one check-in looks like on a day, when the grouped shifts are worked: the
    /// check-in is the carrier's own, so it covers the carrier's run of shifts around the one asked about
    /// and ignores the others. The gap test is the same as in
    /// <see cref="SpanOf(string, bool, IReadOnlyList&lt;Member&gt;)"/>.
    /// </summary>
    public static CheckInSpan? SpanOf(string key, bool oneCheckIn, IReadOnlyList<WorkedMember> live, int groupWorker)
    {
        if (!oneCheckIn) return null;

        var ordered = live.OrderBy(m => m.Start).ThenBy(m => m.End).ToList();

        // The gap test covers every member, not just the carrier's. A gap anywhere in the group
        // drops the span for everyone, just as the overload without workers does.
        if (HasGap(ordered.Select(AsMember).ToList())) return null;

        int at = ordered.FindIndex(m => m.Key == key);
        // A null WorkerId never equals groupWorker, so an unassigned shift never carries the
        // check-in.
        if (at < 0 || ordered[at].WorkerId != groupWorker) return null;

        // the run of the carrier's own shifts around it
        int first = at, last = at;
        while (first > 0 && ordered[first - 1].WorkerId == groupWorker) first--;
        while (last < ordered.Count - 1 && ordered[last + 1].WorkerId == groupWorker) last++;

        // Only the carrier's contiguous run goes on, so shifts worked by someone else, or by no
        // one, fall outside the span. A run of one member makes the inner SpanOf return null.
        return SpanOf(key, true, ordered.Skip(first).Take(last - first + 1).Select(AsMember).ToList());
    }

    private static Member AsMember(WorkedMember m) => new(m.Key, m.Start, m.End);

    /// <summary>One appointment with the care worker named on it: null means no worker on it yet.</summary>
    public sealed record WorkedMember(string Key, DateTime Start, DateTime End, int? WorkerId);

    /// <summary>
    /// One member's day with the check-in running over a group. <paramref name="InByShift"/> and
    /// <paramref name="OutByShift"/> say whether shifts come before and after the member's own within the
    /// span. <paramref name="Keys"/> are the span's members in order.
    /// </summary>
    public sealed record CheckInSpan(DateTime Start, DateTime End, string FirstKey, string LastKey,
        IReadOnlyList<string> Keys, bool InByShift, bool OutByShift);

    /// <summary>A group's settings as they stand before or after an edit.</summary>
    public sealed record Settings(string? Name, bool OneCheckIn, bool SplitTravel, GroupTravelCap? Cap, GroupShareSplit? Split, GroupShareCharge? Charge);

    /// <summary>The group's word for its own kind.</summary>
    public static string KindWord(ApptGroupKind kind) => kind == ApptGroupKind.JoinedShift ? "Joined shift" : "Travel group";

    /// <summary>The name for the group, its own name where it has one and the kind's otherwise.</summary>
    public static string NameOf(ApptGroupKind kind, string? name) =>
        string.IsNullOrWhiteSpace(name) ? KindWord(kind) : name.Trim();

    /// <summary>How many shifts it holds.</summary>
    public static string Count(ApptGroupKind kind, int n) => n + (n == 1 ? " shift" : " shifts");

    /// <summary>What a group is, told plainly: its kind, its shifts, and its shared settings.</summary>
    public static string GroupedWords(ApptGroupKind kind, int count, bool oneCheckIn, bool splitTravel)
    {
        // The count is first, so a group of one reads "1 shift".
        var words = new List<string> { KindWord(kind), Count(kind, count) };
        if (oneCheckIn) words.Add("one check-in");
        if (splitTravel) words.Add("travel split");
        return string.Join(" · ", words);
    }

    /// <summary>What a member who was taken out of a group left: the group's kind and how many were left.</summary>
    public static string LeftWords(ApptGroupKind kind, int left) =>
        "Left " + KindWord(kind) + " · " + (left < 2 ? "the group ended" : Count(kind, left) + " left");

    /// <summary>A group taken apart, told plainly.</summary>
    public static string UngroupedWords(ApptGroupKind kind, int count) =>
        KindWord(kind) + " taken apart · " + Count(kind, count) + (count == 1 ? " stands" : " stand") + " alone again";

    /// <summary>
    /// A saved value has to be one the enum names. Null leaves a choice to the organisation and is always fine.
    /// </summary>
    public static string? SettingsProblem(GroupTravelCap? cap, GroupShareSplit? split, GroupShareCharge? charge)
    {
        if (cap is { } c && !Enum.IsDefined(c)) return "Choose how travel is capped.";
        if (split is { } s && !Enum.IsDefined(s)) return "Choose how the travel is split.";
        if (charge is { } x && !Enum.IsDefined(x)) return "Choose where the share is claimed.";
        return null;
    }

    /// <summary>A setting said in words a member could be told.</summary>
    public static string CapWords(GroupTravelCap cap) => cap switch
    {
        GroupTravelCap.PerClientShare => "the cap on each client's share",
        GroupTravelCap.NoCap => "no cap",
        _ => "one cap for the whole group",
    };

    /// <summary>
    /// Any unnamed value falls to the last wording. SettingsProblem is what keeps such values from
    /// being saved.
    /// </summary>
    public static string SplitWords(GroupShareSplit split) => split switch
    {
        GroupShareSplit.ByHours => "by each client's hours",
        GroupShareSplit.ByHand => "set by hand",
        _ => "evenly per client",
    };

    public static string ChargeWords(GroupShareCharge charge) => charge switch
    {
        GroupShareCharge.ToLine => "to the client's funding line",
        GroupShareCharge.NotCharged => "not claimed",
        _ => "absorbed into the client's next shift",
    };

    /// <summary>
    /// What changed in the group's settings, told plainly for the audit line. <paramref name="sharesChanged"/>
    /// is the group's own share data, which is record data rather than a setting.
    /// </summary>
    public static string ChangedWords(Settings before, Settings after, bool sharesChanged)
    {
        var words = new List<string>();

        // Blank and whitespace-only names count as no name, and padding is trimmed, so clearing a
        // name to spaces or re-saving " Name " is not logged as a change.
        var name = string.IsNullOrWhiteSpace(before.Name) ? null : before.Name.Trim();
        var now = string.IsNullOrWhiteSpace(after.Name) ? null : after.Name.Trim();
        if (name != now) words.Add("Name changed");

        if (before.OneCheckIn != after.OneCheckIn) words.Add("One check-in and check-out · " + (after.OneCheckIn ? "on" : "off"));
        if (before.SplitTravel != after.SplitTravel) words.Add("Split travel and km · " + (after.SplitTravel ? "on" : "off"));
        // Going to null reads as the organisation's setting, since null leaves the choice with the
        // organisation.
        if (before.Cap != after.Cap) words.Add("Travel cap · " + (after.Cap is { } cap ? CapWords(cap) : AsTenant));
        if (before.Split != after.Split) words.Add("Split · " + (after.Split is { } split ? SplitWords(split) : AsTenant));
        if (before.Charge != after.Charge) words.Add("Share claimed · " + (after.Charge is { } charge ? ChargeWords(charge) : AsTenant));
        // Share data is reported only through this flag, because Settings does not carry it.
        if (sharesChanged) words.Add("Shares set by hand");

        // An edit that changes nothing still leaves a line, so the audit entry is never empty.
        return words.Count == 0 ? "Nothing changed" : string.Join("; ", words);
    }

    /// <summary>What a setting left to the organisation is called, where a sentence has to say something.</summary>
    private const string AsTenant = "as the organisation's setting";
}

using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// The words an agency team group is drawn and chosen in.
/// </summary>
public static class DrawerGroups
{
    /// <summary>
    /// A set that no longer fits its shifts is its own state, not a type of it.
    /// </summary>
    public const string GroupStaleLead = "That group has changed since you opened it";

    /// <summary>
    /// What a group is for, in words a roster lead reads. The kinds are not equal: a shared
    /// shift is joined time, a travel group is journey time.
    /// </summary>
    public static string KindWord(ApptGroupKind kind) => kind switch
    {
        ApptGroupKind.TravelGroup => "Travel group",
        _ => "Joined shift",
    };

    /// <summary>
    /// The two switches a new group opens with: a shared set is one arrival and one departure,
    /// a travel group is only the drive between its shifts.
    /// </summary>
    public static (bool joined, bool travel) Preset(ApptGroupKind kind) =>
        kind == ApptGroupKind.TravelGroup ? (false, true) : (true, false);

    /// <summary>
    /// The worker's own name for their label leads; the kind stands alone when a group is unnamed.
    /// </summary>
    public static string Head(ApptGroupDto g) =>
        string.IsNullOrWhiteSpace(g.Name) || g.Name == KindWord(g.Kind)
            ? KindWord(g.Kind)
            : KindWord(g.Kind) + " · " + g.Name;

    /// <summary>The travel cap in a picker.</summary>
    public static string CapOption(GroupTravelCap cap) => cap switch
    {
        GroupTravelCap.EachClient => "The cap on each client's share",
        GroupTravelCap.None => "No cap",
        _ => "One cap for the whole group",
    };

    /// <summary>The way an apportioned amount is divided.</summary>
    public static string SplitOption(GroupShareSplit split) => split switch
    {
        GroupShareSplit.ByHours => "By each client's hours",
        GroupShareSplit.Manual => "Set by hand",
        _ => "Evenly per client",
    };

    /// <summary>Where the apportioned amount lands.</summary>
    public static string ChargeOption(GroupShareCharge charge) => charge switch
    {
        GroupShareCharge.FundingLine => "To the client's funding line",
        GroupShareCharge.NotClaimed => "Not claimed",
        _ => "Inside the client's next shift",
    };

    /// <summary>An option that stands in for the organisation's default, said out loud.</summary>
    public static string Follows(string option) =>
        "As the organisation's (" + char.ToLowerInvariant(option[0]) + option[1..] + ")";

    /// <summary>
    /// What a confirmed group will do, read back as outcomes rather than column names.
    /// </summary>
    public static IReadOnlyList<string> Rules(ApptGroupDto g)
    {
        // The first rule is always present, so the list is never empty; the travel rule follows it
        // and the repeat rule only when the group repeats.
        var rules = new List<string>
        {
            g.OneCheckIn
                ? "One check-in at the start and one check-out at the end. Each shift keeps its own type and pay rate; a late start comes off the first, an early finish off the last."
                : "Each shift has its own check-in and check-out.",
        };
        // Any split or cap value the two ternaries do not name reads as "evenly" or "once for the
        // group", matching the fallback wording of SplitOption and CapOption.
        rules.Add(g.SplitTravel
            ? $"The drive there and back and the legs between are shared across the group's " +
              $"clients ({(g.ShareSplit == GroupShareSplit.ByHours ? "by hours" : g.ShareSplit == GroupShareSplit.Manual ? "set by hand" : "evenly")}), " +
              $"capped {(g.TravelCap == GroupTravelCap.EachClient ? "on each client's share" : g.TravelCap == GroupTravelCap.None ? "never" : "once for the group")}, " +
              $"{(g.ShareCharge == GroupShareCharge.FundingLine ? "claimed against each client's funding line" : g.ShareCharge == GroupShareCharge.NotClaimed ? "not claimed" : "claimed inside each client's next shift")}."
            : "Travel and km stay with each shift.");
        // A one-off group adds nothing here, so callers see either two or three lines.
        if (g.Repeats)
            rules.Add("Grouped the same way each time these shifts repeat.");
        return rules;
    }

    /// <summary>The week a set covers, in the roster's own day spans.</summary>
    public static string When(DateTime start, DateTime end) =>
        start.ToString("ddd d MMM", RosterView.En) + " " + SeriesRules.Span(start, end);

    /// <summary>
    /// True when two next-to-each-other shifts leave a gap in between.
    /// </summary>
    public static bool HasGap(IEnumerable<(DateTime Start, DateTime End)> members)
    {
        // Members are sorted by start first, so the order they are passed in never matters; a
        // single member or none has no pair and reads as no gap.
        var ordered = members.OrderBy(m => m.Start).ToList();
        // Each shift must start exactly where the one before ends; an overlap counts as a gap too,
        // for example 9:00–11:00 then 10:30–12:00.
        for (var i = 1; i < ordered.Count; i++)
            if (ordered[i].Start != ordered[i - 1].End)
                return true;
        return false;
    }

    /// <summary>
    /// True when one worker's hand is on every shift in the set.
    /// </summary>
    public static bool OneWorker(IEnumerable<ApptShiftCardDto> members) =>
        members.Select(m => m.WorkerId).Distinct().Count() == 1 && members.All(m => m.WorkerId != null);

    /// <summary>
    /// What a shift is called: whom it is for. A shift with nobody on it is called by its type.
    /// </summary>
    public static string Title(ApptShiftCardDto card, string? kindName) =>
        card.Clients.Count switch
        {
            0 => kindName ?? "Shift",
            1 => card.Clients[0].ClientName,
            _ => string.Join(", ", card.Clients.Select(c => c.ClientName)),
        };

    /// <summary>
    /// What a shift's second line reads: its type unless the title already is it, and what a
    /// cancelled shift means instead.
    /// </summary>
    public static string? MemberNote(string title, string? kindName, bool cancelled) =>
        cancelled ? "Cancelled · not counted"
            : !string.IsNullOrWhiteSpace(kindName) && !string.Equals(kindName.Trim(), title.Trim(), StringComparison.OrdinalIgnoreCase) ? kindName
            : null;

    /// <summary>
    /// A change made to a set that has moved on under it, which is a different sentence in the
    /// same place.
    /// </summary>
    public static bool IsStale(string? problem) =>
        DetailWrites.IsStale(problem) || (problem?.StartsWith(GroupStaleLead, StringComparison.Ordinal) ?? false);
}

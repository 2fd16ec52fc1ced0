using Raldalio.Application.DTOs.Roles;
using Raldalio.Core.Visibility;

namespace Raldalio.Client.Admin;

/// <summary>
/// Reach on the person's page: how far one person sees, and the reason for every
/// team in it.
/// </summary>
public static class WhoSeesWhatPersonRules
{
    public static string ReachLine(WhoSeesWhatReachDto reach)
    {
        if (reach.Everyone) return "Everyone";

        // A depth of zero means the narrowest reach and wins over the team and people counts; a
        // null depth falls through to the counts.
        if (reach.Depth is { } d && d == 0) return "Only the people they work with";

        var teams = reach.Teams.Count == 1 ? "1 team" : $"{reach.Teams.Count} teams";
        // One team and three people gives "1 team, 3 people".
        return reach.People == 1 ? $"{teams}, 1 person" : $"{teams}, {reach.People} people";
    }

    /// <summary>
    /// The planning areas in reach by name, each one the person has no permission
    /// for yet marked as such. Empty when there are none.
    /// </summary>
    public static string AreasLine(WhoSeesWhatReachDto reach) =>
        reach.Areas.Count == 0 ? string.Empty
        : string.Join(", ",
            reach.Areas.Select(a =>
                reach.LacksKey.Contains(a) ? $"{a} (no permission yet)" : a));

    /// <summary>
    /// Reasons arrive as enum member names, matched through nameof so a renamed member stays in
    /// step; an unknown reason is shown as its raw text.
    /// </summary>
    public static string WhyWord(string why) => why switch
    {
        nameof(ReachWhy.Member) => "In it",
        nameof(ReachWhy.Leads) => "Leads it",
        nameof(ReachWhy.Covering) => "Covering",
        nameof(ReachWhy.Granted) => "Granted",
        nameof(ReachWhy.Observing) => "Observing",
        nameof(ReachWhy.BelowLed) => "Below a team they lead",
        nameof(ReachWhy.BelowMember) => "Below a team they are in",
        nameof(ReachWhy.BelowGrant) => "Below a granted team",
        nameof(ReachWhy.BelowObserved) => "Below a team they observe",
        _ => why,
    };

    /// <summary>
    /// Either list being empty reads "no team".
    /// </summary>
    public static string TeamsLine(WhoSeesWhatPersonDto person)
        => $"In: {Names(person.MemberOf)}. Leads: {Names(person.Leads)}.";

    /// <summary>The page's colour for the whole reach, the same as the grid's.</summary>
    public static string Tone(WhoSeesWhatReachDto reach)
        => !reach.Everyone && reach.Depth is { } d
            ? WhoSeesWhatDraft.Tone((ReachDepth)d)
            : "everyone";

    private static string Names(List<string> names)
        => names.Count == 0 ? "no team" : string.Join(", ", names);

    /// <summary>
    /// The reasons, in a fixed order: memberships, leads, cover, grants, observes,
    /// then the ways below. A reason that reaches no team is left out.
    /// </summary>
    public static IReadOnlyList<string> Groups(WhoSeesWhatReachDto reach)
    {
        // Order comes from the enum's declaration, so reordering ReachWhy reorders the page's
        // groups; a reason string that matches no enum name never forms a group.
        return [.. Enum.GetValues<ReachWhy>().Select(w => w.ToString()).Where(w => reach.Teams.ContainsValue(w))];
    }

    /// <summary>
    /// The teams a reason reaches this person through, in their own order.
    /// </summary>
    public static IReadOnlyList<WhoSeesWhatTeamDto> TeamsFor(
        WhoSeesWhatPersonDto person, WhoSeesWhatReachDto reach, string why)
    {
        // Keeps the person's own team order; a team out of reach, or reached for another reason,
        // is left out.
        return [.. person.Teams.Where(t => reach.Teams.TryGetValue(t.Id, out var w) && w == why)];
    }

    /// <summary>
    /// Same keys as WhyWord; a reason added to ReachWhy needs a case here, in WhyWord and in Note,
    /// or it shows raw text or an empty note.
    /// </summary>
    public static string Heading(string why) => why switch
    {
        nameof(ReachWhy.Member) => "Teams they are in",
        nameof(ReachWhy.Leads) => "Teams they lead",
        nameof(ReachWhy.Covering) => "Because they are covering",
        nameof(ReachWhy.Granted) => "Reached by a grant",
        nameof(ReachWhy.Observing) => "Teams they observe",
        nameof(ReachWhy.BelowLed) => "Under a team they lead or cover",
        nameof(ReachWhy.BelowMember) => "Under a team they are in",
        nameof(ReachWhy.BelowGrant) => "Under a team a grant reaches",
        nameof(ReachWhy.BelowObserved) => "Under a team they observe",
        _ => why,
    };

    /// <summary>
    /// What each reason rests on and what ends it.
    /// </summary>
    public static string Note(string why) => why switch
    {
        nameof(ReachWhy.Member) => "Their own memberships. Reach runs down from these as far as the area goes; take one away and what follows from it goes too.",
        nameof(ReachWhy.Leads) => "Teams they lead. Under Who sees what, reach runs down from these as far as the area goes.",
        nameof(ReachWhy.Covering) => "Leave cover, dated. It drops out the day after the cover ends, and never lifts their rank.",
        nameof(ReachWhy.Granted) => "A grant somebody created. This is the part you can revoke.",
        nameof(ReachWhy.Observing) => "Teams they chose to observe in Teams. Stopping observing removes these and what hangs under them.",
        nameof(ReachWhy.BelowLed) => "Structure, not a decision anybody made. Moving a team on the chart changes this.",
        nameof(ReachWhy.BelowMember) => "Structure, not a decision anybody made. Moving a team on the chart changes this.",
        nameof(ReachWhy.BelowGrant) => "A grant that includes the teams below. Revoking the grant removes all of these at once.",
        nameof(ReachWhy.BelowObserved) => "Under a team they observe. Stopping observing it removes all of these at once.",
        _ => string.Empty,
    };

    /// <summary>
    /// Every team of the person's, each with the word for the reason it is in
    /// reach, or none when it is not.
    /// </summary>
    public static IEnumerable<(WhoSeesWhatTeamDto Team, string Why)> Tree(
        WhoSeesWhatPersonDto person, WhoSeesWhatReachDto reach)
        => person.Teams.Select(t => (t,
            reach.Everyone ? "Everyone"
            : reach.Teams.TryGetValue(t.Id, out var w) ? WhyWord(w) : null!));

    /// <summary>
    /// When the list holds everyone that can be opened (total not above shown), the note explains
    /// absences by rank instead of asking for a search.
    /// </summary>
    public static string PickNote(int shown, int total)
        => total <= shown
            ? "Only people you can open are listed: someone of your rank or higher is not."
            : $"The first {shown} of {total} you can open, by name. Search to find anyone.";
}

using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// <summary>
/// Team and people-label policy the client keeps for itself.
/// </summary>
public static class ShellPeople
{
    /// <summary>
    /// Every known member, staff first in name order. Clients sort after
    /// staff. Case-insensitive.
    /// </summary>
    public static IReadOnlyList<ApptPersonDto> Ordered(IEnumerable<ApptPersonDto> people) =>
        people.OrderBy(p => p.IsClient).ThenBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// The staff a new pick starts with, in name order: everyone who is
    /// neither a client nor inert.
    /// </summary>
    public static IReadOnlyList<ApptPersonDto> Starting(IEnumerable<ApptPersonDto> team) =>
        Ordered(team.Where(p => !p.IsClient && !p.Inert));

    /// <summary>
    /// The ticked people a pick builds its filter from, in pick order: a
    /// team's known members that are staff, not clients.
    /// </summary>
    public static IReadOnlyList<int> TeamTicks(ApptPickTeamDto team, IReadOnlyDictionary<int, ApptPersonDto> people) =>
        team.Members.Where(id => people.TryGetValue(id, out var p) && !p.IsClient).ToList();

    /// <summary>
    /// Who the ticked rows say they are, each once and only if not inert,
    /// in name order.
    /// </summary>
    public static IReadOnlyList<ApptPersonDto> Picked(IEnumerable<ApptPersonDto> known, IReadOnlySet<int> ticked) =>
        Ordered(known.Where(p => ticked.Contains(p.Id) && !p.Inert).DistinctBy(p => p.Id));

    /// <summary>
    /// The teams whose shifts hold whole on the view: at least one active
    /// staff member, all of them on the view, and a team with no staff in it
    /// is not one. In the order the list keeps them.
    /// </summary>
    public static IReadOnlyList<string> WholeTeams(ApptTeamPeopleDto data, IReadOnlySet<int> onView)
    {
        // Building the lookup first lets each team's member ids be checked in one probe.
        // ToDictionary throws on a duplicate person id, so the list must hold each person once.
        var people = data.People.ToDictionary(p => p.Id);
        return data.Teams
            .Where(t =>
            {
                // Only ids present in the dictionary survive TeamTicks, so the indexer here cannot
                // miss. Inert staff are dropped before the check, so a team of only inert staff
                // has no members and does not count.
                var members = TeamTicks(t, people).Where(id => !people[id].Inert).ToList();
                // The count test is needed because All is true on an empty list, and without it a
                // team with no active staff would read as whole.
                return members.Count > 0 && members.All(onView.Contains);
            })
            .Select(t => t.Name)
            .ToList();
    }

    /// <summary>
    /// Whose pick a roster is titled: one team by name, two teams by name,
    /// more by the first and a count, none just the roster.
    /// </summary>
    public static string Title(IReadOnlyList<string> wholeTeams) => wholeTeams.Count switch
    {
        0 => "Team roster",
        1 => wholeTeams[0],
        2 => $"{wholeTeams[0]} + {wholeTeams[1]}",
        _ => $"{wholeTeams[0]} + {wholeTeams.Count - 1} teams",
    };

    /// <summary>
    /// How a pick names the people in it, so one person reads as one and a
    /// client among named staff reads as a client.
    /// </summary>
    public static string Label(IEnumerable<ApptPersonDto> people) =>
        RosterTeamLayout.PeopleLabel(people.Select(p => new RosterTeamLayout.Person(p.Id, p.Name, p.IsClient)));

    /// <summary>
    /// One row's kind, as it reads on its tile in the Who column: whether
    /// the row is a client, and which one is the viewer.
    /// </summary>
    public static string Kind(ApptPersonDto p, int me) =>
        p.IsClient ? "Client" : p.Id == me ? "Staff · you" : "Staff";

    /// <summary>
    /// A person's caption under their name: the position, and what needs
    /// doing beside it.
    /// </summary>
    public static string ReviewSub(string position, int toCheck) =>
        string.Join(" · ", new[] { position, toCheck > 0 ? toCheck + " to check" : null }.Where(s => !string.IsNullOrEmpty(s)));

    /// <summary>
    /// What a count of pink rules reads as: "Nothing to check", or the
    /// number with its words. One place, so a second line of a row, its
    /// detail line and its window never say two different things about
    /// the same count.
    /// </summary>
    public static string ToCheckWords(int toCheck) =>
        toCheck > 0 ? toCheck + " to check" : "Nothing to check";

    /// <summary>
    /// A flagged row's second line: its leave date where leave is the
    /// story, and what needs checking either way.
    /// </summary>
    public static string ReviewWorkerLine(int toCheck, DateTime? leftOn) =>
        leftOn is { } d ? $"Left {d.ToString("d MMM yyyy", CultureInfo.InvariantCulture)} · {ToCheckWords(toCheck)}" : ToCheckWords(toCheck);

    /// <summary>
    /// What says a pick left people out of the answer, where it is
    /// shown: they exist, they are just not yours to open. Null where
    /// none were left out, so a caller can say there is nothing to say.
    /// </summary>
    public static string? LeftOutLine(int leftOut) => leftOut switch
    {
        <= 0 => null,
        1 => "1 member is not shown: you cannot open them.",
        _ => leftOut + " members are not shown: you cannot open them.",
    };
}

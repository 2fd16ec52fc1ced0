using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Client.People;

/// <summary>
/// Whose kind a figure chip reads the walk for, and what each chip means - taken out of the component so the mapping and the
/// nouns are read in one page instead of four.
/// </summary>
/// <remarks>
/// The figures divide the walk into clients, staff, the positions the staff hold, and upcoming milestones. A position figure
/// narrows to the staff kinds as well as to the position, so no figure counts a client among the staff.
/// </remarks>
public static class PeopleQuickFilterRules
{
    /// <summary>The kinds each figure names on People's walk, so narrowing to it is narrowing to the same people.</summary>
    public static IReadOnlyList<UserType>? KindsFor(string figureKind) => figureKind switch
    {
        Clients => ClientKinds,
        Staff or Position => StaffKinds,
        _ => null
    };

    /// <summary>The position a figure names - the only figure that is one of the work's own words rather than a kind of person.</summary>
    public static IReadOnlyList<string>? PositionsFor(string figureKind, string value) =>
        figureKind == Position ? [value] : null;

    /// <summary>
    /// What a figure is said as in the bar, in the noun the page is keeping a place for.
    /// </summary>
    public static string Label(PeopleQuickFigure figure) => figure.Kind switch
    {
        Clients => Clients,
        Staff => Staff,
        ComingUp => figure.Value == "birthday" ? "birthdays" : "work anniversaries",
        _ => figure.Value
    };

    /// <summary>
    /// What an upcoming-milestone figure names: the milestone, not a date. Any other figure names none.
    /// </summary>
    public static string? ComingUpFor(string figureKind, string value) =>
        figureKind == ComingUp ? value : null;

    /// <summary>
    /// The heading over the upcoming figures: how many days ahead they look.
    /// </summary>
    public static string ComingUpHeading(int lookAhead) => $"Next {lookAhead} days";

    /// <summary>
    /// Upcoming dates, aggregated by which milestone they are rather than by how many specific days away.
    /// </summary>
    public static IReadOnlyList<PeopleQuickFigure> ComingUpFigures(IReadOnlyList<UserGroupCountDto> coming) =>
        coming.Count == 0
            ? []
            : new[] { "birthday", "anniversary" }
                .Select(k => new PeopleQuickFigure(ComingUp, k, coming.Where(c => c.Value == k).Sum(c => c.Count)))
                .ToList();

    /// <summary>
    /// The plural thing a figure counts, in the words the page uses for the records - never the holder's enum-flavoured name.
    /// </summary>
    /// <remarks>
    /// Group by has its own kind wording (<see cref="PeopleGroupRules.RecordLabel"/>), kept separate because this one also
    /// names the two special milestone counts, which that one has no business knowing about.
    /// </remarks>
    public static string NounFor(string figureKind, string value, int lookAhead = 30) => figureKind switch
    {
        Clients => Clients,
        Staff => Staff,
        ComingUp when value == "birthday" => $"staff with a birthday in the next {lookAhead} days",
        ComingUp => $"staff with a work anniversary in the next {lookAhead} days",
        _ => value == PeopleGroupRules.NotRecorded ? "staff with no position recorded" : value
    };

    /// <summary>
    /// The noun the empty state uses, which differs from <see cref="NounFor"/> in one place: a position empty state names the
    /// records rather than the position ("No Ambulance records") - the only figure whose value is one of the work's own words.
    /// </summary>
    public static string EmptyNounFor(string figureKind, string value, int lookAhead = 30) =>
        figureKind == Position && value != PeopleGroupRules.NotRecorded ? value + " records" : NounFor(figureKind, value, lookAhead);

    /// <summary>
    /// The closing note of the list: which total the shown people are part of - or, for a milestone, the milestone and how
    /// far ahead it looks.
    /// </summary>
    public static string TotalNoteFor(string figureKind, string value, int lookAhead = 30) =>
        figureKind == ComingUp
            ? $"{(value == "birthday" ? "birthdays" : "work anniversaries")} in the next {lookAhead} days"
            : NounFor(figureKind, value) + " only";

    /// <summary>
    /// The bar: the clients chip and the staff chip ahead of the position figures, or nothing while there is still nothing
    /// loaded to tell.
    /// </summary>
    public static IReadOnlyList<PeopleQuickFigure> Figures(IReadOnlyList<UserGroupCountDto> byKind, IReadOnlyList<UserGroupCountDto> staffByPosition)
    {
        // No kind counts means nothing has loaded, so the bar stays empty rather than showing
        // clients 0 and staff 0 ahead of the positions.
        if (byKind.Count == 0)
        {
            return [];
        }

        // Matched exactly and case-sensitively against the kind value the server returns; any
        // other value, including an unknown one, is counted as staff.
        const string client = nameof(UserType.Client);

        // Summed rather than taken once, so repeated rows for the same kind add up instead of one
        // hiding the others.
        int clients = byKind.Where(b => b.Value == client).Sum(b => b.Count);
        // With counts Client 40, Staff 25 and Contractor 5, the chips read clients 40 and
        // staff 30.
        int staff = byKind.Where(b => b.Value != client).Sum(b => b.Count);
        var list = new List<PeopleQuickFigure>
        {
            new(PeopleQuickFilterRules.Clients, string.Empty, clients),
            new(PeopleQuickFilterRules.Staff, string.Empty, staff)
        };
        // Position figures keep the server's order and appear after the two kind chips; a position
        // of "Not recorded" becomes a figure like any other.
        list.AddRange(staffByPosition.Select(b => new PeopleQuickFigure(PeopleQuickFilterRules.Position, b.Value, b.Count)));
        return list;
    }

    /// <summary>
    /// The kinds the staff figure and the position figures narrow to. A contractor counts among the staff: they work for the
    /// organisation rather than being served by it.
    /// </summary>
    public static readonly IReadOnlyList<UserType>? StaffKinds = [UserType.Staff, UserType.Contractor];

    /// <summary>The kinds the clients figure narrows to: clients are served people, whatever their record holds.</summary>
    public static readonly IReadOnlyList<UserType>? ClientKinds = [UserType.Client];

    /// <summary>
    /// Two narrowings of one list applied together: null leaves a side out, so one alone stands;
    /// with both, the values they share, and <paramref name="none"/> where they share none.
    /// </summary>
    public static IReadOnlyList<T>? Both<T>(IReadOnlyList<T>? first, IReadOnlyList<T>? second, IReadOnlyList<T>? none) =>
        first is null ? second
        : second is null ? first
        : first.Intersect(second).ToList() is { Count: > 0 } shared ? shared : none;

    /// <summary>No kind at all, so no kind chip is filtered.</summary>
    public static readonly IReadOnlyList<UserType>? NoKind = null;

    /// <summary>No position at all, the same reason <see cref="NoKind"/> gives.</summary>
    public static readonly IReadOnlyList<string>? NoPosition = null;

    /// <summary>The figure of clients, on People's walk.</summary>
    public const string Clients = "clients";

    /// <summary>The figure of staff, on People's walk.</summary>
    public const string Staff = "staff";

    /// <summary>The figure of a position, whose value is the position.</summary>
    public const string Position = "pos";

    /// <summary>The figure a milestone reads, whose value is the milestone - what distinguishes it from a position figure, whose value is a post.</summary>
    public const string ComingUp = "soon";
}

/// <summary>
/// One figure the page filters by.
/// </summary>
/// <remarks>
/// <paramref name="Kind"/> is a <c>PeopleQuickFilterRules</c> constant naming the kind of figure: "clients" and "staff" tell a
/// kind apart, "pos" narrows to a position the staff hold, and "soon" is a milestone, whose value names the milestone.
/// </remarks>
public sealed record PeopleQuickFigure(string Kind, string Value, int Count);

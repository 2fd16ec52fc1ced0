namespace Raldalio.Client.Residential;

using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Residential;
using Raldalio.Core;

/// <summary>
/// What one row of the People lists carries into the lineup UI. A resident reaches a site's lists through a live placement, so their
/// card keeps the placement to open the full Residential page; staff and contractors have no placement row and carry none.
/// </summary>
public sealed record PersonCard(
    string Key,
    PersonKind Kind,
    string Name,
    string Initials,
    string? Badge,
    IReadOnlyList<string> Lines,
    int? PlacementId,
    int UserId);

/// <summary>The pure derivation of a People card from the site's lists; one rule for every list rather than one copy per list.</summary>
public static class PeopleCards
{
    /// <summary>
    /// Dates read as "d MMM yyyy" in the NZ culture whatever the device culture, so a card never
    /// switches between day-first and month-first forms.
    /// </summary>
    private static string Date(DateTime d) => d.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>One resident's card from their placement, joining the site list's room for them.</summary>
    public static PersonCard Resident(ResidentialDetailDto placement, SitePersonDto? person, DateTime today)
    {
        var length = SiteFeedText.StayLength(placement.EntryDate, today);
        // An empty stay length drops the separator, so the footer never ends in a dangling " · ".
        var footer = string.IsNullOrEmpty(length)
            ? "Moved in " + Date(placement.EntryDate)
            : "Moved in " + Date(placement.EntryDate) + " · " + length;
        // A room that is null, empty or only whitespace reads as "No room assigned"; the person
        // list is optional and may have no entry for this resident.
        var room = string.IsNullOrWhiteSpace(person?.Room) ? "No room assigned" : person!.Room!;
        // A withheld band drops the badge and the disability line outright; the room and the move-in date still speak.
        var band = placement.FundingWithheld ? null : TerminalText.Band(placement.Band);
        // Lines keep a fixed order of room, then disability, then move-in. A withheld band gives
        // two lines instead of three.
        IReadOnlyList<string> lines = placement.FundingWithheld
            ? [room, footer]
            : [room, TerminalText.DisabilityType(placement.DisabilityType), footer];
        return new PersonCard(
            Key: $"{PersonKind.Resident}-{placement.ClientId}",
            Kind: PersonKind.Resident,
            Name: placement.ClientName,
            Initials: SiteFeedText.Initials(placement.ClientName),
            Badge: band,
            Lines: lines,
            PlacementId: placement.Id,
            UserId: placement.ClientId);
    }

    /// <summary>One staff member or contractor's card. The badge stays empty.</summary>
    public static PersonCard TeamMember(SitePersonDto person, PersonKind kind)
    {
        // Either line may be missing, so a team card can carry no lines at all, and search then
        // matches on the name alone.
        var lines = new List<string>();
        if (!string.IsNullOrWhiteSpace(person.Email))
        {
            lines.Add(person.Email!);
        }
        if (person.Since is { } s)
        {
            lines.Add("On the team since " + Date(s));
        }
        return new PersonCard(
            Key: $"{kind}-{person.UserId}",
            Kind: kind,
            Name: person.Name,
            Initials: SiteFeedText.Initials(person.Name),
            Badge: null,
            Lines: lines,
            PlacementId: null,
            UserId: person.UserId);
    }

    /// <summary>The resident cards, in the page's order: the current residents, by name.</summary>
    public static List<PersonCard> Residents(IEnumerable<ResidentialDetailDto> placements, SitePeopleDto? people, DateTime today) =>
        placements
            .Where(p => TerminalText.IsCurrent(p.IsActive, p.ExitDate, today))
            .OrderBy(p => p.ClientName, StringComparer.CurrentCultureIgnoreCase)
            .Select(p => Resident(p, people?.Residents.FirstOrDefault(r => r.UserId == p.ClientId), today))
            .ToList();

    /// <summary>The team cards, one per person of the list.</summary>
    public static List<PersonCard> Team(IEnumerable<SitePersonDto> people, PersonKind kind) =>
        people.Select(p => TeamMember(p, kind)).ToList();

    /// <summary>
    /// Whether a card matches the list search: a case-insensitive substring of the name or any line, blank matching everything.
    /// </summary>
    public static bool Matches(PersonCard card, string? search)
    {
        // A null, empty or whitespace-only search shows every card.
        if (string.IsNullOrWhiteSpace(search))
        {
            return true;
        }
        // Trimmed so that stray spaces around the typed text still find a match.
        var needle = search.Trim();
        return card.Name.Contains(needle, StringComparison.CurrentCultureIgnoreCase)
            || card.Lines.Any(l => l.Contains(needle, StringComparison.CurrentCultureIgnoreCase));
    }

    /// <summary>
    /// Spells a list's count, "A of B" while a search narrows the list and the bare total when it does not.
    /// </summary>
    public static string Count(int shown, int total) => shown == total ? total.ToString() : $"{shown} of {total}";
}

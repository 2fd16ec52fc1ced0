namespace Raldalio.Client.Profile;

using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;

/// <summary>
/// One purpose row in the client's total-portfolio breakdown: the fund label, its amount,
/// its share text and the percentage used to draw its bar.
/// </summary>
public sealed record PurposeShare(string Label, string Amount, string Share, double BarPercent);

/// <summary>
/// Derives the Health At A Glance card contents for one client. The page passes the whole
/// client record, plus the disability reference list for names and descriptions. Pure
/// logic, no Blazor and no network, so it tests on its own.
/// </summary>
public static class ClientHealthRules
{
    /// <summary>
    /// The reference type name that marks an entry as mental health. Only entries of this
    /// type are offered on the Mental Health card.
    /// </summary>
    public const string MentalHealthCategory = "Mental Health";

    /// <summary>
    /// The client's disabilities joined against the reference list for names, descriptions
    /// and type labels, with the primary flagged, sorted by name.
    /// </summary>
    public static List<DisabilityRow> BuildDisabilities(ServiceClientDetailsDto client, IReadOnlyList<DisabilityDto>? reference)
    {
        var byId = new Dictionary<int, DisabilityDto>();
        if (reference is not null)
        {
            foreach (var d in reference)
            {
                // Later duplicates of an id overwrite earlier ones, so the last reference entry
                // wins.
                byId[d.Id] = d;
            }
        }

        var rows = new List<DisabilityRow>();
        for (var i = 0; i < client.DisabilityIds.Count; i++)
        {
            var id = client.DisabilityIds[i];
            // A missing reference leaves entry null, and the name falls back to the saved name at
            // the same index; this assumes Disabilities runs parallel to DisabilityIds.
            byId.TryGetValue(id, out var entry);
            var name = !string.IsNullOrWhiteSpace(entry?.Name) ? entry!.Name
                : (i < client.Disabilities.Count ? client.Disabilities[i] : null);
            // An id with neither a reference name nor a saved name gives no row, so it cannot
            // count as the primary either.
            if (string.IsNullOrWhiteSpace(name))
            {
                continue;
            }

            // A repeated id yields one row per occurrence, each flagged primary when it matches.
            rows.Add(new DisabilityRow(name, entry?.Description, entry?.TypeName, client.PrimaryDisabilityId == id, id));
        }

        // A primary held outside the list still gets a row, flagged primary.
        if (client.PrimaryDisabilityId is { } primary
            && !rows.Any(r => r.IsPrimary))
        {
            byId.TryGetValue(primary, out var entry);
            var name = !string.IsNullOrWhiteSpace(entry?.Name) ? entry!.Name : client.PrimaryDisabilityName;
            if (!string.IsNullOrWhiteSpace(name))
            {
                rows.Add(new DisabilityRow(name, entry?.Description, entry?.TypeName, true, primary));
            }
        }

        // The sort is case-insensitive under the current culture, so the order can differ between
        // locales; ties keep insertion order.
        return rows.OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>
    /// The primary entry's type label for the card head, null when the client has no
    /// entries. Reads off the derived rows, so it follows whatever the named entries say
    /// about being the primary.
    /// </summary>
    public static string? PrimaryType(IEnumerable<DisabilityRow> rows) => rows.FirstOrDefault(r => r.IsPrimary)?.TypeLabel;

    /// <summary>
    /// The primary entry's name for the count strip under the head: the single primary at
    /// a glance, without reading the card's rows. Null when there are no entries.
    /// </summary>
    public static string? PrimaryName(IEnumerable<DisabilityRow> rows) => rows.FirstOrDefault(r => r.IsPrimary)?.Name;

    /// <summary>
    /// The session route prefix for draft persistence. Mental health gets its own prefix;
    /// every other card shares the condition prefix.
    /// </summary>
    public static string ScopePrefix(HealthEntryCard card) =>
        card == HealthEntryCard.MentalHealth ? "mental" : "condition";

    /// <summary>
    /// Joins saved health entries against the reference list and tags each row with the
    /// given card, since the editor reads held items by it. Entries are kept even when the
    /// reference is missing, named from the saved name, so a client's history never reads
    /// as empty.
    /// </summary>
    public static List<HealthEntryRow> BuildEntries(
        IEnumerable<HealthEntryDto> entries,
        IReadOnlyList<DisabilityDto>? reference,
        HealthEntryCard card)
    {
        var byId = new Dictionary<int, DisabilityDto>();
        if (reference is not null)
        {
            foreach (var d in reference)
            {
                byId[d.Id] = d;
            }
        }

        var rows = new List<HealthEntryRow>();
        foreach (var entry in entries)
        {
            byId.TryGetValue(entry.DisabilityId, out var detail);
            // An empty reference name falls back to the saved name as well as a missing one; a
            // whitespace reference name does not and is then skipped below.
            var name = detail?.Name is { Length: > 0 } n ? n : entry.Name;
            if (!string.IsNullOrWhiteSpace(name))
            {
                rows.Add(new HealthEntryRow(name, detail?.Description, entry.DisabilityId, card));
            }
        }

        return rows.OrderBy(r => r.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>
    /// The reference entries one editor may offer, sorted by name. The mental health card
    /// narrows the list to mental health types when any exist. An inactive entry the client
    /// already holds stays offered.
    /// </summary>
    public static List<DisabilityDto> Offered(IReadOnlyList<DisabilityDto> reference, HealthEntryCard? card, int? heldId)
    {
        // Blank names are never offered; inactive entries are dropped unless one is the held id,
        // so a retired entry the client holds still shows as selected.
        var candidates = reference.Where(d => !string.IsNullOrWhiteSpace(d.Name) && (d.IsActive || d.Id == heldId));
        if (card == HealthEntryCard.MentalHealth)
        {
            // A held id stays in even when its type is not mental health, so an existing
            // mental-health entry is never dropped from its own editor.
            var mental = candidates.Where(d => IsMentalHealth(d) || d.Id == heldId).ToList();
            // Narrow only when at least one true mental-health type survives; with none, the card
            // offers the full active list rather than an empty one or only the held entry.
            if (mental.Any(IsMentalHealth))
            {
                candidates = mental;
            }
        }

        return candidates.OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase).ToList();
    }

    /// <summary>The one reference type that belongs on the mental health card.</summary>
    private static bool IsMentalHealth(DisabilityDto entry) =>
        string.Equals(entry.TypeName?.Trim(), MentalHealthCategory, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Allergies for their own card, the life-threatening ones pinned above the rest so
    /// they read first, each row carrying its id so the editor pre-checks the matching
    /// library entry.
    /// </summary>
    public static List<AllergyRow> BuildAllergies(IEnumerable<ClientAllergyDto> allergies) =>
        allergies
            .Where(a => !string.IsNullOrWhiteSpace(a.Allergen))
            .Select(a => new AllergyRow(a.Allergen, a.Detail, SeverityLabel(a.Severity), a.Severity == AllergySeverity.LifeThreatening, a.Id))
            .OrderByDescending(a => a.IsLifeThreatening)
            .ThenBy(a => a.Allergen, StringComparer.CurrentCultureIgnoreCase)
            .ToList();

    /// <summary>Display label for an allergy severity grade.</summary>
    public static string SeverityLabel(AllergySeverity severity) => severity switch
    {
        AllergySeverity.Mild => "Mild",
        AllergySeverity.Moderate => "Moderate",
        AllergySeverity.Severe => "Severe",
        AllergySeverity.LifeThreatening => "Life-threatening",
        _ => severity.ToString(),
    };

    /// <summary>
    /// The tab strip count: disabilities, conditions and allergies always, mental health
    /// only when the tenant tracks it.
    /// </summary>
    public static int TabCount(int disabilities, int conditions, int allergies, int mentalHealth, bool mentalHealthVisible) =>
        disabilities + conditions + allergies + (mentalHealthVisible ? mentalHealth : 0);
}

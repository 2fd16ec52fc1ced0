using Raldalio.Application.DTOs.Property;

namespace Raldalio.Client.Property;

/// <summary>
/// One row of the attention tab: the need, the item it concerns, the item's kind and where the item is.
/// </summary>
public sealed record PropertyAttentionRow(
    PropertyAttentionDto Need, PropertyItemRowDto Item, string Kind, string Where);

/// <summary>
/// Shapes the lens's result into the rows the page draws.
/// </summary>
public static class PropertyRows
{
    /// <summary>The People tab: each person at the office who holds items — or sits for the office itself.</summary>
    public static List<PropertyHolderRow> Holders(PropertyIndex index, IEnumerable<PropertyItemRowDto> shown)
    {
        // Holders are keyed "p"+user id or "o"+office id, so items held for an office never merge
        // with a person whose id has the same number.
        return shown
            .Where(i => i.Status == PropertyStatus.Out)
            .GroupBy(i => i.HolderUserId is { } p ? "p" + p : "o" + i.OfficeId)
            .Select(g =>
            {
                // Items with no Since date sort last, so the row's first item and its Since come
                // from the earliest dated sign-out.
                var items = g.OrderBy(i => i.Since ?? DateTime.MaxValue).ToList();
                // Every group comes from GroupBy and so has at least one item; the holder's
                // details are read from its earliest item.
                var first = items[0];
                var person = index.Person(first.HolderUserId);
                var office = index.OfficeName(first.OfficeId);
                // An office holder shows "Office"; a person shows position and office joined by "
                // · ", with empty parts dropped.
                var detail = person is null ? "Office" : string.Join(" · ", new[] { person.Position, office }
                    .Where(s => !string.IsNullOrEmpty(s)));
                return new PropertyHolderRow(
                    g.Key, first.HolderUserId, first.OfficeId,
                    person?.Name ?? office, detail, person?.Leaving, items, first.Since, office);
            })
            .ToList();
    }

    /// <summary>The "Out" rows, in the order they are given.</summary>
    public static List<PropertyItemRow> Out(PropertyIndex index, IEnumerable<PropertyItemRowDto> shown)
    {
        return shown.Where(i => i.Status == PropertyStatus.Out).Select(i =>
        {
            // A known leaving date takes precedence over the "Office only" note; a person with no
            // leaving date gets no note.
            var date = index.Leaving(i);
            var withOffice = date is not null
                ? PropertyIndex.LeavingLine(date)
                : !i.HolderUserId.HasValue ? "Office only" : null;
            return new PropertyItemRow(i, index.KindName(i), index.HeldBy(i), withOffice, index.OfficeName(i.OfficeId));
        }).ToList();
    }

    /// <summary>The office's whole register — every live item whatever its status, in the index's order.</summary>
    public static List<PropertyItemRow> All(PropertyIndex index, IEnumerable<PropertyItemRowDto> shown)
    {
        // Only Lost items with a recorded LostByUserId get the "Lost by" note; any other status
        // falls to the plain row with an empty held-by.
        return shown.Select(i => i.Status switch
        {
            PropertyStatus.Out => new PropertyItemRow(i, index.KindName(i), index.HeldBy(i),
                i.HolderUserId is null ? "Office only" : null, index.OfficeName(i.OfficeId)),
            PropertyStatus.Lost when i.LostByUserId is { } p => new PropertyItemRow(
                i, index.KindName(i), "", "Lost by " + index.PersonName(p), index.OfficeName(i.OfficeId)),
            _ => new PropertyItemRow(i, index.KindName(i), "", null, index.OfficeName(i.OfficeId)),
        }).ToList();
    }

    /// <summary>In store only — what is left at the office.</summary>
    public static List<PropertyItemRow> InStore(PropertyIndex index, IEnumerable<PropertyItemRowDto> shown)
    {
        return shown.Where(i => i.Status == PropertyStatus.InStore)
            .Select(i => new PropertyItemRow(i, index.KindName(i), "", null, index.OfficeName(i.OfficeId))).ToList();
    }

    /// <summary>The attention tab, joined back to the item and its held-by line.</summary>
    public static List<PropertyAttentionRow> Attention(PropertyIndex index,
        IReadOnlyCollection<PropertyItemRowDto> shown)
    {
        // Each need is joined back to its item through the index, so the item id is expected to be
        // in the index.
        return PropertyLens.AttentionFor(index, shown).Select(a =>
        {
            var item = index.Item(a.ItemId);
            // The where-line names the holder when there is one, otherwise the item's office.
            var where = item.HolderUserId is { } p ? index.PersonName(p) : index.OfficeName(item.OfficeId);
            return new PropertyAttentionRow(a, item, index.KindName(item), where);
        }).ToList();
    }

    /// <summary>
    /// Which group an In-store item sorts under.
    /// </summary>
    public static string InStoreGroup(int? officeId, int? kindId) =>
        kindId is null ? officeId is null ? "office" : "kind" : officeId is null ? "office" : "";

    /// <summary>The text under the "nothing matches" icon.</summary>
    public static string EmptyTitle(string searched, string plain, PropertyIndex index, PropertyLens lens)
    {
        // The query is trimmed before the test and the quote, so a query of only spaces counts as
        // no search.
        return lens.Query.Trim().Length > 0
            ? searched + " matches “" + lens.Query.Trim() + "”"
            : plain + (lens.OfficeId is { } o ? " at " + index.OfficeShort(o) : "");
    }

    /// <summary>
    /// A note under the empty state when the lens' filters are the reason for it — so an empty page does
    /// not read as an empty register.
    /// </summary>
    public static string? EmptyNote(PropertyLens lens)
    {
        // The office filter is named first; the kind hint shows only when no office is chosen.
        return lens.OfficeId is not null ? "Set Office to All offices to see the rest."
            : lens.KindId is not null ? "Press All kinds to see the rest." : null;
    }
}

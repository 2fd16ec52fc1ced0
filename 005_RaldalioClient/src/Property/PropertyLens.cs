using Raldalio.Application.DTOs.Property;

namespace Raldalio.Client.Property;

/// <summary>
/// The Property register's slicing lens: the filters that apply to a SET OF ITEMS
/// (office, free text, kind, closed items) without any tab or mode rule. Tabs compose
/// ON TOP of this lens, so every slice and every count asks the same lens instead of
/// re-deriving its own filters.
/// </summary>
/// <param name="OfficeId">Narrow to one office's items; null = every office.</param>
/// <param name="Query">Free text, any word, any field (plates, names, details); empty = none.</param>
/// <param name="KindId">Only this stocked kind; null = all.</param>
/// <param name="IncludeClosed">Closed items (Lost / Disposed) are hidden by default.</param>
public sealed record PropertyLens(int? OfficeId, string Query, int? KindId, bool IncludeClosed = false)
{
    /// <summary>
    /// True when the item stays in scope BEFORE any tab or mode composes on top — the
    /// one place that decides office and text, so the slices can't disagree
    /// about what this lens hides.
    /// </summary>
    public bool MatchesBase(PropertyIndex index, PropertyItemRowDto item)
    {
        // An item with no recorded home office passes any office filter; only a known, different
        // office excludes it.
        if (OfficeId is { } o && OfficeOf(index, item) is { } home && home != o)
            return false;

        // A query of only spaces counts as no query, and matching uses the trimmed text, so
        // surrounding spaces never stop a hit.
        var q = Query.Trim();
        return q.Length == 0 || SearchTexts(index, item).Any(t => t.Contains(q, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The item's HOME office: its own assignment's, else its holder's. NULL only for an
    /// unassigned item whose holder has no office (or nobody holds it) — the
    /// "office not recorded" bucket.
    /// </summary>
    public static int? OfficeOf(PropertyIndex index, PropertyItemRowDto item) =>
        item.OfficeId ?? index.Person(item.HolderUserId)?.OfficeId;

    /// <summary>
    /// True when the item stays in scope for the whole lens, kind included.
    /// </summary>
    public bool Matches(PropertyIndex index, PropertyItemRowDto item) =>
        MatchesBase(index, item) && (KindId is not { } k || item.KindId == k);

    /// <summary>Every text a search word must be able to reach — the full recorded identity, holders included.</summary>
    private static IEnumerable<string> SearchTexts(PropertyIndex index, PropertyItemRowDto item)
    {
        yield return item.Ident;
        if (item.IdentLong is { } longIdent) yield return longIdent;
        if (item.Model is { } model) yield return model;
        yield return index.KindName(item);
        yield return PropertyExport.StatusWord(item.Status);
        // The item's own office is searched only when assigned directly; the holder's office comes
        // in through the holder's texts below.
        if (item.OfficeId is not null) yield return index.OfficeName(item.OfficeId);
        foreach (var v in item.Details.Values) yield return v;
        // A null pool flag adds no word, so neither "Pool" nor "Assigned" matches such an item.
        if (item.IsPool is { } pool) yield return pool ? "Pool" : "Assigned";
        foreach (var name in PersonTexts(index, item.HolderUserId)) yield return name;
        // The person who lost an item is searchable too, so a name search also finds what they
        // lost.
        foreach (var name in PersonTexts(index, item.LostByUserId)) yield return name;
    }

    /// <summary>
    /// An unknown or null id yields nothing rather than failing, so items without a holder still
    /// search cleanly.
    /// </summary>
    private static IEnumerable<string> PersonTexts(PropertyIndex index, int? id)
    {
        // The position and office are optional; each is searched only when recorded.
        var p = index.Person(id);
        if (p is null) yield break;
        yield return p.Name;
        if (p.Position is { } pos) yield return pos;
        if (p.OfficeId is not null) yield return index.OfficeName(p.OfficeId);
    }

    /// <summary>
    /// The live register through the lens and nothing else — no tab or mode rule.
    /// </summary>
    public List<PropertyItemRowDto> Base(PropertyIndex index) =>
        index.Live.Where(i => MatchesBase(index, i)).ToList();

    /// <summary>
    /// Is this item itself withdrawn? True iff it is Lost or Disposed, the two
    /// withdrawal statuses.
    /// </summary>
    public static bool IsClosed(PropertyItemRowDto item) =>
        item.Status is PropertyStatus.Lost or PropertyStatus.Disposed;

    /// <summary>
    /// ALL — the whole register through the lens. Closed items are hidden unless
    /// <see cref="IncludeClosed"/> is set or a search query is given. No count filter,
    /// so CountFor stays a pure function of (tab, base).
    /// </summary>
    public List<PropertyItemRowDto> AllBase(PropertyIndex index) =>
        index.Items.Where(i => MatchesBase(index, i)
            && (!IsClosed(i) || IncludeClosed || Query.Trim().Length > 0)).ToList();

    /// <summary>How many closed items match the lens — 0 is the signal to not show the show-control at all.</summary>
    public int ClosedCount(PropertyIndex index) =>
        index.Items.Count(i => IsClosed(i) && MatchesBase(index, i));

    /// <summary>The tab's slice of the register, lens applied — the one base the tab, its count and its export share.</summary>
    public List<PropertyItemRowDto> BaseFor(string tab, PropertyIndex index) =>
        tab == "all" ? AllBase(index) : Base(index);

    /// <summary>
    /// The attention queue in queue order, filtered to items in <paramref name="items"/> —
    /// the ONE place this filter exists, so the rail, its count, and the Attention tab all
    /// show the same queue.
    /// </summary>
    public static List<PropertyAttentionDto> AttentionFor(PropertyIndex index, IEnumerable<PropertyItemRowDto> items)
    {
        // A set makes each attention lookup constant time; duplicate item ids in the input
        // collapse harmlessly.
        var ids = items.Select(i => i.Id).ToHashSet();
        // Attention entries whose item is outside the given slice are dropped, then ordered by
        // their queue position rather than input order.
        return index.Centre.Attention.Where(a => ids.Contains(a.ItemId)).OrderBy(a => a.Order).ToList();
    }

    /// <summary>
    /// How many items a tab shows over <paramref name="items"/> — one definition, so the
    /// tab label and the table per tab.
    /// </summary>
    public static int CountFor(string tab, PropertyIndex index, IReadOnlyCollection<PropertyItemRowDto> items) =>
        tab switch
        {
            "all" => items.Count,
            "out" => items.Count(i => i.Status == PropertyStatus.Out),
            "instore" => items.Count(i => i.Status == PropertyStatus.InStore),
            "attention" => AttentionFor(index, items).Count,
            _ => 0,
        };
}

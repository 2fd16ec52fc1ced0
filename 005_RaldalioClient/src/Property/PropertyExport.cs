using Raldalio.Application.DTOs.Property;
using Raldalio.Core.Property;
using Raldalio.Client.Export;

namespace Raldalio.Client.Property;

/// <summary>
/// The Property list's export: exactly the screen. The tab, the lens and the kind's drill-down
/// narrow one set.
/// </summary>
public static class PropertyExport
{
    /// <summary>The tab's items, kind-sorted and filed like the list: the tab's keep, the lens,
    /// then the needs tab's items once each.</summary>
    public static CsvExport Build(PropertyIndex index, string tab, PropertyLens lens)
    {
        // The kind drill-down narrows before the tab does, so every tab's rows come from the same
        // set.
        var kept = lens.BaseFor(tab, index).Where(i => lens.KindId is not { } k || i.KindId == k).ToList();
        IEnumerable<PropertyItemRowDto> rows = tab switch
        {
            "all" => kept,
            "out" => kept.Where(i => i.Status == PropertyStatus.Issued),
            "instore" => kept.Where(i => i.Status == PropertyStatus.InStore),
            _ => PropertyLens.AttentionFor(index, kept).Select(a => index.Item(a.ItemId)).DistinctBy(i => i.Id)
        };
        // Sorts by the kind's display name rather than its id, so the file reads in the list's
        // order.
        var lines = rows.OrderBy(i => index.KindName(i)).ThenBy(i => i.Ident)
            .Select(i => (IReadOnlyList<string>)
            [
                index.KindName(i), i.IdentLong ?? i.Ident, StatusWord(i.Status),
                i.Status == PropertyStatus.Issued ? index.HeldBy(i)
                    : i.Status == PropertyStatus.LostStatus ? index.PersonName(i.LostByUserId) : "",
                index.OfficeName(i.OfficeId), i.Since is { } s ? PropertyRules.Day(s) : ""
            ]).ToList();
        // First throws if the tab key is not in PropertyTabs.All. The switch above accepts any key
        // for the needs tab.
        var label = PropertyTabs.All.First(t => t.Key == tab).Label;
        var office = lens.OfficeId is { } o ? index.OfficeName(o) : "All offices";
        var kind = lens.KindId is { } kindId ? index.Kind(kindId)?.Name ?? "One kind" : "All kinds";
        // The search text is part of the heading only. It narrows nothing here beyond what BaseFor
        // already applied.
        var scoped = lens.Query.Trim().Length > 0 ? " · matching “" + lens.Query.Trim() + "”" : "";
        // The title line carries every filter and the row count, so the file explains which slice
        // of the list it holds.
        return new CsvExport("Property " + label, $"{label} · {office} · {kind}{scoped} · {PropertyTabs.Plural(lines.Count, "item")}",
            ["Kind", "Identifier", "Status", "Holder", "Office", "Since"], lines);
    }

    /// <summary>The status words as the page spells them.</summary>
    public static string StatusWord(PropertyStatus status) => status switch
    {
        PropertyStatus.InStore => "In store",
        PropertyStatus.Issued => "Issued",
        PropertyStatus.Repairing => "Repairing",
        PropertyStatus.LostStatus => "Lost",
        _ => "Disposed"
    };
}

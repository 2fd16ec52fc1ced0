using Raldalio.Application.DTOs.Property;

namespace Raldalio.Client.Property;

/// <summary>
/// The grid above the register: one tile per kind the lens offers, labelled by the kind’s name,
/// and an “All kinds” tile beside it. Labels and counts are computed together so a tile’s label
/// cannot disagree with its count; counts are the same ones the lens’ empty states name.
///
/// Keyed by the kind’s string id because that is what a query string carries.
/// </summary>
public sealed record PropertyKindTiles(
    IReadOnlyList<string> Offered,
    IReadOnlyDictionary<string, string> Labels,
    IReadOnlyDictionary<string, int> Counts,
    IReadOnlyList<string> Order);

public static class PropertyKindBar
{
    /// <summary>
    /// The label of the tile that covers every kind.
    /// </summary>
    public const string AllLabel = "All kinds";

    /// <summary>
    /// The register’s handful of client-side groupings, keyed by the same string the query
    /// string carries, with the count for every kind under "_all".
    /// </summary>
    public static PropertyKindTiles Build(PropertyIndex index, string tab, PropertyLens lens)
    {
        // Every count below comes from the same base rows, so the tiles and the "All kinds" total
        // agree.
        var base0 = lens.BaseFor(tab, index);
        var byKind = base0.GroupBy(i => i.KindId).ToDictionary(g => g.Key, g => (IReadOnlyCollection<PropertyItemRowDto>)g.ToList());

        // Retired kinds that nothing here uses are not offered; a kind still holding rows
        // of its own is shown even retired, so those rows can be found.
        var kinds = index.Kinds.Where(k => k.IsActive || byKind.ContainsKey(k.Id)).ToList();

        // An offered kind with no rows in the base counts as 0. This means every offered key has
        // an entry.
        var counts = kinds.ToDictionary(k => Key(k.Id), k => byKind.TryGetValue(k.Id, out var rows) ? PropertyLens.CountFor(tab, index, rows) : 0);
        // "_all" cannot clash with a kind key, because Key only ever yields the digits of an int,
        // with a minus sign for a negative one.
        counts["_all"] = PropertyLens.CountFor(tab, index, base0);

        // Offered keeps the index's own order. Order is sorted by name, ignoring case, for
        // display.
        return new(
            kinds.Select(k => Key(k.Id)).ToList(),
            kinds.ToDictionary(k => Key(k.Id), k => k.Name),
            counts,
            kinds.OrderBy(k => k.Name, StringComparer.OrdinalIgnoreCase).Select(k => Key(k.Id)).ToList());
    }

    /// <summary>
    /// The invariant culture keeps the key the same on every machine, so it round-trips through the
    /// query string.
    /// </summary>
    public static string Key(int kindId) => kindId.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// NumberStyles.None rejects signs and whitespace, so "-3" or " 3" gives null rather than a
    /// kind id.
    /// </summary>
    public static int? KindOf(string value)
        => int.TryParse(value, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var n) ? n : null;
}

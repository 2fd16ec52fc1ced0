/*
 * Builds id-keyed dictionaries over one property centre snapshot at construction, then answers
 * lookups and formats display text such as names, office phrases and holder lines. Every name
 * lookup falls back to a fixed word when an id is null or unknown, so callers never handle a
 * missing entry. The records at the end carry display values.
 */
using Raldalio.Application.DTOs.Property;

namespace Raldalio.Client.Property;

/// <summary>
/// Id-backed lookup over a property centre snapshot.
/// </summary>
public sealed class PropertyIndex
{
    public PropertyCentreDto Centre { get; }
    public DateTime Today { get; }

    private readonly Dictionary<int, PropertyKindDto> _kinds;
    private readonly Dictionary<int, PropertyOfficeDto> _offices;
    private readonly Dictionary<int, PropertyPersonDto> _people;
    private readonly Dictionary<int, PropertyItemRowDto> _items;

    public PropertyIndex(PropertyCentreDto centre, DateTime today)
    {
        Centre = centre;
        // Truncated to midnight, so any later date comparison ignores the time of day.
        Today = today.Date;

        // ToDictionary throws on a duplicate id, so kinds, offices and items must each have unique
        // ids.
        _kinds = centre.Kinds.ToDictionary(k => k.Id);
        _offices = centre.Offices.ToDictionary(o => o.Id);
        // People are grouped first, so a repeated person id keeps its first entry instead of
        // throwing.
        _people = centre.People.GroupBy(p => p.Id).ToDictionary(g => g.Key, g => g.First());
        _items = centre.Items.ToDictionary(i => i.Id);
    }

    public PropertyViewerDto Viewer => Centre.Viewer;
    public IReadOnlyList<PropertyItemRowDto> Items => Centre.Items;
    public IReadOnlyList<PropertyOfficeDto> Offices => Centre.Offices;
    public IReadOnlyList<PropertyKindDto> Kinds => Centre.Kinds;

    public PropertyItemRowDto? Item(int id) => _items.GetValueOrDefault(id);

    public PropertyKindDto? Kind(int id) => _kinds.GetValueOrDefault(id);

    public PropertyPersonDto? Person(int? id) => id is { } v ? _people.GetValueOrDefault(v) : null;

    public string KindName(PropertyItemRowDto item) => Kind(item.KindId)?.Name ?? "Item";

    /// <summary>Whether an issued item is on its way between offices: out, and held by neither a person nor an office.</summary>
    public bool IsInTransit(PropertyItemRowDto item) =>
        item.Status == PropertyStatus.Issued && item.HolderUserId is null && !item.HeldByOffice;

    public bool IsVehicle(PropertyItemRowDto item) => Kind(item.KindId)?.IsVehicle ?? false;

    /// <summary>
    /// IsPool is nullable here, so a null or false flag both mean not a pool car.
    /// </summary>
    public bool IsPoolCar(PropertyItemRowDto item) => IsVehicle(item) && item.IsPool == true;

    public string OfficeName(int? id) =>
        id is { } v && _offices.TryGetValue(v, out var office) ? office.Name : "No office";

    /// <summary>" at X", or empty when the id names no office.</summary>
    public string AtOffice(int? id, string word = "at")
    {
        // Returns an empty string on a null or unknown id, so callers can append the result
        // unconditionally; for an office named Main, AtOffice(3, "to") gives " to Main".
        if (id is not { } v || !_offices.TryGetValue(v, out var office)) return "";
        return $" {word} {office.Name}";
    }

    /// <summary>
    /// The ordinal check is case-sensitive: "Left today" passes through, while "Friday" becomes
    /// "Leaving · Friday".
    /// </summary>
    public static string LeavingLine(string leaving) =>
        leaving.StartsWith("Left", StringComparison.Ordinal) ? leaving : $"Leaving · {leaving}";

    /// <summary>
    /// The match is case-insensitive anywhere in the name, so the "No office" fallback shortens to
    /// "No".
    /// </summary>
    public string OfficeShort(int? id) =>
        OfficeName(id).Replace(" Office", "", StringComparison.OrdinalIgnoreCase);

    public string PersonName(int? id) => Person(id)?.Name ?? "Someone";

    /// <summary>Whom a held item is with, or its office when it rests.</summary>
    public string HeldBy(PropertyItemRowDto item) =>
        item.HolderUserId is { } id ? PersonName(id) : OfficeName(item.OfficeId);

    public string? Leaving(PropertyItemRowDto item) => Person(item.HolderUserId)?.Leaving;

    /// <summary>
    /// Lazily filtered, so each enumeration re-reads Centre.Items.
    /// </summary>
    public IEnumerable<PropertyItemRowDto> Live => Centre.Items.Where(i => i.Status != PropertyStatus.Retired);

    /// <summary>True when the identifier holds any digit.</summary>
    public static bool IdentIsMono(string ident) => ident.Any(char.IsDigit);
}

public sealed record PropertyHold(
    string Line,
    string? Sub,
    string Tone,
    string? Act,
    string? ActLabel);

/// <summary>
/// Tone defaults to an empty string rather than null.
/// </summary>
public sealed record PropertyField(
    string Label,
    string Value,
    bool Mono = false,
    string? Tone = "",
    bool None = false,
    string? Sub = null);

public sealed record PropertyAct(string Label, string Flow);

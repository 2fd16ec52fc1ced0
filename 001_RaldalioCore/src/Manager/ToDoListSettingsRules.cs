namespace Raldalio.Core.Manager;

/// <summary>
/// The user's To-Do List order and priority tiles: the vocabulary they are stored and read back
/// with, and the one rule for turning a stored value into the words the page shows and for cleaning
/// the map.
/// </summary>
public static class ToDoListSettingsRules
{
    /// <summary>Urgent first, then the longest waiting.</summary>
    public const string UrgentFirst = "urgent";

    /// <summary>The longest waiting first.</summary>
    public const string LongestWaiting = "longest";

    /// <summary>The newest first.</summary>
    public const string NewestFirst = "newest";

    public const int MaxKeyLength = 120;
    public const int MaxTileLength = 60;
    public const string High = "high";
    public const string Normal = "normal";
    public const string Low = "low";

    public const int MaxPriorities = 60;

    public static IReadOnlyList<string> Orders { get; } = new[] { UrgentFirst, LongestWaiting, NewestFirst };
    public static IReadOnlyList<string> Priorities { get; } = new[] { High, Normal, Low };

    /// <summary>
    /// The order the user asked for, or <see cref="UrgentFirst"/> where nothing is stored or the
    /// stored value is one this build does not know. An unknown value becomes the default rather
    /// than an error, so a preference written by a later build never breaks an older one.
    /// </summary>
    public static string OrderOf(string? stored)
        => Orders.Contains(stored ?? string.Empty) ? stored! : UrgentFirst;

    /// <summary>The explanation line under the To-Do List: how the list is being ordered, and that it is the user's.</summary>
    public static string OrderNote(string? order) => OrderOf(order) switch
    {
        LongestWaiting => "Longest waiting first · your order",
        NewestFirst => "Newest first · your order",
        _ => "Urgent first, then longest waiting · your order"
    };

    /// <summary>
    /// This is the same mapping as OrderNote but without the ownership suffix. An unknown stored
    /// value shows as the urgent-first label.
    /// </summary>
    public static string OrderLabel(string? order) => OrderOf(order) switch
    {
        LongestWaiting => "Longest waiting first",
        NewestFirst => "Newest first",
        _ => "Urgent first, then longest waiting"
    };

    /// <summary>
    /// The priority asked for, or <see cref="Normal"/> where nothing is stored or the stored value
    /// is one this build does not know. Same rule as <see cref="OrderOf"/>.
    /// </summary>
    public static string PriorityOf(string? stored)
        => stored == High || stored == Low ? stored! : Normal;

    /// <summary>
    /// Where in the list a tile's priority puts its mail. High first, Low last, and normal between
    /// them, and the rule is total for values this build does not know.
    /// </summary>
    public static int PriorityRank(string? stored) => PriorityOf(stored) switch
    {
        High => 0,
        Low => 2,
        _ => 1
    };

    /// <summary>
    /// Anything other than high or low, including null and mixed case, shows as "Normal", because
    /// PriorityOf compares case-sensitively.
    /// </summary>
    public static string PriorityLabel(string? priority) => PriorityOf(priority) switch
    {
        High => "High",
        Low => "Low",
        _ => "Normal"
    };

    /// <summary>
    /// The priorities to save: trimmed keys of at most <see cref="MaxTileLength"/> characters,
    /// lower-cased priorities in the set the page offers, and nothing set to normal — so clearing a
    /// tile removes the row rather than storing "normal" under it.
    /// </summary>
    public static Dictionary<string, string> CleanPriorities(IReadOnlyDictionary<string, string>? priorities)
    {
        // Keys compare ordinally, so tiles whose names differ only in case are kept as separate
        // rows.
        var clean = new Dictionary<string, string>(StringComparer.Ordinal);
        if (priorities is null)
        {
            return clean;
        }
        foreach (var (key, value) in priorities)
        {
            // A null key is treated as empty and is then dropped by the length check below.
            var name = (key ?? string.Empty).Trim();
            // The length is checked after trimming. A key of 61 or more characters, or one made
            // only of whitespace, is dropped, not cut short.
            if (name.Length is 0 or > MaxTileLength)
            {
                continue;
            }
            // Values are trimmed and lower-cased first, so " HIGH " is stored as "high". An
            // unknown value falls to normal and is then dropped.
            var tile = PriorityOf(value?.Trim().ToLowerInvariant());
            // If two keys trim to the same name, the one enumerated later overwrites the earlier
            // one.
            if (tile != Normal)
            {
                clean[name] = tile;
            }
        }
        return clean;
    }
}

using System.Net.Http;
using System.Runtime.CompilerServices;

namespace Raldalio.Client.Offline;

/// <summary>
/// The mark a response carries when it was served from the local copy rather than by the server,
/// so the connection does not treat it as a fresh server round-trip.
/// </summary>
public static class CopyProvenance
{
    /// <summary>The header a copy-served response carries.</summary>
    public const string Header = "X-Raldalio-Copy";

    public const string HeaderValue = "1";

    /// <summary>
    /// The table holds its keys weakly, so a mark goes when the response is collected. Nothing is
    /// added to the object itself, and it needs no cleanup.
    /// </summary>
    static readonly ConditionalWeakTable<object, object> Marked = new();
    static readonly object Present = new();

    /// <summary>Marks an object served from the copy; a string or a value type cannot carry a mark.</summary>
    public static void Mark(object value)
    {
        ArgumentNullException.ThrowIfNull(value);
        // Strings can be shared and value types would be boxed into a new object each time, so a
        // mark on either would either spread to other responses or be lost at once.
        if (value is string || value.GetType().IsValueType) throw new ArgumentException("Only an object other than a string can be marked.", nameof(value));
        // Marking the same object twice just keeps its one mark.
        Marked.AddOrUpdate(value, Present);
    }

    public static bool IsFromCopy(object? value) => value != null && Marked.TryGetValue(value, out _);
}

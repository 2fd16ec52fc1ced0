using System.Collections;
using System.Net.Http;
using System.Reflection;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// Marks values built from an answer the copy gave, so the "from the copy" rule
/// can read them through <see cref="CopyProvenance"/>.
/// </summary>
public static class CopyProvenanceMarks
{
    /// <summary>True when the response carries the copy header set to 1.</summary>
    public static bool IsCopyAnswer(HttpResponseMessage? response) =>
        response is not null
        && response.Headers.TryGetValues("X-Raldalio-Copy", out var values)
        && values.Any(v => string.Equals(v, "1", StringComparison.Ordinal));

    /// <summary>
    /// Returns <paramref name="value"/>, with it and every reference value under
    /// it marked when the response is a copy answer.
    /// </summary>
    public static T MarkIfCopyAnswer<T>(HttpResponseMessage? response, T value)
    {
        // A null value, a null response, or an answer without the header leaves everything
        // unmarked.
        if (value is not null && IsCopyAnswer(response))
            MarkAll(value);
        return value;
    }

    // The walk stops after this many values.
    public const int Limit = 100_000;

    /// <summary>
    /// Marks every reference-type value under <paramref name="root"/>, walked
    /// iteratively with a visited set. Dictionaries and sequences are followed
    /// through their entries and elements; the product's own types also through
    /// their public properties.
    /// </summary>
    public static void MarkAll(object root)
    {
        ArgumentNullException.ThrowIfNull(root);
        // Visited objects are compared by reference, so a type that overrides Equals is still
        // marked once per instance and a cycle ends.
        var visited = new HashSet<object>(ReferenceEqualityComparer.Instance);
        var waiting = new Stack<object?>();
        waiting.Push(root);
        // After Limit distinct values the walk stops, and whatever is still waiting stays
        // unmarked.
        while (waiting.Count > 0 && visited.Count < Limit)
        {
            var value = waiting.Pop();
            var type = value?.GetType();
            // A boxed value type is skipped, so it is never marked.
            if (value is null || value is string || type!.IsValueType || !visited.Add(value))
                continue;
            CopyProvenance.Mark(value);

            // A dictionary is followed only through its entries, never through its own properties.
            if (value is IDictionary entries)
            {
                foreach (DictionaryEntry entry in entries)
                {
                    Push(waiting, entry.Key);
                    Push(waiting, entry.Value);
                }
                continue;
            }
            // Any other enumerable, including a product type that implements IEnumerable, is
            // followed only through its elements.
            if (value is IEnumerable sequence)
            {
                foreach (var element in sequence)
                    Push(waiting, element);
                continue;
            }
            if (!IsOwnType(type!))
                continue; // an external type is not followed

            // Properties are read only on types in the product's namespaces, so getters of library
            // types are never run.
            foreach (var property in type!.GetProperties(BindingFlags.Instance | BindingFlags.Public))
            {
                if (property.GetIndexParameters().Length != 0 || property.GetMethod == null ||
                    property.PropertyType.IsValueType || property.PropertyType == typeof(string))
                    continue; // a value held by value is never itself a marked value
                object? held;
                try
                {
                    held = property.GetValue(value); // a throwing getter is skipped
                }
                catch
                {
                    // Any exception from a getter is swallowed, and that property alone is left
                    // unwalked.
                    continue;
                }
                Push(waiting, held);
            }
        }
    }

    private static void Push(Stack<object?> waiting, object? value)
    {
        if (value is not null)
            waiting.Push(value);
    }

    // The product's own types: those in its namespaces.
    private static bool IsOwnType(Type type) =>
        type.Namespace is { } ns && ns.StartsWith("Raldalio.", StringComparison.Ordinal);
}

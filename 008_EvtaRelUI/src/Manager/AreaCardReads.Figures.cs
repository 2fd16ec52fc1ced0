using System;
using System.Collections.Generic;

namespace EvtaRel.UI.Manager
{
    public sealed partial class AreaCardReads
    {
        /// <summary>
        /// Reads are shared by key so cards that need the same data, such as the staff and client hours
        /// cards, share one request.
        /// </summary>
        private readonly Dictionary<string, (DateTime At, Task<object?> Shared)> _reads = new();

        public void Clear()
        {
            lock (_reads) _reads.Clear();
        }
    }

    /// <summary>
    /// A read-only list compared item by item, so two figures read alike are equal records.
    /// </summary>
    public sealed class EquatableArray<T>(params T[] items) : IReadOnlyList<T>, IEquatable<EquatableArray<T>>
    {
        private readonly T[] _items = items ?? [];
        public int Count => _items.Length;
        public T this[int index] => _items[index];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)_items).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        public bool Equals(EquatableArray<T>? other) => other is not null && _items.SequenceEqual(other._items);
        public override bool Equals(object? obj) => Equals(obj as EquatableArray<T>);
        public override int GetHashCode() => _items.Aggregate(0, (h, x) => HashCode.Combine(h, x));
    }

    /// <summary>
    /// Number is a string.
    /// </summary>
    public sealed record AreaCount(string Word, string Number, bool Warn = false);

    /// <summary>
    /// One line on a <see cref="AreaFigure"/> - the assignment line, a form, a
    /// course, a room - with an optional note.
    /// </summary>
    public sealed record AreaRow(string Title, string? Note = null, bool Warn = false);

    /// <summary>
    /// An intro figure: the whole of a card.
    /// </summary>
    public sealed record AreaFigure(
        string Number,
        string Line,
        bool Warn = false)
    {
        public string? Whose { get; init; }

        /// <summary>
        /// Defaults to an empty array rather than null, so a card built without counts can be
        /// enumerated without a null check.
        /// </summary>
        public IReadOnlyList<AreaCount> Counts { get; set; } = Array.Empty<AreaCount>();

        public IReadOnlyList<AreaRow> Rows { get; set; } = Array.Empty<AreaRow>();

        /// <summary>
        /// Shown as the fallback message when nothing else is shown; init can set it to null or
        /// other text.
        /// </summary>
        public string? Empty { get; set; } = "Nothing to see to.";

        public string? Go { get; init; }

        /// <summary>A line of help under the figure, shown when there is nothing to list.</summary>
        public string? Hint { get; init; }

        public AreaChart? Chart { get; init; }

        public string? Part { get; init; }
    }
}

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
        public IReadOnlyList<AreaCount> Counts { get; init; } = Array.Empty<AreaCount>();

        public IReadOnlyList<AreaRow> Rows { get; init; } = Array.Empty<AreaRow>();

        /// <summary>
        /// Shown as the fallback message when nothing else is shown; init can set it to null or
        /// other text.
        /// </summary>
        public string? Empty { get; init; } = "Nothing to see to.";

        public string? Go { get; init; }

        public AreaChart? Chart { get; init; }

        public string? Part { get; init; }
    }
}

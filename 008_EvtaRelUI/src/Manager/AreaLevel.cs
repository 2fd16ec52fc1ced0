namespace EvtaRel.UI.Manager
{
    using System.Collections.Generic;
    using EvtaRel.UI.Components;

    /// <summary>
    /// The shape one view of a count comes back in, and the shape the one way the page draws
    /// it takes. The page holds one of these as the view the user is looking at, and replaces it
    /// when the user goes deeper. <br/><br/>
    /// This is what keeps the page free of a special case per count. A count whose view is a grid
    /// is rows and columns; one whose view is a list is tiles. A count whose view is already
    /// grouped is a set of chart bars and the same chart's key, not a table whose one column is a
    /// bar. The page reads a count for what to draw, never for where it came from.
    /// </summary>
    public sealed record AreaLevel(
        string Heading)
    {
        /// <summary>The words on the way back from this view.</summary>
        public string Back { get; set; } = "Back to the chart";

        /// <summary>The columns, where the count's view is a table. Empty where it is not.</summary>
        public IReadOnlyList<AreaLevelColumn> Columns { get; set; } = [];

        /// <summary>The rows, where the count's view is a table. Empty where it is not.</summary>
        public IReadOnlyList<AreaLevelRow> Rows { get; set; } = [];

        /// <summary>The tiles, where the count's view is a list. Empty where it is not.</summary>
        public IReadOnlyList<AreaLevelTile> Tiles { get; set; } = [];

        /// <summary>What a tile leads with, above it.</summary>
        public string TilesLabel { get; set; } = "Show";

        /// <summary>The bars, in the order they read, where the count's view is grouped.</summary>
        public IReadOnlyList<DsChartBar> Breakdown { get; init; } = [];

        /// <summary>The key over them, where the count's view is grouped.</summary>
        public IReadOnlyList<DsChartKey> BreakdownKeys { get; init; } = [];

        /// <summary>
        /// The way out of what the count has opened, named for where it goes, or null where this
        /// is the top.
        /// </summary>
        public string? WayOut { get; set; }

        /// <summary>Where the way out leads.</summary>
        public string? WayOutTo { get; set; }

        /// <summary>
        /// What the count's need is, where the label says what is there and not what it means.
        /// Null where there is nothing to say.
        /// </summary>
        public string? Note { get; set; }

        /// <summary>
        /// What this population counts in, such as people or rooms — the noun said after a number.
        /// </summary>
        public string Noun { get; set; } = "rows";

        /// <summary>
        /// What it says where the view comes back with nothing in it, so an empty table is never a
        /// bare heading over a border.
        /// </summary>
        public string Empty { get; set; } = "Nothing to show";

        /// <summary>A level that is one figure: its number, the line it says, and whether it warns.</summary>
        public AreaLevel(string number, string line, bool warn) : this((AreaLevel)new AreaFigure(number, line, warn)!) { }

        /// <summary>A card's figure as a level: its line over its rows, its number and counts in
        /// the note, and the page it leads to as the way out.</summary>
        public static implicit operator AreaLevel?(AreaFigure? figure) => figure is null ? null : new AreaLevel(figure.Line)
        {
            Columns = [new AreaLevelColumn("title", "What"), new AreaLevelColumn("note", "About")],
            Rows = (figure.Rows ?? []).Select((r, i) => new AreaLevelRow($"r{i}", new Dictionary<string, string> { ["title"] = r.Title, ["note"] = r.Note ?? "" }) { Warn = r.Warn }).ToList(),
            Note = string.Join(" · ", new[] { figure.Number }.Concat(figure.Counts.Select(c => $"{c.Number} {c.Word}")).Where(x => x.Length > 0)) is { Length: > 0 } note ? note : null,
            WayOut = figure.Go is null ? null : "Open the page",
            WayOutTo = figure.Go,
            Empty = figure.Empty ?? "Nothing to show",
        };

        /// <summary>How long ago, as a row says it: "(today)", "(3 days ago)", "(5 weeks ago)".</summary>
        public static string Countdown(TimeSpan ago) =>
            ago.TotalDays < 1 ? "(today)"
            : ago.TotalDays < 14 ? $"({(int)ago.TotalDays} {((int)ago.TotalDays == 1 ? "day" : "days")} ago)"
            : $"({(int)(ago.TotalDays / 7)} weeks ago)";
    }
}

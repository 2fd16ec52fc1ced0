using System.Collections.Generic;
using Raldalio.Application.DTOs.ResidentialHouses;

namespace Raldalio.Client.Residential;

/// <summary>Residential house action sheets and small forms.</summary>
public static partial class HouseFlows
{
    /// <summary>A dashboard record shown when a house is picked. Sections hold grouped rows with named action chips.</summary>
    public sealed record Record(string Eyebrow, string Title,
        IReadOnlyList<(string Label, string Value)> Facts, IReadOnlyList<Act> Acts,
        IReadOnlyList<ChecklistTickDto>? Checklist = null, IReadOnlyList<Section>? Sections = null,
        int? ProfileId = null, string ProfileLabel = "Open profile", string? Heading = null, string? OpenContext = null)
    {
        public string ProfileLabel { get; init; } = Heading ?? OpenContext ?? ProfileLabel;
    }

    /// <summary>A grouped block: a heading, then its lines and, when there are none, one muted note.</summary>
    public sealed partial record Section
    {
        /// <summary>
        /// Text for the muted note the section shows in place of rows when it has no lines.
        /// </summary>
        public string? Empty { get; init; } = Empty;

        /// <summary>
        /// Lets a section be unpacked by position into title, count, lines and empty note. The
        /// order of the out parameters fixes the order callers must use.
        /// </summary>
        public void Deconstruct(out string Title, out string Count, out IReadOnlyList<Line> Lines, out string Empty)
        {
            Title = this.Title;
            Count = this.Count;
            Lines = this.Lines;
            Empty = this.Empty;
        }
    }

    /// <summary>One row: a title with an optional tone word, an optional sub-line, and named action chips.</summary>
    public sealed record Line(string Title, string? Sub, IReadOnlyList<LineAct>? Acts = null, int? FileId = null, string? Tone = null,
        int? Id = null, string? Flag = null)
    {
        /// <summary>A row built without chips has none.</summary>
        public IReadOnlyList<LineAct> Acts { get; init; } = Acts ?? [];
        /// <summary>The file the row opens; some rows name it as their id.</summary>
        public int? FileId { get; init; } = FileId ?? Id;
        public string? Tone { get; init; } = Tone ?? Flag;
    }

    /// <summary>A named chip on a row.</summary>
    public sealed record LineAct(string Flow, string Label, int Id, bool Danger = false);
}

using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Rail
{
    /// <summary>
    /// The left-rail tree, as one stored document. A flat, ORDERED list: any entry may carry
    /// children. The built-in centres — Trends, Notes, Positions, Questions, Assessments, Counsellors —
    /// are <i>entries</i> like any other.
    /// </summary>
    public sealed record RailLayout
    {
        /// <summary>
        /// The stored document is always an initialised list, so an empty layout has zero entries
        /// rather than a null list.
        /// </summary>
        public List<RailEntry> Entries { get; init; } = new();
    }

    /// <summary>One rail entry: a centre, or a custom group of centres.</summary>
    public sealed record RailEntry
    {
        /// <summary>The centre this entry opens ("trends", "notes", …). Null for a group.</summary>
        public string? Key { get; init; }
        /// <summary>A custom group's id. Null for a centre.</summary>
        public string? GroupId { get; init; }
        /// <summary>A custom group's name.</summary>
        public string? Name { get; init; }
        /// <summary>A custom group's member centre keys, in display order.</summary>
        public List<string>? Members { get; init; }
        /// <summary>True for a custom group.</summary>
        public bool IsGroup => GroupId is not null;
        /// <summary>A centre entry.</summary>
        public static RailEntry Centre(string key) => new() { Key = key };
        /// <summary>A custom group entry.</summary>
        public static RailEntry Group(string id, string name, IEnumerable<string> members) => new() { GroupId = id, Name = name, Members = members.ToList() };
    }

    /// <summary>
    /// One renderable rail slot: a centre, or a group with its member keys.
    /// </summary>
    public sealed record RailSlot(string Key, string? GroupId, string? Name, IReadOnlyList<string> Members)
    {
        /// <summary>
        /// A slot is a group exactly when GroupId is set, even when its Name or Members are empty;
        /// a centre slot still carries a Key and an empty Members list.
        /// </summary>
        public bool IsGroup => GroupId is not null;
    }
}

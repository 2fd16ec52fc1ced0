using Raldalio.Core.Enums;
using Raldalio.Core.Modules;

namespace Raldalio.Core;

/// <summary>
/// One switchable tool, as the rest of the system sees it.
/// </summary>
public sealed record ModuleDefinition(
    int                 Id,
    string              Key,
    ModuleCategory      Category,
    string              Name,
    string              Description,
    int                 DisplayOrder,
    string              IconCode,

    // The modules this one depends on.
    string[]            Requires = null)
{
    /// <summary>
    /// Empty by default, so readers never meet a null line.
    /// </summary>
    public string Line { get; init; } = "";

    /// <summary>Whether a manager may switch the module; core modules may not.</summary>
    public bool Switchable { get; init; } = Category != ModuleCategory.Core;

    /// <summary>
    /// Defaults to false; nothing in this record reads it.
    /// </summary>
    public bool Reserved { get; init; }

    /// <summary>
    /// Defaults to empty, never null, so callers can loop over it without a check.
    /// </summary>
    public string[] RequiresAny { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// Empty by default, like the other lists.
    /// </summary>
    public string[] SoftLinks { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// Empty by default, like the other lists.
    /// </summary>
    public string[] OfferedOnlyWith { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// Null when no pick-one group is set; nothing here falls back for it.
    /// </summary>
    public string PickOne { get; init; }

    /// <summary>
    /// Defaults to false.
    /// </summary>
    public bool AbsentMeansOn { get; init; }

    /// <summary>
    /// When null, Word falls back to the key in lower case.
    /// </summary>
    public string HelpWord { get; init; }

    /// <summary>
    /// Empty by default, like the other lists.
    /// </summary>
    public int[] RetiredIds { get; init; } = System.Array.Empty<int>();

    /// <summary>
    /// Empty by default, like the other lists.
    /// </summary>
    public string[] OldKeys { get; init; } = System.Array.Empty<string>();

    /// <summary>
    /// Starts as ModuleOwns.None until an initialiser sets it.
    /// </summary>
    public ModuleOwns Owns { get; init; } = ModuleOwns.None;

    /// <summary>The dependency list, or empty.</summary>
    public IReadOnlyList<string> Needs => Requires ?? System.Array.Empty<string>();

    /// <summary>The help word, or else the key in lower case.</summary>
    public string Word => HelpWord ?? Key.ToLowerInvariant();
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace EvtaRel.UI.Profile;

/// <summary>
/// A square tile of the profile redesign: a label over its value, with an optional
/// hint, badge and action (a "call" or "maps" link carrying its value).
/// </summary>
public sealed record ProfileTile(
    string Label, string Value,
    string Hint = null, string Badge = null, BadgeTone BadgeTone = BadgeTone.Neutral,
    bool IsRecorded = true, string ActionKind = null, string ActionValue = null,
    string EditScope = null, string HintLead = null)
{
    /// <summary>Whether the tile offers a call link — a "call" action with a value to dial.</summary>
    public bool HasCallAction => ActionKind == "call" && !string.IsNullOrEmpty(ActionValue);

    /// <summary>Whether the tile offers a maps link — a "maps" action with a value to look up.</summary>
    public bool HasMapsAction => ActionKind == "maps" && !string.IsNullOrEmpty(ActionValue);
}

/// <summary>
/// A credential card: its status, its cells, and the document categories filed under it.
/// </summary>
public sealed record CredentialCard(
    string Name, string StatusLabel, BadgeTone StatusTone, string EditScope,
    IReadOnlyList<CredentialCell> Cells,
    string DocumentCategory = null, IReadOnlyList<string> AlsoFiles = null)
{
    /// <summary>
    /// Defaults to an empty string rather than null, so a card built without a sub line still has
    /// text to show. Being an init-only member outside the positional list, it is set with an
    /// object initializer and is not part of the deconstruction, though records still compare it in
    /// equality. The file categories are empty whenever the main category is null or empty, even if
    /// further categories are given; with a category of "Visa" and further categories "Travel" and
    /// "Work", they come out in that order as three entries.
    /// </summary>
    public string Sub { get; init; } = string.Empty;

    /// <summary>The status dot's tone.</summary>
    public string DotTone => StatusTone switch
    {
        BadgeTone.Success => "ok",
        BadgeTone.Warning => "warn",
        BadgeTone.Error => "bad",
        _ => "none"
    };

    /// <summary>The card's icon, by its edit scope.</summary>
    public string Icon => EditScope switch
    {
        "credVisa" => "globe",
        "credLicence" => "licence",
        "credPolice" => "cleared",
        "credPassport" => "passport",
        _ => "document"
    };

    /// <summary>The field of the cell with the given label, or null when there is none.</summary>
    public ProfileField Cell(string label) =>
        Cells.FirstOrDefault(c => c.Field.Label == label)?.Field;

    /// <summary>The document category followed by any further ones; none without a category.</summary>
    public IEnumerable<string> FileCategories =>
        DocumentCategory is { Length: > 0 } category
            ? [category, .. AlsoFiles ?? Array.Empty<string>()]
            : [];

    /// <summary>The card's tone for a warning or an error; null otherwise.</summary>
    public string Tone => StatusTone switch
    {
        BadgeTone.Warning => "warn",
        BadgeTone.Error => "error",
        _ => null
    };
}

/// <summary>An anchored chip: its text, with an optional detail and tag.</summary>
public sealed record ProfileChip(string Text, string Detail = null, string Tag = null);

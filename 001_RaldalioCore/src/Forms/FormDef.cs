using System.Collections.Generic;

namespace Raldalio.Core.Forms;

/// <summary>One scoring option's Rating details: its icon Key, its stored Word, its Meaning, and
/// an optional Score.</summary>
/// <param name="Key">Icon key of the word.</param>
/// <param name="Word">The stored word.</param>
/// <param name="Meaning">What the word means.</param>
/// <param name="Score">Optional numeric weight.</param>
public sealed record FormRatingDef(string Key, string Word, string Meaning, int? Score = null)
{
    /// <summary>A mark with no score is off: it records that nothing could be rated.</summary>
    [System.Text.Json.Serialization.JsonIgnore] public bool Off => Score is null;
}

/// <summary>A form section's score: the section to total and a singular Label to introduce it.</summary>
/// <param name="Section">The section field whose total is the score.</param>
/// <param name="Label">The singular word for one chosen item of that section.</param>
public sealed record FormScorePart(string Section, string Label);

/// <summary>Whether a form is skipped, and for which sections.</summary>
/// <param name="On">When the form is skipped — <c>yes</c>, <c>no</c>, or <c>optional</c>.</param>
/// <param name="Sections">The form-section fields that may be skipped.</param>
public sealed record FormSkipDef
{
    /// <summary>Defaults to <c>yes</c>.</summary>
    public string On { get; init; } = "yes";

    /// <summary>
    /// Defaults to an empty list rather than null when left unset. Like Values, it makes record
    /// equality compare by list reference.
    /// </summary>
    public List<string> Sections { get; init; } = [];
}

/// <summary>An option and its (possibly empty) label.</summary>
/// <param name="Key">The option's value.</param>
/// <param name="Label">The display text.</param>
public sealed record FormOptionDef(string Key, string Label);

/// <summary>A severity level: its Key, display Name, long-hand Note, whether it's also
/// Serious, and whether it's an Off/zero chip.</summary>
/// <param name="Key">The level's value.</param>
/// <param name="Name">The display name.</param>
/// <param name="Note">Long-hand definition, nullable.</param>
/// <param name="Serious">True when this level is also treated as Serious.</param>
/// <param name="Off">True when this level is an Off/zero chip.</param>
public sealed record FormLevelDef
{
    /// <summary>Defaults to empty.</summary>
    public string Key { get; init; } = "";

    /// <summary>
    /// Defaults to an empty string, so a level built without a Name yields "" rather than null.
    /// </summary>
    public string Name { get; init; } = "";

    /// <summary>
    /// Unlike Key and Name, Note has no default and stays null when unset.
    /// </summary>
    public string? Note { get; init; }

    /// <summary>
    /// Serious and Off default to false and are independent. Nothing here stops both from being
    /// true on one level.
    /// </summary>
    public bool Serious { get; init; }

    public bool Off { get; init; }
}

/// <summary>A Scale section's minimum levels for each of its option keys, keyed by the section's field.</summary>
/// <param name="Field">The Scale section's field.</param>
/// <param name="Pairs">Declaration-ordered (Option, Level) minimum pairs.</param>
public sealed record FormScaleMinimums(string Field, List<FormScaleMinimum> Pairs);

/// <summary>One minimum pair.</summary>
/// <param name="Option">The section's option key.</param>
/// <param name="Level">The option's minimum level key.</param>
public sealed record FormScaleMinimum(string Option, string Level);

/// <summary>One condition (with an optional chained <c>And</c> condition): a field whose answer must
/// be one of the values, or any non-empty answer (<c>Any=true</c>).</summary>
/// <param name="Field">The field keyword whose answer is tested.</param>
/// <param name="Values">The option keys; empty when <c>Any</c>.</param>
/// <param name="Any">A non-empty (answered) field.</param>
/// <param name="And">A chained second condition that must also hold.</param>
public sealed record FormCondition
{
    /// <summary>Defaults to empty.</summary>
    public string Field { get; init; } = "";

    /// <summary>
    /// Record equality compares this list by reference, not by contents, so two conditions with the
    /// same values in separate lists are not equal. Values defaults to an empty list, never null,
    /// when left unset.
    /// </summary>
    public List<string> Values { get; init; } = [];

    /// <summary>
    /// Nothing here ties Any to Values. A condition with Any true and a non-empty Values list can
    /// still be built.
    /// </summary>
    public bool Any { get; init; }

    /// <summary>
    /// Null ends the chain. Each And may carry its own And, so a chain can nest to any depth.
    /// </summary>
    public FormCondition? And { get; init; }
}

/// <summary>A condition-dependent label: pick <c>Label</c> when its <c>Field</c>'s answer is
/// <c>Is</c>.</summary>
/// <param name="Field">The controlling field keyword.</param>
/// <param name="Is">The option value it must equal.</param>
/// <param name="Label">The label text.</param>
public sealed record FormLabelWhen(string Field, string Is, string Label);

using Raldalio.Core.Enums;

namespace Raldalio.Core.Forms;

/// <summary>
/// Record equality compares the List members by reference, so two definitions holding separate
/// lists with the same contents are not equal. Init-only setters stop reassigning a list, but its
/// contents can still change after construction.
/// </summary>
public sealed record FormFieldDef
{
    /// <summary>
    /// Defaults to an empty string rather than null, so a definition built without a key still has
    /// a non-null Key. Option lookups against it compare as ordinary strings.
    /// </summary>
    public string Key { get; init; } = "";
    public string Label { get; init; } = "";
    /// <summary>
    /// Left unset, this takes the enum's zero value rather than being absent.
    /// </summary>
    public FormFieldKind Kind { get; init; }
    public string? Help { get; init; }
    /// <summary>Options offered by the field.</summary>
    public List<FormOptionDef> Options { get; init; } = [];
    /// <summary>The fixed option list of a 'list' column — several columns share one.</summary>
    public string? OptionsList { get; init; }
    /// <summary>A default value applied at create time.</summary>
    public string? Default { get; init; }
    public string? Required { get; init; }
    /// <summary>The field is only shown while this condition holds.</summary>
    public FormCondition? When { get; init; }
    public FormLabelWhen? LabelWhen { get; init; }
    /// <summary>This column shares its row with the next one.</summary>
    public bool Half { get; init; }
    /// <summary>Text input width class.</summary>
    public FormTextSize? Size { get; init; }
    public bool OfferClientPlans { get; init; }
    /// <summary>
    /// Null means no maximum length is set, which is distinct from zero.
    /// </summary>
    public int? MaxLength { get; init; }
    /// <summary>Inline input formatting.</summary>
    public string? Format { get; init; }
    /// <summary>A trailing unit shown after the input.</summary>
    public string? Unit { get; init; }
    public FormLimits? Limits { get; init; }
    /// <summary>Server-managed.</summary>
    public bool IsSystem { get; init; }
    /// <summary>A grid detail column — shown grouped somewhere secondary.</summary>
    public bool Detail { get; init; }
    /// <summary>Shown redacted.</summary>
    public bool Sensitive { get; init; }
    public bool Off { get; init; }
    /// <summary>Derived — computed, never keyed.</summary>
    public bool Derived { get; init; }
    /// <summary>The fields of a grid's rows.</summary>
    public List<FormFieldDef> Sub { get; init; } = [];
    /// <summary>What one row of the grid is called in its controls.</summary>
    public string? RowNoun { get; init; }
    /// <summary>Roles allowed to see the field — empty means everyone.</summary>
    public List<AuthorityLevel> AuthorityLevels { get; init; } = [];
    /// <summary>A column's root link - the object and entity it points at.</summary>
    public string? Maps { get; init; }
    /// <summary>Inline content — a heading name, or a paragraph of prose.</summary>
    public string? Text { get; init; }
    /// <summary>An inline policy's ID.</summary>
    public int? PolicyId { get; init; }
    /// <summary>The inline policy's heading, shown above it.</summary>
    public string? PolicyTitle { get; init; }
    /// <summary>Inline policy paragraphs.</summary>
    public List<string> Paragraphs { get; init; } = [];
    /// <summary>Every level of this scale.</summary>
    public List<FormLevelDef> ScaleLevels { get; init; } = [];
    public FormScaleMinimums? Minimums { get; init; }
    /// <summary>A quiz question's correct answer.</summary>
    public FormQuizQuestionDef? Quiz { get; init; }
    public string? HazardOn { get; init; }
    public FormSkipDef? Skips { get; init; }
    /// <summary>A picklist backed by LOV store #n.</summary>
    public int? StoreId { get; init; }
    /// <summary>Plain-English explanation of the score.</summary>
    public string? Scale { get; init; }
    /// <summary>Structured applicable-standard identification for scored items.</summary>
    public string? Standard { get; init; }
    /// <summary>Policy around what constitutes evidence.</summary>
    public string? Evidence { get; init; }
    /// <summary>Whether this item supports Critical Control status.</summary>
    public bool Critical { get; init; }
    /// <summary>Compliance areas assessed by a scored item.</summary>
    public List<string> Areas { get; init; } = [];
    public string? Self { get; init; }
    /// <summary>Explicit provisional score modifier on its member.</summary>
    public bool Provisional { get; init; }
    /// <summary>Score life-cycle stage.</summary>
    public string? Stage { get; init; }
    /// <summary>Composite score parts.</summary>
    public List<FormScorePart> Parts { get; init; } = [];
    /// <summary>
    /// Null leaves the day count unset; the type does not rule out zero or negative values.
    /// </summary>
    public int? RecentDays { get; init; }

    /// <summary>
    /// Returns null for a null key or when no option matches; with duplicate keys the first in list
    /// order wins. The scan is linear over Options on each call.
    /// </summary>
    public FormOptionDef? Option(string key) => key is null ? null : Options.FirstOrDefault(o => o.Key == key);
}

namespace Raldalio.Application.DTOs.Admin;

/// <summary>One of the lookup lists defined in the reference-value spec, as it sits in the
/// database. Declared lists and standalone lookup tables only - not the ad-hoc code tables.</summary>
public class ReferenceListDto
{
    /// <summary>
    /// Key identifies the list in requests; Name is only for display.
    /// </summary>
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Source { get; set; } = string.Empty;
    public string Tier { get; set; } = string.Empty;
    public int ValueCount { get; set; }
    public bool IsEditable { get; set; }
    /// <summary>
    /// Separate from IsEditable, so a list can accept new values yet refuse to take any off.
    /// </summary>
    public bool CanRetire { get; set; }
    public bool IsProductForm { get; set; }
    /// <summary>The products of a line of service can each have a service period of their own. Service
    /// periods themselves need none of this: they read their type and line from the claims they
    /// were delivered against.</summary>
    public bool CanSetSuccessor { get; set; }
    /// <summary>
    /// Only meaningful when CanSetSuccessor is true; null otherwise.
    /// </summary>
    public string? SuccessorLabel { get; set; }
    /// <summary>
    /// Marks a list still backed by an enum, which is why its values may not be added or renamed
    /// freely.
    /// </summary>
    public bool StillEnum { get; set; }
    /// <summary>
    /// The columns a new value is entered with; AddReferenceValueRequest.Fields is keyed by each
    /// one's Column.
    /// </summary>
    public List<ReferenceFieldDto> Fields { get; set; } = new();
    /// <summary>The non-connectivity settings a list carries, whose values the dictionary above is keyed
    /// by. Empty on a list that carries none.</summary>
    public List<ReferenceSettingDto> Settings { get; set; } = new();
    /// <summary>The list this one is filtered by: a product's service lines, a service line's products.</summary>
    public string? ParentList { get; set; }
    /// <summary>Why this list is not offered, or why one of its values is off. Connectivity and
    /// the client answer are two separate questions, so they read separately.</summary>
    public string? Unavailable { get; set; }
    /// <summary>How many values have been taken off it: pickable nowhere, shown as struck through
    /// wherever they were already chosen. Null on a list the client does not compute — a declared
    /// list, an imported standard, one with no screen, or a dictionary too wide to say.</summary>
    public int? RetiredCount { get; set; }
    /// <summary>How many values no record anywhere has reached by their id, so every one of them
    /// would go the same time without a value changing. The cost of the answer is
    /// in its note, so the screen says it rather than paying it.</summary>
    public int? NeverUsedCount { get; set; }
    /// <summary>The constrained language’s own reason and solution for why a value cannot be added or
    /// brought back here — the sentence rather than a generic “locked”.</summary>
    public string? AddRefused { get; set; }
    /// <summary>The language’s own reason a value cannot be renamed here.</summary>
    public string? RenameRefused { get; set; }
    /// <summary>Whether this list’s renames reach the attributes beside it — the care levels do, the others
    /// do not — so the screen can say which before it happens.</summary>
    public bool RenamesAdded { get; set; }
    /// <summary>
    /// Free text shown beside the add form; null when the list has nothing to say there.
    /// </summary>
    public string? AddNote { get; set; }
    /// <summary>Whether a value has ever been entered, so the screen can say removing one takes what was written alongside it.</summary>
    public bool NamedInHistory { get; set; }
    /// <summary>
    /// Hint text for the name box when adding a value; null leaves the box empty.
    /// </summary>
    public string? Placeholder { get; set; }
}

/// <summary>A setting the connectivity maintains in a column of its own, beside the dictionary it
/// declares — so the list's name in the provider language is carried in the same request as the value.</summary>
public class ReferenceSettingDto
{
    /// <summary>
    /// The key this setting's value takes in ReferenceValueDto.Settings.
    /// </summary>
    public string Column { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    /// <summary>Code (optional code), Number, Decimal, Text, OptionalText, Flag, or Choice.</summary>
    public string Kind { get; set; } = "Code";
    public string Hint { get; set; } = string.Empty;
    /// <summary>The words a Choice setting may be one of, for the screen to offer as a list. Empty
    /// on every other kind.</summary>
    public List<string> Choices { get; set; } = new();
    /// <summary>
    /// Upper bound on the typed value's length for the screen to enforce; 0 where the server sends
    /// none.
    /// </summary>
    public int MaxLength { get; set; }
}

/// <summary>Setting one of a list's own settings.</summary>
public class SetReferenceSettingRequest
{
    /// <summary>The words in the provider's language, or blank for none. Sent for every kind, because
    /// a name cannot be optional.</summary>
    public string? Value { get; set; }
}

/// <summary>
/// One input column of a list, in the order the screen lays them out.
/// </summary>
public class ReferenceFieldDto
{
    public string Column { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    /// <summary>Code (optional code), Number, Decimal, Text, OptionalText, Flag, Choice, Year or YearMonth.</summary>
    public string Kind { get; set; } = "Text";
    /// <summary>
    /// A required field has no blank case, so Default matters only for fields where Required is
    /// false.
    /// </summary>
    public bool Required { get; set; }
    public string? Hint { get; set; }
    public string? Placeholder { get; set; }
    /// <summary>What a new value is given when this column is left blank.</summary>
    public string? Default { get; set; }
    /// <summary>The choices in their order, for a Flag, a Choice, Year or YearMonth.</summary>
    public List<ReferenceOptionDto> Options { get; set; } = new();
    /// <summary>Whether the row should sit indented under the row above, the way Years of Service
    /// does under Checkout Lead Time Months. A rule of the tile, so the screen has nothing to
    /// compute.</summary>
    public bool Indent { get; set; }
    /// <summary>The gap to keep between this row and the one above it, in whole steps — as many, that is,
    /// as the maintained had set by the time the row was added. 0 when the row's own relationship to the
    /// one above is all there is, and when there is no row above.</summary>
    public string? Gap { get; set; }
}

/// <summary>
/// Id is what gets stored and Label only what is shown, so labels can change without touching
/// records.
/// </summary>
public class ReferenceOptionDto
{
    public int Id { get; set; }
    public string Label { get; set; } = string.Empty;
}

public class ReferenceValueDto
{
    /// <summary>
    /// The id records point at, so renaming a value changes Name without breaking those references.
    /// </summary>
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;

    /// <summary>The non-connectivity settings each declares, keyed by their column.</summary>
    public Dictionary<string, string> Settings { get; set; } = new();
    /// <summary>Plain facts whose shape the dictionary does not declare, for example the like-new
    /// value's calculation.</summary>
    public List<string> Facts { get; set; } = new();
    /// <summary>
    /// A retired value stays in the list so existing records still resolve it, but it cannot be
    /// picked again.
    /// </summary>
    public bool IsRetired { get; set; }
    /// <summary>How many times the value is referenced, where the screen reads that.</summary>
    public int? UsageCount { get; set; }
    /// <summary>The constrained language's own reason and solution for why this value cannot be
    /// renamed, where one has been worked out — so the sentence can read it rather than guess.</summary>
    public string? Pinned { get; set; }
    /// <summary>Whether this value was added here, so a rename offers to carry its name into every
    /// other list it belongs to — which are chosen from the same words.</summary>
    public bool AddedHere { get; set; }
    /// <summary>Whether this value can be renamed within the vocabulary's own rules — its words are for
    /// people to read, and nothing downstream is written to them.</summary>
    public bool CanRename { get; set; }
    /// <summary>Why a default line of service can lead into no default product, when that is what attaching
    /// one from here would leave. Null when it would not, or when nothing has been worked out to say so.</summary>
    public string? Note { get; set; }
    /// <summary>What a product records as the one it has moved on to, and the service period a service line
    /// itself gets rather than a successor of its own.</summary>
    public int? SuccessorId { get; set; }
    /// <summary>
    /// Display name for SuccessorId; both are null when no successor is recorded.
    /// </summary>
    public string? SuccessorName { get; set; }
    /// <summary>How many other lists this value is taken to mean something of, that taking it off would
    /// also change the way those lines behave — so the screen can say before it does it.</summary>
    public int SuccessorUses { get; set; }
}

/// <summary>
/// A null SuccessorId clears the successor rather than leaving it unchanged.
/// </summary>
public class SetReferenceSuccessorRequest
{
    /// <summary>The service line to follow it as the default — only a product may take one.</summary>
    public int? SuccessorId { get; set; }
}

public class AddReferenceValueRequest
{
    /// <summary>Keyed by the field's Column, exactly as the list records it.</summary>
    public Dictionary<string, string> Fields { get; set; } = new();
    /// <summary>
    /// Name travels apart from Fields, so it is not also expected as one of the keyed columns.
    /// </summary>
    public string Name { get; set; } = string.Empty;
}

public class RenameReferenceValueRequest
{
    public string Name { get; set; } = string.Empty;
}

/// <summary>
/// A list's header together with its values, returned in one response so both are read at the same
/// moment.
/// </summary>
public class ReferenceListDetailDto
{
    /// <summary>
    /// Initialised to empty objects so a fresh detail is never null before it is filled.
    /// </summary>
    public ReferenceListDto List { get; set; } = new();
    public List<ReferenceValueDto> Values { get; set; } = new();
}

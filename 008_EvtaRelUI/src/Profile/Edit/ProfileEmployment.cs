namespace EvtaRel.UI.Profile.Edit;

using System;
using System.Threading.Tasks;

/// <summary>
/// Something in the form: a divider head, an add control, an action button,
/// a pair of fields, a read-only value, or an editable field.
/// </summary>
public abstract class EditItem;

/// <summary>
/// A divider head at the top of a section. <see cref="Remove"/> is set when
/// the section can be dropped; <see cref="When"/> can keep it off the form.
/// </summary>
public sealed class GroupHead : EditItem
{
    public GroupHead(string label, Action? remove = null, Func<bool>? When = null) { Label = label; Remove = remove; this.When = When; }

    /// <summary>While this returns false, the head is not shown.</summary>
    public Func<bool>? When { get; init; }

    public string Label { get; }

    /// <summary>Drops the section. Null where there is nothing to drop.</summary>
    public Action? Remove { get; }

    /// <summary>
    /// A head with no remove action cannot offer to drop its section.
    /// </summary>
    public bool Removable => Remove is not null;
}

/// <summary>
/// An add control for its section.
/// </summary>
public sealed class AddButton : EditItem
{
    /// <summary>
    /// The add action is required; there is no add control without one.
    /// </summary>
    public AddButton(string label, Action add) { Label = label; Add = add; }

    public string Label { get; }

    /// <summary>Performs the add.</summary>
    public Action Add { get; }
}

/// <summary>
/// A button that performs the record's action and reports the outcome beside
/// itself. The action is async and the message line takes the tone it
/// returns. <see cref="Busy"/> is read while it runs so a repeat tap does
/// nothing.
/// </summary>
public sealed class MailAction : EditItem
{
    /// <summary>
    /// run gets the mail drafter passed to RunAsync and returns the note and its tone together.
    /// </summary>
    public MailAction(string label, string hint, Func<EvtaRel.UI.Services.IMailDrafter, Task<(string Note, string Tone)>> run)
    { this.run = run; Label = label; Hint = hint; }

    public string Label { get; }
    public string Hint { get; }
    public bool Busy { get; private set; }

    /// <summary>The outcome last reported, and its tone.</summary>
    public string? Note { get; private set; }
    public string? Tone { get; private set; }

    public async Task RunAsync(EvtaRel.UI.Services.IMailDrafter mail)
    {
        // A second tap while the first run is still awaiting returns at once, so one press sends
        // one mail.
        if (Busy) return;
        // Clearing the note first keeps the last outcome from showing beside a run still in
        // progress.
        Busy = true; Note = null;
        // Busy is cleared in finally, so a failing run still frees the button; Note and Tone keep
        // their cleared or earlier values when the run throws.
        try { (Note, Tone) = await run(mail); } finally { Busy = false; }
    }

    private readonly Func<EvtaRel.UI.Services.IMailDrafter, Task<(string, string)>> run;
}

/// <summary>
/// Two items side by side on one line.
/// </summary>
public sealed class FieldRow : EditItem
{
    /// <summary>
    /// Right is optional; a row with only Left is still valid.
    /// </summary>
    public FieldRow(EditItem left, EditItem? right = null, Func<bool>? When = null) { Left = left; Right = right; this.When = When; }

    /// <summary>While this returns false, the pair is not shown.</summary>
    public Func<bool>? When { get; init; }

    public EditItem Left { get; }

    /// <summary>The second on the line; while it is not used the first runs
    /// the full width of the form.</summary>
    public EditItem? Right { get; }

    /// <summary>
    /// While false, Left takes the full width of the line.
    /// </summary>
    public bool HasRight => Right is not null;
}

/// <summary>
/// A read-only value with its label, never edited and so never saved itself.
/// </summary>
public sealed class LockedField : EditItem
{
    /// <summary>
    /// Hint is optional; the value is shown as given and is not part of what the form saves.
    /// </summary>
    public LockedField(string label, string value, string? hint = null)
    { Label = label; Hint = hint; Value = value; }

    public string Label { get; }

    public string? Hint { get; }

    /// <summary>The figure shown - settable so a container can refresh the
    /// rendered value after it was built.
    /// </summary>
    public string Value { get; set; }

    /// <summary>True for a paragraph-width value that reads as prose; false
    /// for a short figure.</summary>
    public bool Prose { get; init; }
}

/// <summary>
/// A read-only name glossed from the code chosen in a sibling select. A code
/// with no name shows the placeholder. It holds no value of its own to save.
/// </summary>
public sealed class GlossField : EditItem
{
    /// <summary>
    /// read takes the sibling select's current code and is re-run on every read of Resolved, so the
    /// gloss follows each new pick.
    /// </summary>
    public GlossField(string label, SelectField source, Func<string, string?> read, string placeholder = "Follows what you pick above", string? hint = null)
    { this.source = source; this.read = read; this.placeholder = placeholder; Label = label; Hint = hint; }

    public string Label { get; }

    /// <summary>An optional line set beneath the resolved name.</summary>
    public string? Hint { get; }

    /// <summary>The tag word: the name is looked up from the list, nothing
    /// to type.</summary>
    public string Tag => "From the list";

    /// <summary>The plain name for the source's value, or null when the
    /// reading gives none.</summary>
    public string? Resolved { get { var n = read(source.Selected); return n is { Length: > 0 } ? n : null; } }

    /// <summary>
    /// An empty name counts as unresolved, so the placeholder shows instead of a blank box.
    /// </summary>
    public bool IsResolved => Resolved is not null;

    /// <summary>What the box shows: the resolved name, or the placeholder
    /// while there is none.</summary>
    public string Value => Resolved ?? placeholder;

    private readonly SelectField source;
    private readonly Func<string, string?> read;
    private readonly string placeholder;
}

public abstract class EditField : EditItem
{
    protected EditField(string label, bool required = false, string? tag = null, string? hint = null)
    {
        Label = label;
        Required = required;
        Hint = hint;
        // An explicit tag wins; otherwise a required field tags itself "Required" and an optional
        // one has none.
        _tag = tag ?? (required ? "Required" : null);
        // Starts empty so the message is never null; it is only read while Bad is true.
        BadMessage = string.Empty;
    }

    /// <summary>The field's value as text.</summary>
    public abstract string Raw { get; }

    /// <summary>The text the field shows once its form is done with it, as a paid claim is (<c>ClaimFormScope.LockDone</c>); null where none was given.</summary>
    public string? DoneText { get; private set; }

    /// <summary>Keeps the text the field shows on a form that is read-only, and gives the field.</summary>
    public EditField Done(string shown) { DoneText = shown; return this; }

    public string Label { get; }
    public bool Required { get; }
    public string? Hint { get; }

    /// <summary>Decides, each time the tag is read, whether it applies.
    /// Null means the tag stands by itself.</summary>
    public Func<bool>? TagWhen { get; init; }

    /// <summary>The tag word the head shows, or null when <see cref="TagWhen"/>
    /// is unmet.</summary>
    public string? Tag => TagWhen is { } when && !when() ? null : _tag;

    /// <summary>
    /// An empty tag string counts the same as none.
    /// </summary>
    public bool HasTag => !string.IsNullOrEmpty(Tag);

    /// <summary>A snapshot of the value as it came from the file: while the
    /// raw value equals it, <see cref="ShownTag"/> reads <c>From the file</c>.</summary>
    public string? FromFileValue { get; set; }

    /// <summary>True when a from-file snapshot is set and the raw value
    /// still matches it.</summary>
    public bool IsFromFile => FromFileValue is not null && Raw == FromFileValue;

    /// <summary>What the head prints - the standing tag, swapped only when the
    /// value still matches its file snapshot.</summary>
    public string? ShownTag => IsFromFile ? "From the file" : Tag;

    /// <summary>
    /// An empty hint string counts the same as none.
    /// </summary>
    public bool HasHint => !string.IsNullOrEmpty(Hint);
    public Action? Edited { get; set; }

    public string? Entry { get; set; }

    /// <summary>
    /// Virtual so a field type can fix its own answer.
    /// </summary>
    public virtual bool NeverOffline { get; set; }

    private readonly string? _tag;

    /// <summary>Set once the field has been touched; from then on it is
    /// checked on every edit.</summary>
    public bool Touched { get; private set; }

    /// <summary>Whether the value fails its test (missing, or not well-formed).</summary>
    public bool Bad { get; protected set; }

    /// <summary>The message shown while the field is bad.</summary>
    public string BadMessage { get; protected set; }

    /// <summary>
    /// Fields without a success line return null; a subtype may override.
    /// </summary>
    public virtual string? OkMessage => null;

    /// <summary>Marks the field touched and checks it.</summary>
    public void Touch() { Touched = true; Revalidate(); }

    // A field edit revalidates a touched field, then raises the page's
    // change signal.
    protected void RaiseEdited()
    {
        // An untouched field stays quiet while typed into; it is first checked on Touch, then on
        // every edit after.
        if (Touched) Revalidate();
        Edited?.Invoke();
    }

    // Checks a touched field: a required field must hold a value.
    public virtual void Revalidate()
    {
        // Until touched, the field is never marked bad, so a fresh form shows no errors.
        if (!Touched) return;
        // Whitespace alone counts as missing, e.g. "  " on a required "Start date" gives "Start
        // date is required."
        if (Required && string.IsNullOrWhiteSpace(Raw)) { BadMessage = $"{Label} is required."; Bad = true; return; }
        // Reached when the value is present or optional; clears any earlier message's effect,
        // though BadMessage keeps its old text.
        Bad = false;
    }
}

/// <summary>
/// A single-line text entry. Where a page supplies a format check, it runs
/// once the field is touched and holds a value; its message becomes the
/// field's message.
/// </summary>
public sealed class TextField : EditField
{
    public TextField(string label, string? value = null, bool required = false, string? tag = null, string? hint = null,
        Func<string, string?>? validate = null, string? help = null, string? note = null, string? suffix = null)
        : base(label, required, tag, hint ?? help ?? note)
    { this.validate = validate; Value = value ?? string.Empty; _initial = Value; Suffix = suffix; }

    /// <summary>A unit shown after the box, such as "per week".</summary>
    public string? Suffix { get; }

    /// <summary>The value as typed; setting it is an edit.</summary>
    public string Text { get => Value; set => Set(value); }

    /// <summary>Whether the value differs from the one the field was built with.</summary>
    public bool Changed => Value.Trim() != _initial.Trim();

    private readonly string _initial;

    /// <summary>The value read as a number; false while blank or not a number.</summary>
    public bool TryParse(out decimal number) => decimal.TryParse(Value.Trim().TrimStart('$'), out number);

    /// <summary>The trimmed value; false while the box is blank.</summary>
    public bool TryParse(out string text) { text = Blank!; return text is not null; }

    /// <summary>The value as a number, zero while blank or not a number.</summary>
    public decimal DecimalValue => TryParse(out decimal number) ? number : 0m;

    /// <summary>
    /// Never null: both the constructor and Set turn null into an empty string.
    /// </summary>
    public string Value { get; private set; }

    public override string Raw => Value;

    /// <summary>Sets the value and raises the edit.</summary>
    public void Set(string value) { Value = value ?? string.Empty; RaiseEdited(); }

    /// <summary>
    /// The base required test runs first and sets Bad; the format check below only adds to a clean
    /// result.
    /// </summary>
    public override void Revalidate()
    {
        base.Revalidate();
        // The page's check runs only after the base test passes, so a missing required value keeps
        // the "is required" message rather than being overwritten.
        if (!Touched || Bad || validate is null) return;
        // Only a trimmed, non-blank value reaches the format check, so an empty optional field
        // never shows a format message; a whitespace-only value counts as empty here too.
        if (Blank is { } present && validate(present) is { } wrong) { BadMessage = wrong; Bad = true; }
    }

    /// <summary>The format check, run only where a page supplies one.</summary>
    private Func<string, string?>? validate;

    /// <summary>The field's present value trimmed, null while the box is empty
    /// or holds only blanks.</summary>
    public string? Blank => Value.Trim().Length > 0 ? Value.Trim() : null;
}

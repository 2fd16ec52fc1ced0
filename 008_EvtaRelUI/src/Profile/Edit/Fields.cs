using System.Collections;
using System.Globalization;
using System.Reflection;
using Raldalio.Application.DTOs.Geocoding;
using Raldalio.Core.Funding;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// A bank account number, typed group by group. <see cref="BankAccountRules.TypeAhead"/>
/// shapes the text as it is typed, and <see cref="Blur"/> completes the suffix once the
/// person leaves the field after typing in it.
/// </summary>
public sealed class BankAccountField : EditField
{
    public BankAccountField(string label, string? value = null, bool required = false)
        : base(label, required) => _initial = Value = value ?? string.Empty;

    private readonly string _initial;

    /// <summary>Whether the number differs from the one the field opened with.</summary>
    public bool Changed => Value.Trim() != _initial.Trim();

    private bool _padded;
    private int _dropped;
    private bool _typed;

    public string Value { get; private set; } = string.Empty;

    public override string Raw => Value;
    public string? Blank => Value.Trim().Length > 0 ? Value.Trim() : null;

    /// <summary>
    /// The setter ignores assignment, so marking this field through NeverOfflineField leaves it
    /// always true.
    /// </summary>
    public override bool NeverOffline { get => true; set { } }

    /// <summary>Keystroke-by-keystroke entry, shaped by the account rules.</summary>
    public void Type(string typed)
    {
        // TypeAhead works from the previous value and the padded flag, so the same keystroke can
        // be shaped differently depending on earlier padding.
        var entry = BankAccountRules.TypeAhead(Value, typed, _padded);
        Value = entry.Text;
        _padded = entry.Padded;
        // Problem reads this count when revalidating, so it has to describe the most recent
        // keystroke.
        _dropped = entry.Dropped;
        // Blur only completes the suffix after real typing. A loaded value is never rewritten just
        // because the field gained and lost focus.
        _typed = true;
        RaiseEdited();
    }

    /// <summary>A value loaded from a profile: there was no typing, so no suffix to raise.</summary>
    public void Set(string? value)
    {
        Value = value ?? string.Empty;
        // A loaded value resets the shaping state, and _typed is left alone. Loading a profile
        // alone does not make Blur complete the suffix.
        _padded = false;
        _dropped = 0;
        RaiseEdited();
    }

    /// <summary>Completes the suffix of the current value, if the rules change it.</summary>
    public void CompleteSuffix()
    {
        var completed = BankAccountRules.Complete(Value);
        // An unchanged completion returns early, so no edit event is raised for a no-op.
        if (completed == Value) { return; }
        Value = completed;
        _padded = false;
        RaiseEdited();
    }

    public void Blur()
    {
        if (_typed)
        {
            var completed = BankAccountRules.Complete(Value);
            // Edited is raised directly rather than through RaiseEdited. Touch is called next, so
            // any revalidation follows the completion.
            if (completed != Value) { Value = completed; Edited?.Invoke(); }
        }
        Touch();
    }

    /// <summary>A partly-typed account: some digits, but fewer than fifteen.</summary>
    public bool IsShort
    {
        // Zero digits counts as empty rather than short, and fifteen or more counts as full
        // length. Only 1 to 14 digits is short. For example, 12 digits gives true.
        get { var digits = BankAccountRules.Digits(Value).Length; return digits > 0 && digits < 15; }
    }

    public override string? OkMessage => Touched && !Bad && BankAccountRules.LooksLikeAnAccount(Value)
        ? "Bank, branch, account and suffix all accounted for."
        : null;

    public override void Revalidate()
    {
        base.Revalidate();
        // The account rules only add to the base checks. They run when the field is touched and
        // the base checks found no fault, so a base message is never overwritten.
        if (!Touched || Bad) { return; }
        var problem = BankAccountRules.Problem(Value, _dropped);
        if (problem is not null) { BadMessage = problem; Bad = true; }
    }
}

/// <summary>
/// A masked text entry that can be shown on demand. Never kept in the offline copy.
/// </summary>
public sealed class SecretField : EditField
{
    public SecretField(string label, bool required = false, string? placeholder = null, string? hint = null)
        : base(label, required, hint: hint)
    {
        Value = string.Empty;
        Placeholder = placeholder;
    }

    public string Value { get; private set; }
    public override string Raw => Value;
    public string? Placeholder { get; }
    /// <summary>
    /// Assignments are ignored. The secret stays out of the offline copy whatever callers set.
    /// </summary>
    public override bool NeverOffline { get => true; set { } }

    public bool Shown { get; private set; }

    public void Set(string? value) { Value = value ?? string.Empty; RaiseEdited(); }
    public void ToggleShown() => Shown = !Shown;
    public string? Blank => Value.Trim().Length > 0 ? Value.Trim() : null;
}

/// <summary>
/// A long-form text field.
/// </summary>
public sealed class AreaField : EditField
{
    public AreaField(string label, string? value = null, string? hint = null, bool required = false, string? tag = null,
        string? help = null)
        : base(label, required, tag, hint ?? help) => Value = value ?? string.Empty;

    /// <summary>The text as written; setting it is an edit.</summary>
    public string Text { get => Value; set => Set(value); }

    public string Value { get; private set; } = string.Empty;
    public bool Big { get; init; }

    /// <summary>The text is kept exactly as written.</summary>
    public bool Verbatim { get; init; }

    public override string Raw => Value;
    public void Set(string? value) { Value = value ?? string.Empty; RaiseEdited(); }
    public string? Blank => Value.Trim().Length > 0 ? Value.Trim() : null;
}

/// <summary>
/// A date field's text: it reads as the text held, and is set from text or from a date, which is
/// written yyyy-MM-dd.
/// </summary>
public readonly struct DateText(string? text)
{
    private readonly string? _text = text;
    public static implicit operator string(DateText date) => date._text ?? string.Empty;
    public static implicit operator DateText(string? text) => new(text);
    public static implicit operator DateText(DateTime date) => new(date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
    public string Trim() => ToString().Trim();
    public override string ToString() => _text ?? string.Empty;
}

/// <summary>
/// A date, held as text (<c>yyyy-MM-dd</c>). Validation complains only once the
/// field has been touched, unless the page has flagged the input as unreadable.
/// </summary>
public sealed class DateField : EditField
{
    /// <summary>The date is held as yyyy-MM-dd, the one form <see cref="TryParse"/> reads.</summary>
    public DateField(string label, DateTime? value = null, bool required = false, string? hint = null, string? help = null)
        : base(label, required, hint: hint ?? help) => Value = value?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>The date as read, null while blank or unreadable.</summary>
    public DateTime? Parsed => TryParse(out var parsed) ? parsed : null;

    /// <summary>The date as held, yyyy-MM-dd, set from text or from a date.</summary>
    public DateText Value { get => _value; set => _value = value; }
    private string _value = string.Empty;
    public override string Raw => Value;
    public void Set(string? value) { Value = value ?? string.Empty; RaiseEdited(); }

    public bool TryParse(out DateTime? parsed)
    {
        parsed = null;
        // Blank counts as a successful parse with a null date. Whether blank is allowed is left to
        // the required check.
        if (string.IsNullOrWhiteSpace(Value)) { return true; }
        // Only yyyy-MM-dd is accepted, in the invariant culture. The dd/mm/yyyy form named in the
        // message is expected to be converted by the page first.
        if (DateTime.TryParseExact(Value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var d)) { parsed = d; return true; }
        return false;
    }

    /// <summary>True while the page reports that the typed input does not read as a date.</summary>
    public bool Unread { get; private set; }

    /// <summary>Sets or clears the unreadable state, and revalidates when it clears.</summary>
    public void SetUnread(bool unread)
    {
        Unread = unread;
        // The unreadable flag is set by the page, not by parsing Value. It wins over every other
        // check and shows even on an untouched field.
        if (unread)
        {
            BadMessage = $"{Label} does not read as a date. Type it as dd/mm/yyyy, or pick one.";
            Bad = true;
        }
        else { Bad = false; Revalidate(); }
    }

    public override void Revalidate()
    {
        if (Unread)
        {
            BadMessage = $"{Label} does not read as a date. Type it as dd/mm/yyyy, or pick one.";
            Bad = true;
            return;
        }
        if (!Touched) { return; }
        if (Required && string.IsNullOrWhiteSpace(Raw)) { BadMessage = $"{Label} is required."; Bad = true; return; }
        if (!TryParse(out _)) { BadMessage = "That does not read as a date."; Bad = true; return; }
        Bad = false;
    }
}

/// <summary>
/// An exclusive choice, stored as the chosen label.
/// </summary>
public sealed class SelectField : EditField
{
    public SelectField(string label, IReadOnlyList<string> options, string? selected = null, bool required = false,
        string? tag = null, string? hint = null, bool half = false, string? note = null, bool modeGated = false,
        bool searchable = false, bool horizontal = false, string? placeholder = null, string? help = null)
        : base(label, required, tag, hint ?? note ?? help)
    {
        Half = half;
        Options = options;
        Selected = selected;
        ModeGated = modeGated;
        Searchable = searchable;
        AsSegments = horizontal;
        Placeholder = placeholder;
    }

    /// <summary>
    /// A choice named by its value, note and placeholder, as the claim and consent forms build it;
    /// a <paramref name="required"/> not given is not required.
    /// </summary>
    public SelectField(string label, IReadOnlyList<string> options, string? value, bool? required, string? note,
        string? placeholder = null, bool half = false)
        : this(label, options, selected: value, required: required ?? false, half: half, note: note, placeholder: placeholder)
    {
    }

    /// <summary>Whether the field shows only in the mode the form is in.</summary>
    public bool ModeGated { get; }

    /// <summary>Whether the options can be filtered by typing.</summary>
    public bool Searchable { get; }

    /// <summary>What the pull-down shows while nothing is chosen.</summary>
    public string? Placeholder { get; }

    /// <summary>The chosen label, null while nothing is chosen.</summary>
    public string? Value => Selected;

    /// <summary>The chosen label, null while nothing is chosen.</summary>
    public string? Text => Selected;

    /// <summary>A yes/no pick reads as checked when "Yes" is chosen.</summary>
    public bool IsChecked => Selected == "Yes";

    /// <summary>Chooses a label, as <see cref="Set"/> does.</summary>
    public void SetSelected(string? value) => Set(value);

    public bool Half { get; }

    /// <summary>Shows the options as press-buttons rather than a pull-down.</summary>
    public bool AsSegments { get; set; }

    public IReadOnlyList<string> Options { get; }
    public string? Selected { get; private set; }
    public override string Raw => Selected ?? string.Empty;
    /// <summary>
    /// IndexOf is case-sensitive, so a Selected that differs from an option only in case gives -1.
    /// </summary>
    public int SelectedIndex
    {
        get => Selected is null ? -1 : Options.ToList().IndexOf(Selected);
        set => Set(value >= 0 && value < Options.Count ? Options[value] : null);
    }

    /// <summary>
    /// An empty string becomes null, so Raw and SelectedIndex treat it as no choice.
    /// </summary>
    public void Set(string? value) { Selected = string.IsNullOrEmpty(value) ? null : value; RaiseEdited(); }
}

/// <summary>
/// A yes/no. Stored as <c>Yes</c> when on, blank otherwise.
/// </summary>
public sealed class ToggleField : EditField
{
    public ToggleField(string label, bool isOn, string? description = null)
        : base(label, hint: description) => IsOn = isOn;

    public bool IsOn { get; set; }
    public override string Raw => IsOn ? "Yes" : string.Empty;
    public void Toggle() { IsOn = !IsOn; Touch(); RaiseEdited(); }
    /// <summary>
    /// Only "Yes", in any case, turns the toggle on. Any other text, or null, leaves it off.
    /// </summary>
    public void Set(string? value) { IsOn = string.Equals(value, "Yes", StringComparison.OrdinalIgnoreCase); RaiseEdited(); }
}

/// <summary>
/// One option in a <see cref="ChipsField"/>. Mutable on purpose: the chips belong
/// to an edit form that holds them and toggles them.
/// </summary>
public sealed class ChipOption(int id, string label, bool isOn)
{
    /// <summary>
    /// An option named by its value, off to start with. A day of the week's name takes that day's
    /// number as its id, so chips over the week read back as days.
    /// </summary>
    public ChipOption(string value, string label)
        : this(Enum.TryParse<DayOfWeek>(value, out var day) ? (int)day : -1, label, false) => Value = value;

    public int Id { get; } = id;
    public string Label { get; } = label;
    public bool IsOn { get; set; } = isOn;

    /// <summary>The value the option stands for: the one it was named by, else its id.</summary>
    public string Value { get; } = id.ToString(CultureInfo.InvariantCulture);
}

/// <summary>
/// A set of boolean chips. Required means at least one is switched on.
/// </summary>
public sealed class ChipsField : EditField
{
    public ChipsField(string label, IEnumerable<ChipOption> chips, bool required = false, string? hint = null)
        : base(label, required, hint: hint) => Chips = [.. chips];

    public IReadOnlyList<ChipOption> Chips { get; }

    /// <summary>The chips, as the options offered.</summary>
    public IReadOnlyList<ChipOption> Options => Chips;
    public IEnumerable<int> SelectedIds => Chips.Where(c => c.IsOn).Select(c => c.Id);
    public override string Raw => string.Join(", ", Chips.Where(c => c.IsOn).Select(c => c.Label));

    public void Toggle(ChipOption chip) { chip.IsOn = !chip.IsOn; Touch(); RaiseEdited(); }

    /// <summary>Turns the chips of <paramref name="value"/> on or off.</summary>
    public void Toggle(string value, bool on)
    {
        foreach (var c in Chips.Where(c => c.Value == value)) c.IsOn = on;
        RaiseEdited();
    }

    public void Set(string? value)
    {
        // Labels are matched case-insensitively after trimming. For example, " red ,BLUE" turns on
        // chips labelled Red and Blue and turns every other chip off.
        var named = (value ?? string.Empty).Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        foreach (var c in Chips) { c.IsOn = named.Contains(c.Label); }
        RaiseEdited();
    }

    public override void Revalidate()
    {
        if (!Touched) { return; }
        if (Required && !Chips.Any(c => c.IsOn)) { BadMessage = $"At least one {Label.ToLowerInvariant()} entry is required."; Bad = true; return; }
        Bad = false;
    }
}

/// <summary>
/// One address, edited as a single field with an address search.
///
/// <para>
/// Typing clears any picked address and, after a short debounce, asks for
/// suggestions. Picking a suggestion resolves it into its parts and coordinates;
/// <see cref="IsConfirmed"/> says whether an address has been picked. Stale
/// queries are discarded when a newer one lands.
/// </para>
/// </summary>
public sealed class AddressField : EditField
{
    /// <summary>Shown where no address has been picked yet.</summary>
    public const string Placeholder = "From the address";

    private readonly Func<string, Task<IReadOnlyList<AddressSuggestionDto>>> _suggest;
    private readonly Func<string, Task<AddressDetailsDto?>> _resolve;
    private CancellationTokenSource? _debounce;

    public AddressField(
        string label,
        Func<string, Task<IReadOnlyList<AddressSuggestionDto>>> suggest,
        Func<string, Task<AddressDetailsDto?>> resolve,
        bool required = false,
        string? hint = null) : base(label, required, hint: hint)
    {
        _suggest = suggest;
        _resolve = resolve;
        Value = string.Empty;
        Suggestions = Array.Empty<AddressSuggestionDto>();
    }

    public string Value { get; private set; }
    public override string Raw => Value;

    public IReadOnlyList<AddressSuggestionDto> Suggestions { get; private set; }
    public bool IsResolving { get; private set; }

    /// <summary>A faint note under the field (the lookup failed, etc.), never a red error.</summary>
    public string? Note { get; private set; }

    /// <summary>True once an address has been picked (or seeded with a street line).</summary>
    public bool IsConfirmed { get; private set; }

    /// <summary>The parts of the picked address.</summary>
    public string? Line1 { get; private set; }
    public string? Suburb { get; private set; }
    public string? City { get; private set; }
    public string? PostCode { get; private set; }
    public string? Region { get; private set; }
    public string? District { get; private set; }
    public decimal? Latitude { get; private set; }
    public decimal? Longitude { get; private set; }

    /// <summary>Fires when a pick finishes resolving.</summary>
    public Action<AddressField>? Resolved { get; set; }

    /// <summary>Raised when the suggestion list (or the resolving flag) changes, so the field re-renders.</summary>
    public Action? Changed { get; set; }

    /// <summary>The picked street line, or <see cref="Placeholder"/> until one is picked.</summary>
    public string StreetShown => Line1 ?? Placeholder;

    /// <summary>The picked suburb for a read-only summary: the selection, or <see cref="Placeholder"/> until one is picked.</summary>
    public string SuburbShown => Suburb ?? Placeholder;

    /// <summary>The picked city for a read-only summary: the selection, or <see cref="Placeholder"/> until one is picked.</summary>
    public string CityShown => City ?? Placeholder;

    /// <summary>The picked postcode for a read-only summary: the selection, or <see cref="Placeholder"/> until one is picked.</summary>
    public string PostcodeShown => PostCode ?? Placeholder;

    /// <summary>
    /// Seeds the field with the person's stored address. It counts as confirmed
    /// when a street line is present.
    /// </summary>
    public void Seed(string? line1, string? suburb = null, string? city = null, string? postCode = null, decimal? latitude = null, decimal? longitude = null)
    {
        Line1 = line1;
        Suburb = suburb;
        City = city;
        PostCode = postCode;
        Latitude = latitude;
        Longitude = longitude;
        Value = string.Join(", ", new[] { line1, suburb, city, postCode }
            .Where(s => !string.IsNullOrWhiteSpace(s)));
        IsConfirmed = !string.IsNullOrWhiteSpace(line1);
    }

    public void SetText(string? text)
    {
        Value = text ?? string.Empty;
        // Any edit to the text voids the picked address. The parts and coordinates then never
        // describe wording the person has since changed, and Revalidate asks for a fresh pick.
        ClearPicked();
        RaiseEdited();

        // The pending search is cancelled even for short queries. A slow search for a longer query
        // then cannot refill the list that was cleared here.
        _debounce?.Cancel();
        var query = Value.Trim();
        if (query.Length < 3)
        {
            Suggestions = Array.Empty<AddressSuggestionDto>();
            return; // the suggestion list clears; no search for fewer than three characters
        }

        // Each call gets its own token source and cancels the previous one. The earlier
        // SuggestAsync then drops its results after its await, so only the latest query can fill
        // the list.
        var cts = _debounce = new CancellationTokenSource();
        _ = SuggestAsync(query, cts.Token);
    }

    private async Task SuggestAsync(string query, CancellationToken ct)
    {
        try
        {
            await Task.Delay(300, ct);
            var results = await _suggest(query);
            // A pick made while the search was in flight sets IsConfirmed. Without this check,
            // late suggestions would reopen the list under an address that has already been
            // chosen.
            if (ct.IsCancellationRequested || IsConfirmed) { return; }
            Suggestions = results.Take(6).ToList();
        }
        catch (OperationCanceledException) { return; }
        catch
        {
            // Failures (offline, a lookup fault) are never the member's problem:
            // the field just shows no suggestions.
            if (ct.IsCancellationRequested) { return; }
            Suggestions = Array.Empty<AddressSuggestionDto>();
        }
        Changed?.Invoke();
    }

    public async Task PickAsync(AddressSuggestionDto suggestion)
    {
        // Cancelling the debounce stops a pending suggestion search from filling the list again
        // after the pick has cleared it.
        _debounce?.Cancel();
        Suggestions = Array.Empty<AddressSuggestionDto>();
        Note = null;
        Value = suggestion.DisplayAddress;
        IsResolving = true;
        Changed?.Invoke();

        AddressDetailsDto? details = null;
        // If the resolve call throws, details stays null, and the branches below fall back to the
        // suggestion's own coordinates, or to a note.
        try { details = await _resolve(suggestion.DisplayAddress); }
        catch { /* network or service failure: fall back to the suggestion's own data */ }
        finally { IsResolving = false; }

        if (details is not null)
        {
            // Detail fields win, but a missing street line or coordinate falls back to the
            // suggestion's values. A resolved pick therefore always has a street line.
            Line1 = details.AddressLine1 ?? suggestion.DisplayAddress;
            Suburb = details.Suburb;
            City = details.City;
            PostCode = details.PostCode;
            Region = details.Region;
            District = details.District;
            Latitude = details.Latitude ?? suggestion.Latitude;
            Longitude = details.Longitude ?? suggestion.Longitude;
            IsConfirmed = true;
        }
        else if (suggestion.Latitude is not null && suggestion.Longitude is not null)
        {
            // No details came back, but the suggestion's own coordinates and wording
            // are enough to stand as the picked address.
            Line1 = suggestion.DisplayAddress;
            Latitude = suggestion.Latitude;
            Longitude = suggestion.Longitude;
            IsConfirmed = true;
        }
        else
        {
            ClearPicked();
            Note = "That address could not be looked up. Pick another match, or try the street on its own.";
        }

        // The pick only revalidates after the field has been touched. An untouched field shows no
        // error just because a lookup finished.
        if (Touched) { Revalidate(); }
        Resolved?.Invoke(this);
        RaiseEdited();
        Changed?.Invoke();
    }

    public void Blur()
    {
        Suggestions = Array.Empty<AddressSuggestionDto>();
        Touch();
    }

    private void ClearPicked()
    {
        // An early return when nothing is picked. ClearPicked runs on every keystroke, and this
        // skips rewriting eight properties that are already empty.
        if (!IsConfirmed && Line1 is null && Latitude is null) { return; }
        Line1 = Suburb = City = PostCode = Region = District = null;
        Longitude = Latitude = null;
        IsConfirmed = false;
    }

    public override void Revalidate()
    {
        if (!Touched) { return; }
        // Empty text sets the message every time, but only marks the field bad when it is
        // required. An optional address may be left blank.
        if (string.IsNullOrWhiteSpace(Value)) { BadMessage = $"{Label} is required."; Bad = Required; return; }
        // Typed text that was never picked from the list is refused.
        if (!IsConfirmed) { BadMessage = "Pick the address from the list so it can be mapped."; Bad = true; return; }
        Bad = false;
    }
}

/// <summary>
/// A value shown and never saved, read from a function each time it is rendered.
/// </summary>
public sealed class DerivedField(string label, Func<string> read, string? hint = null, bool half = false) : EditItem
{
    public string Label { get; } = label;
    public string Value => read();
    public string? Hint { get; } = hint;
    public bool Half { get; } = half;
}

/// <summary>
/// A fixed line of text. <see cref="When"/>, if set, decides whether it is shown.
/// </summary>
public sealed class NoteLine(string text, string? tone = null, Func<bool>? When = null) : EditItem
{
    public Func<bool>? When { get; init; } = When;
    public string Text { get; } = text;
    public string? Tone { get; } = tone;
}

/// <summary>
/// A line of text computed from the member's answers, shown and never saved.
/// Unlike a <see cref="NoteLine"/> its words (and tone) come from functions.
/// </summary>
public sealed class LiveNote(Func<string> read, Func<string?>? tone = null) : EditItem
{
    public string Text => read();
    public string? Tone => tone?.Invoke();
}

/// <summary>
/// A question asked in place: a line of text and two answers. Yes runs its own
/// asynchronous work, and <see cref="Busy"/> is set while it runs; No is immediate.
/// </summary>
public sealed class AskLine(
    Func<string> read,
    string yesLabel,
    string noLabel,
    Func<Task> yes,
    Action no) : EditItem
{
    public string Text => read();
    public string YesLabel { get; } = yesLabel;
    public string NoLabel { get; } = noLabel;
    public bool Busy { get; private set; }

    /// <summary>
    /// Busy is reset in finally, so a failing yes callback does not leave the line stuck busy. The
    /// exception still reaches the caller.
    /// </summary>
    public async Task YesAsync() { Busy = true; try { await yes(); } finally { Busy = false; } }

    public void No() => no();
}

/// <summary>
/// The declaration a party reads before sending. A collapsible declaration starts closed.
/// </summary>
public sealed class DeclarationBlock(string foot, bool collapsed) : EditItem
{
    /// <summary>The closing text of the declaration.</summary>
    public string Foot { get; } = foot;
    public bool Collapsible { get; } = collapsed;
    /// <summary>
    /// A collapsible declaration starts closed. A non-collapsible one starts open.
    /// </summary>
    public bool Open { get; set; } = !collapsed;
}

/// <summary>
/// One line of a lookup's suggestions: the row's id, its label, and an optional
/// detail to tell candidates apart.
/// </summary>
public sealed record LookupOption(int Id, string Label, string? Meta = null);

/// <summary>
/// A reference to another table's row, asked for by the row's name rather than its
/// number. The stored string is the chosen label; <see cref="SelectedId"/> holds the
/// picked row. Pinned options are offered before anything is typed and stay on top
/// of search results that match them.
/// </summary>
public sealed class LookupField : EditField
{
    private readonly Func<string, Task<IReadOnlyList<LookupOption>>> _search;
    private readonly IReadOnlyList<LookupOption>? _pinned;
    private CancellationTokenSource? _debounce;

    public LookupField(string label,
        Func<string, Task<IReadOnlyList<LookupOption>>> search,
        IReadOnlyList<LookupOption>? pinned = null,
        bool required = false,
        string? hint = null)
        : base(label, required, hint: hint)
    {
        _search = search;
        _pinned = pinned;
        Value = string.Empty;
        Suggestions = Array.Empty<LookupOption>();
    }

    public string Value { get; private set; }
    public override string Raw => Value;

    /// <summary>The chosen table row; null until one is picked, and cleared again if the edited text stops matching it.</summary>
    public int? SelectedId { get; private set; }
    public LookupOption? Selected { get; private set; }

    public IReadOnlyList<LookupOption> Suggestions { get; private set; }
    public bool IsSearching { get; private set; }

    /// <summary>Raised when the suggestion list or the searching flag changes, so the view re-renders.</summary>
    public Action? Changed { get; set; }

    /// <summary>Raised once a suggestion is chosen, carrying what it was, for a page that derives something from the pick.</summary>
    public Action<LookupOption>? Picked { get; set; }

    /// <summary>Shows a stored reference without searching.</summary>
    public void Seed(LookupOption option) { Selected = option; SelectedId = option.Id; Value = option.Label; }

    public void SetText(string? text)
    {
        Value = text ?? string.Empty;
        // A selection survives only while the text equals its label exactly. Any other edit drops
        // the id, and a required field then fails.
        if (Selected is not null && Value != Selected.Label) { Selected = null; SelectedId = null; }
        RaiseEdited();
        _ = SearchAsync(Value);
    }

    private async Task SearchAsync(string query)
    {
        _debounce?.Cancel();
        // A new token source per call supersedes the older search. The older search skips its
        // results and also skips clearing IsSearching, which now belongs to the newer call.
        var cts = _debounce = new CancellationTokenSource();
        try
        {
            // A query shorter than two characters is not searched: the pinned options
            // are offered at once instead.
            if (query.Trim().Length < 2)
            {
                // The pinned options are offered as they are, with no filtering, for queries under
                // two characters.
                Suggestions = _pinned ?? Array.Empty<LookupOption>();
                Changed?.Invoke();
                return; // the finally below clears IsSearching
            }

            await Task.Delay(250, cts.Token);
            IsSearching = true;
            Changed?.Invoke();
            var results = await _search(query.Trim());
            // The search delegate is not given the token, so cancellation is checked after it
            // returns. A superseded result never replaces the newer list.
            if (cts.IsCancellationRequested) { return; }
            // Pinned options that match the query stay on top, then the search results.
            Suggestions = (_pinned ?? Array.Empty<LookupOption>())
                .Where(p => p.Label.Contains(query.Trim(), StringComparison.OrdinalIgnoreCase))
                .Concat(results)
                .ToList();
        }
        catch (OperationCanceledException) { return; }
        catch
        {
            // Failures (offline, a refused lookup) are never the member's problem.
            if (cts.IsCancellationRequested) { return; }
            Suggestions = Array.Empty<LookupOption>();
        }
        finally
        {
            if (!cts.IsCancellationRequested)
            {
                IsSearching = false;
                Changed?.Invoke();
            }
        }
    }

    /// <summary>
    /// Offers the pinned options when the field gains focus with fewer than two
    /// characters typed. Nothing is chosen here.
    /// </summary>
    public void Focus()
    {
        if (Value.Trim().Length >= 2) { return; } // the field re-searches the moment the person types
        if (_pinned is { Count: > 0 }) { Suggestions = _pinned; Changed?.Invoke(); return; }
    }

    public void Pick(LookupOption option)
    {
        _debounce?.Cancel();
        IsSearching = false;
        // Seed sets the label as Value directly and does not call SetText, so no new search starts
        // after a pick.
        Seed(option);
        Suggestions = Array.Empty<LookupOption>();
        RaiseEdited();
        Picked?.Invoke(option);
        Changed?.Invoke();
    }

    public void Blur()
    {
        Suggestions = Array.Empty<LookupOption>();
        Touch();
        Changed?.Invoke();
    }

    public override void Revalidate()
    {
        if (!Touched) { return; }
        if (Required && SelectedId is null) { BadMessage = $"Pick a {Label.ToLowerInvariant()} from the matches."; Bad = true; return; }
        Bad = false;
    }
}

/// <summary>
/// Marks fields as <see cref="EditField.NeverOffline"/> when the entity member they
/// edit is on the never-store list (<see cref="NeverList"/>).
///
/// <para>
/// A member name is not taken on trust: it must be a public instance member of the
/// entity that is marked, unless it is one of the composite keys
/// (<see cref="NeverList.NameMatches"/>). A name that matches no member is treated
/// as never-store.
/// </para>
/// </summary>
public static class NeverOfflineField
{
    /// <summary>True when the named member is — or is the composite key for — a property the copy never stores.</summary>
    public static bool Holds(Type type, string member)
    {
        ArgumentNullException.ThrowIfNull(type);
        // Composite key names pass before reflection, since they match no single member of the
        // type.
        if (NeverList.NameMatches(member)) { return true; }
        // Only public instance members are looked up, and the name match is case-sensitive. A
        // static or private member with this name counts as missing.
        var matching = type.GetMember(member, BindingFlags.Public | BindingFlags.Instance);
        // No such member: keep the field out of the copy rather than risk storing its value.
        return matching.Length == 0 || matching.Any(NeverList.IsMarked);
    }

    /// <summary>Marks the field when the named member is on the never-store list.</summary>
    public static T From<T>(this T field, Type type, string member) where T : EditField
    {
        // The helper only ever sets the flag, never clears it. A field already marked by Never
        // stays marked.
        if (Holds(type, member)) { field.NeverOffline = true; }
        return field;
    }

    public static T Never<T>(this T field) where T : EditField
    {
        field.NeverOffline = true;
        return field;
    }
}

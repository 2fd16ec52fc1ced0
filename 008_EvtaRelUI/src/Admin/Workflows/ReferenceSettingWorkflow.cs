/*
 * Edits one setting column on a single reference value in one step, then sends it to the server.
 * The constructor seeds Picked from the value's current setting, and the view changes it through
 * SetPicked, which calls Notify. PickError validates the trimmed pick, and CanNext depends on that
 * check. Colour settings must be one of the setting's choices and may be shared between values;
 * other settings are limited by length and must be unique across the list, ignoring case.
 * FinishAsync sends the trimmed pick and calls Done with the value's id only when the server
 * returns a detail.
 */
using Raldalio.Application.DTOs.Admin;
using Raldalio.Client;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// A setting changes what every record that holds the value says, so it reads
/// as one — even at one step. Pick, see which records that reaches, confirm.
/// </summary>
public sealed class ReferenceSettingWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly ReferenceListDto _list;
    private readonly ReferenceSettingDto _setting;
    private readonly ReferenceValue _value;
    private readonly IReadOnlyList<ReferenceValue> _all;

    public ReferenceSettingWorkflow(
        IRaldalioApiClient api, ReferenceListDto list, ReferenceSettingDto setting,
        ReferenceValue value, IReadOnlyList<ReferenceValue> all)
    {
        _api = api; _list = list; _setting = setting; _value = value; _all = all;
        // Picked starts at the current setting, or empty when there is none, so IsDirty begins
        // false and an untouched workflow has nothing to discard.
        Picked = Now ?? string.Empty;
        Subtitle = $"{list.Name} · {value.Name} · {Word(Now) ?? "none set"}.";
    }

    public override string Title => "Change the " + Label + " of " + _value.Name;

    public override IReadOnlyList<string> StepNames => new[] { _setting.Label };
    public override string FinishLabel => "Change the " + Label;

    public override string Rule =>
        IsColour
            ? $"One of the roster's {_setting.Choices.Count} colours. The name is written on every card, so two values may share one."
            : $"Up to {_setting.MaxLength} characters, and no two values on {_list.Name} share one.";

    public bool IsColour => _setting.Kind == "Colour";
    public string ValueName                  => _value.Name;
    public string Hint                       => _setting.Hint;
    public string FieldLabel                 => _setting.Label;
    public int MaxLength                     => _setting.MaxLength;
    public IReadOnlyList<string> Choices     => _setting.Choices;
    private string Label                     => _setting.Label.ToLowerInvariant();

    /// <summary>
    /// Null means the value has no setting in this column, and Picked and IsDirty treat that as
    /// empty text.
    /// </summary>
    public string? Now => _value.SettingOf(_setting.Column);

    public string? Word(string? value) => value is null ? null
        : IsColour ? KindPalette.Word(value) : value;

    public string Provenance => _value.UsageCount is { } n
        ? $"{_list.Name} · held by " + (n == 1 ? "1 record" : $"{n:N0} records")
        : _list.Name;

    public string Picked { get; private set; }
    public void SetPicked(string v) { Picked = v; Notify(); }

    /// <summary>
    /// Matches exactly, ignoring this value and any retired one, so it lists the live values that
    /// already share a pick, such as a shared colour.
    /// </summary>
    public IReadOnlyList<string> AlsoOn(string key) => _all
        .Where(v => v.Id != _value.Id && !v.IsRetired && v.SettingOf(_setting.Column) == key)
        .Select(v => v.Name).ToList();

    public string? PickError
    {
        get
        {
            // Every check runs on the trimmed text, which is also what FinishAsync sends, so
            // surrounding spaces never decide a result.
            var v = Picked.Trim();

            // Colours need an exact match in Choices and skip the uniqueness check below, because
            // two values may share a colour.
            if (IsColour)
                return _setting.Choices.Contains(v)
                    ? (v == Now ? "That is the colour it already has." : null)
                    : "Pick one of the colours.";

            if (v.Length == 0) return _setting.Label + " needs at least one character.";
            if (v.Length > _setting.MaxLength) return $"{_setting.Label} is at most {_setting.MaxLength} characters.";
            if (v == Now) return "That is the " + Label + " it already has.";

            // This check includes retired values and ignores case, so "ab" is refused when another
            // value already holds "AB".
            var taken = _all.FirstOrDefault(o => o.Id != _value.Id
                && string.Equals(o.SettingOf(_setting.Column), v, StringComparison.OrdinalIgnoreCase));
            return taken is null ? null
                : $"{v} is already {taken.Name}'s {Label}. Two values with one code could not be told apart.";
        }
    }

    public override bool CanNext => !IsBusy && PickError is null;
    /// <summary>
    /// Compares the trimmed pick, so typing only spaces around the current setting does not count
    /// as a change.
    /// </summary>
    public override bool IsDirty => Picked.Trim() != (Now ?? string.Empty);

    public override string DiscardLine => "Nothing has been changed. " + _value.Name + " is as it was.";

    public string WillLine => IsColour
        ? $"Every card of {_value.Name} on the roster takes {Word(Picked.Trim())} the next time the roster is read, on past days as well as future ones."
        : $"Wherever {_list.Name.ToLowerInvariant()} are written short, {_value.Name} reads {Picked.Trim()}, for every record that holds it, past ones included.";

    public string SameLine => "Nothing else about " + _value.Name + " changes. What it does, the line under its name, stays as it is.";

    protected override async Task FinishAsync()
    {
        ReferenceListDetailDto? detail = null;
        // When RunAsync reports false, the method stops here and leaves Failure alone.
        if (!await RunAsync(async () => detail
                = await _api.SetReferenceSettingAsync(_list.Key, _value.Id, _setting.Column,
                    new SetReferenceSettingRequest { Value = Picked.Trim() })))
            return;

        // A completed call that returns no detail is reported as a failure rather than completed.
        if (detail is null)
        {
            Failure = "The server accepted the request but returned nothing. Check the list before trying again.";
            Notify();
            return;
        }
        Done(_value.Id);
    }
}

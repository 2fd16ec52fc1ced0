using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace EvtaRel.UI.Profile.Onboarding;

/// <summary>
/// A single question on a first-run screen.
/// </summary>
/// <param name="Key">The key the value is stored under.</param>
/// <param name="Label">The text shown for the field.</param>
/// <param name="Options">For <see cref="OnboardingFieldKind.Choice"/> only: the value that is stored, and the label shown for it.</param>
/// <param name="Hint">Optional helper text under the control.</param>
public sealed record OnboardingField(
    string Key,
    string Label,
    OnboardingFieldKind Kind,
    IReadOnlyList<(string Value, string Label)>? Options = null,
    string? Hint = null);

/// <summary>
/// One first-run screen, described as data: what to ask, the values entered, and how to store them.
/// </summary>
public sealed class OnboardingForm
{
    public required string Title { get; init; }
    public string? Kicker { get; init; }
    public required IReadOnlyList<OnboardingField> Fields { get; init; }

    /// <summary>
    /// What comes back for each field. Missing keys read as empty.
    /// </summary>
    public required Dictionary<string, string> Values { get; init; }

    /// <summary>
    /// Called with the user's typing already applied to <see cref="Values"/>. The caller decides what is stored.
    /// </summary>
    public required Func<OnboardingForm, Task> Save { get; init; }

    /// <summary>The button's label.</summary>
    public string SaveLabel { get; init; } = "Save";

    /// <summary>
    /// Whether a given field should be shown right now.
    /// </summary>
    public Func<OnboardingForm, OnboardingField, bool>? Shows { get; init; } = null;

    /// <summary>
    /// Blank and whitespace-only values read as null, never as an empty string, and the rest comes
    /// back trimmed.
    /// </summary>
    public string? Text(string key)
        => Values.TryGetValue(key, out var v) && !string.IsNullOrWhiteSpace(v) ? v.Trim() : null;

    /// <summary>
    /// Only the exact "yyyy-MM-dd" shape parses, so "2024-1-5" gives null. The result has Kind
    /// Unspecified.
    /// </summary>
    public DateTime? Date(string key)
        => DateTime.TryParseExact(Text(key), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? d : null;

    /// <summary>
    /// Only the exact text "1" counts as ticked. This pairs with Flag, which writes "1" or null.
    /// </summary>
    public bool Tick(string key) => Text(key) == "1";

    /// <summary>
    /// Enum.TryParse also accepts numeric strings and comma lists, so "3" parses even when no
    /// member is 3. A blank value reads as null and falls back.
    /// </summary>
    public T Choice<T>(string key, T fallback) where T : struct, Enum
        => Enum.TryParse<T>(Text(key), out var v) ? v : fallback;

    public T? MaybeChoice<T>(string key) where T : struct, Enum
        => Enum.TryParse<T>(Text(key), out var v) ? v : null;

    /// <summary>A value read straight from a record's values, as <see cref="Text"/> reads the form's.</summary>
    public static string? Ask(IReadOnlyDictionary<string, string?> values, string key)
        => values.TryGetValue(key, out var v) && !string.IsNullOrWhiteSpace(v) ? v.Trim() : null;

    /// <summary>A tick read straight from a record's values: only "1", as Flag writes it.</summary>
    public static bool Tick(IReadOnlyDictionary<string, string?> values, string key) => Ask(values, key) == "1";

    public static string? Iso(DateTime? d) => d?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
    /// <summary>
    /// False yields null rather than "0", so an unticked box stores no text.
    /// </summary>
    public static string? Flag(bool b) => b ? "1" : null;

    /// <summary>Options for a choice field: every value except the listed ones, each given its label.</summary>
    public static IReadOnlyList<(string Value, string Label)> Options<T>(Func<T, string> word, params T[] skip) where T : struct, Enum
        => Enum.GetValues<T>().Where(v => !skip.Contains(v)).Select(v => (v.ToString(), word(v))).ToList();

    /// <summary>Everything the user can have changed, ordered by key, so two runs can be compared.</summary>
    public string Fingerprint()
        => string.Join('\u001F', Values.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv => $"{kv.Key}={kv.Value}"));
}

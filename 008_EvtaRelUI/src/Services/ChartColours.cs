using EvtaRel.UI.Components;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Services;

/// <summary>
/// The categorical palette in one place, with the reader's own colour per key saved under
/// one reading per assignment group.
/// </summary>
public sealed class ChartColours(GridViewStates views, PersonalPreferences prefs)
{
    public const string GmReading = "colours.gm";
    public const string SmReading = "colours.sm";
    public const string AdminReading = "colours.admin";

    private const string None = "-";

    public static readonly IReadOnlyList<ChartSwatch> Swatches =
    [
        new("1", "Blue"), new("2", "Green"), new("3", "Amber"), new("4", "Red"),
        new("5", "Brand"), new("6", "Grey"), new("7", "Purple"), new("8", "Teal"),
        new("9", "Sky"), new("a", "Lime"), new("b", "Gold"), new("c", "Orange"), new("d", "Pink"),
        new("e", "Plum"), new("f", "Indigo"), new("g", "Brown"),
    ];

    /// <summary>Key → reading + assignment code.</summary>
    private static readonly IReadOnlyDictionary<string, (string Reading, char Code)> Keys =
        new Dictionary<string, (string, char)>
        {
            // Codes need only be unique within one reading: 'd' is "due" in the GM reading and
            // "paid" in the admin reading.
            ["due"] = (GmReading, 'd'),
            ["overdue"] = (GmReading, 'o'),
            ["submitted"] = (GmReading, 's'),
            ["agree"] = (GmReading, 'a'),
            ["j"] = (SmReading, 'j'),
            ["n"] = (SmReading, 'n'),
            ["late"] = (SmReading, 'l'),
            ["soon"] = (SmReading, 'w'),
            ["fj"] = (SmReading, 'J'),
            ["fn"] = (SmReading, 'N'),
            ["ff"] = (SmReading, 'F'),
            ["pay"] = (AdminReading, 'p'),
            ["hold"] = (AdminReading, 'h'),
            ["paid"] = (AdminReading, 'd'),
        };

    private static readonly string[] Readings = [GmReading, SmReading, AdminReading];

    public event Action? Changed;

    /// <summary>Null where the reader has chosen nothing — the caller's default applies.</summary>
    public string? Chosen(string key) => Keys.TryGetValue(key, out var k)
        && Read(k.Reading).TryGetValue(k.Code, out var code) ? code : null;

    /// <summary>Whether any assignment anywhere overrides a caller's own default.</summary>
    public bool AnyChosen => Readings.Any(r => Read(r).Count > 0);

    /// <summary>A swatch's spelt-out name, or empty for an unknown code.</summary>
    public static string SwatchName(string code) => Swatches.FirstOrDefault(s => s.Code == code)?.Name ?? string.Empty;

    /// <summary>Null clears the reader's own choice. A code that is not a swatch is
    /// ignored.</summary>
    public Task SetAsync(string key, string? code)
    {
        if (!Keys.TryGetValue(key, out var k)) return Task.CompletedTask;
        // Rejects unknown codes here so Decode never has to drop them after saving.
        if (code is not null && Swatches.All(s => s.Code != code)) return Task.CompletedTask;
        // Read returns a fresh dictionary each time, so picks can be changed without touching the
        // stored value until saved.
        var picks = Read(k.Reading);
        if (code is null) picks.Remove(k.Code);
        else picks[k.Code] = code;
        return SaveAsync(k.Reading, picks);
    }

    /// <summary>Empties every group's colours back to their callers' defaults.</summary>
    public async Task ResetAllAsync()
    {
        // Only groups that hold picks are rewritten, so an untouched group causes no save or
        // Changed event.
        foreach (var reading in Readings.Where(r => Read(r).Count > 0))
        {
            await SaveAsync(reading, new Dictionary<char, string>());
        }
    }

    /// <summary>Saved first and broadcast after, even where the save fails.</summary>
    private async Task SaveAsync(string reading, Dictionary<char, string> picks)
    {
        // Encode orders by code, so the same picks always store as the same string.
        var value = Encode(picks);
        // Changed is raised in finally so listeners refresh even when the save throws; the
        // exception still reaches the caller.
        try { await prefs.SetReadingAsync(reading, value); }
        finally { Changed?.Invoke(); }
    }

    private Dictionary<char, string> Read(string reading) => Decode(views.Reading(reading));

    /// <summary>Reads a group's reading into its code-to-colour picks; codes that are not
    /// swatches are skipped.</summary>
    public static Dictionary<char, string> Decode(string? value)
    {
        var picks = new Dictionary<char, string>();
        // "-" is the stored form of an empty group, as written by Encode.
        if (string.IsNullOrEmpty(value) || value == None) return picks;
        // The value is pairs of characters, assignment code then swatch code; e.g. "d1o4" gives
        // d→1 and o→4. A trailing odd character is ignored.
        for (var i = 0; i + 1 < value.Length; i += 2)
        {
            // A swatch code is one character, so the second of each pair is the whole code.
            var code = value[i + 1].ToString();
            if (Swatches.Any(s => s.Code == code)) picks[value[i]] = code;
        }
        return picks;
    }

    /// <summary>None for an empty group rather than an empty value.</summary>
    public static string Encode(IReadOnlyDictionary<char, string> picks)
        => picks.Count == 0 ? None : string.Concat(picks.OrderBy(p => p.Key).Select(p => $"{p.Key}{p.Value}"));
}

/// <param name="Code">The single character the swatch saves as.</param>
public sealed record ChartSwatch(string Code, string Name);

namespace Raldalio.Core.Switches;

/// <summary>
/// A switch's key and the sentence that says what it does when on.
/// </summary>
public sealed record SwitchKey(string Key, string Says);

/// <summary>Which of the offline switches may be changed from the app's Settings.</summary>
public static class OfflineSwitchSettings
{
    /// <summary>The switches the app's Settings may change.</summary>
    public static IReadOnlyList<SwitchKey> ChangeableFromApp { get; } =
    [
        OfflineSwitches.Mode,
        ReplaySwitches.NoteReceipts,
        OfflineSwitches.Enabled,
        OfflineCopySwitches.Copy,
        OfflineCopySwitches.Phone,
        ReplaySwitches.JournalReplay,
    ];

    /// <summary>The keys the app shows a person, in the order it shows them.</summary>
    public static IReadOnlyList<SwitchKey> Shown { get; } =
    [
        OfflineSwitches.Mode,
        ReplaySwitches.NoteReceipts,
        OfflineSwitches.Enabled,
        .. OfflineCopySwitches.All,
        OfflineCopySwitches.Phone,
        ReplaySwitches.JournalReplay,
    ];

    /// <summary>Whether a key may be changed from the app.</summary>
    public static bool IsChangeable(string? key) =>
        !string.IsNullOrEmpty(key) &&
        ChangeableFromApp.Any(s => string.Equals(s.Key, key, StringComparison.Ordinal));

    /// <summary>The definition for a key the app may change, or null.</summary>
    public static SwitchKey? Changeable(string? key) =>
        ChangeableFromApp.FirstOrDefault(s => key is not null && string.Equals(s.Key, key, StringComparison.Ordinal));

    /// <summary>Whether offline mode is what a computer gets: the switch is on and the key is held.</summary>
    public static bool ModeIsOn(bool switchOn, bool holdsKey) => switchOn && holdsKey;
}

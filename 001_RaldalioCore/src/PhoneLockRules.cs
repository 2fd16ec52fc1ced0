namespace Raldalio.Core;

/// <summary>
/// When a phone locks on idle. The choices are the shared screen-lock wheel (<see cref="ScreenLockRules"/>),
/// kept in one place so the server's clamp and the phone cannot drift apart.
/// </summary>
public static class PhoneLockRules
{
    /// <summary>Five minutes — the value for an account with none stored, or an unknown one.</summary>
    public const int SeedMinutes = 5;

    /// <summary>"Never".</summary>
    public const int Never = 0;

    /// <summary>The choices, in the order they are shown.</summary>
    public static IReadOnlyList<int> Choices => ScreenLockRules.Choices;

    /// <summary>The stored value when it is one of the choices, otherwise the seed.</summary>
    public static int Minutes(int? stored) => stored is { } v && ScreenLockRules.Choices.Contains(v) ? v : SeedMinutes;

    /// <summary>The words for a number of minutes, the same as the screen-lock page uses.</summary>
    public static string Label(int minutes) => ScreenLockRules.Label(minutes);
}

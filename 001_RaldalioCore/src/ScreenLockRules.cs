namespace Raldalio.Core;

// After how long a signed-in computer locks itself.
// The choices, the value to use when a setting holds a number that is not one of them, and the
// wording the profile page shows - here, so the page that sets it and the session that applies
// it cannot drift apart. Never is the choice 0.
public static class ScreenLockRules
{
    /// <summary>
    /// Order is the order the profile page lists them, with Never last; Minutes accepts only these
    /// six, so a stored 20 falls back to SeedMinutes.
    /// </summary>
    public static readonly IReadOnlyList<int> Choices = [5, 10, 15, 30, 60, 0];

    /// <summary>
    /// A stored null or a number outside Choices reads as this, so 7 gives 15.
    /// </summary>
    public const int SeedMinutes = 15;   // what a fresh database holds; 0 is also a legal value
    public const int Never = 0;          // the lock is off: nothing counts the idle time in

    // The value in force: what the tenant stored, or the seed where it stored none or no choice.
    public static int Minutes(int? stored) => stored is { } minutes && Choices.Contains(minutes) ? minutes : SeedMinutes;

    // What the profile page writes beside each number, so the field reads as a sentence.
    public static string Label(int minutes) => minutes switch
    {
        0 => "Never",
        60 => "1 hour",
        _ => $"{minutes} minutes",
    };
}

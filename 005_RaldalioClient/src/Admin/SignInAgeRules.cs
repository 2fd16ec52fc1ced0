namespace Raldalio.Client.Admin;

/// <summary>
/// Whether a person's own account has stopped being signed into, and at what point that
/// stops being worth saying.
/// </summary>
public static class SignInAgeRules
{
    /// <summary>Thirty days, or more, since the last desktop sign-in — a figure worth a glance.</summary>
    public const int StaleDays = 30;

    /// <summary>Ninety days, or more, since the last desktop sign-in — lapsed.</summary>
    public const int LapsedDays = 90;

    /// <summary>
    /// <c>"bad"</c> when sign-in is wanted but the person has never signed in or last did so
    /// ninety days or more before <paramref name="today"/>, <c>"warn"</c> at thirty and above
    /// that, and <c>null</c> when there is nothing to flag.
    /// </summary>
    public static string? Tone(DateTime? lastDesktop, bool desktopOn, bool accountSetUp, bool terminated, DateTime today)
    {
        // Nothing is flagged for a terminated person, one with desktop sign-in off, or one with no
        // account set up.
        if (terminated || !desktopOn || !accountSetUp) return null;

        // A missing value and DateTime.MinValue both count as never signed in.
        if (lastDesktop is not { } at || at == DateTime.MinValue) return "bad";

        // Compares dates only, so the time of day never moves a day across a boundary; a sign-in
        // 29 days back stays unflagged.
        var days = (today.Date - at.Date).TotalDays;
        // Checked before StaleDays, because anything at 90 or more also passes the 30-day test.
        if (days >= LapsedDays) return "bad";
        if (days >= StaleDays) return "warn";
        return null;
    }

    /// <summary>
    /// The words beside a flag, so it is never shown as bare colour.
    /// </summary>
    public static string? Words(string? tone) => tone switch
    {
        "warn" => $"No desktop sign-in for {StaleDays} days or more",
        "bad" => $"No desktop sign-in for {LapsedDays} days or more, or never",
        _ => null,
    };
}

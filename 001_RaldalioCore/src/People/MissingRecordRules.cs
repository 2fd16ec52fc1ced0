namespace Raldalio.Core.People;

/// <summary>
/// Which of a person's records is not where Raldalio needs it, and at what stage the
/// answer changes. Companion to <see cref="RecordDatesRules"/>, which decides what a
/// date once there already means.
/// </summary>
/// <remarks>
/// Whether an expiry counts at all, and how near is near, are NOT settled (Always
/// visible and Agreed 17/5/2026). Both are read from cookies by their
/// callers so that one switch makes a date count and one setting moves it. The numbers
/// held here are only what those cookies start from, which is why <see cref="SeedWindowDays"/>
/// carries the word <c>Seed</c> as <see cref="ComingUpRules"/> does.
/// </remarks>
public static class MissingRecordRules
{
    /// <summary>
    /// Whether a date that has not yet passed counts as not being where Raldalio needs
    /// it.
    /// </summary>
    public const bool SeedCountExpiry = true;

    /// <summary>101: "set by the supervisor, because the home is small and a weekly
    /// departures email would be noise most weeks".</summary>
    public const int SeedWindowDays = 14;

    /// <summary>
    /// This list also bounds Window. Any value outside it, including zero or a negative, becomes
    /// SeedWindowDays.
    /// </summary>
    public static readonly IReadOnlyList<int> WindowDays = new[] { 7, 14, 30, 60, 90 };

    /// <summary>
    /// Where a record stands on one of the three home pages, or nowhere at all if doing
    /// nothing about it is the right answer.
    /// </summary>
    /// <remarks>
    /// <paramref name="countExpiry"/> and <paramref name="windowDays"/> are passed in
    /// rather than read from the cookie so that the three pages and the one email cannot
    /// disagree about a switch that is now a button. Read them all through
    /// <see cref="Cookies"/>, once, outside any loop.
    /// </remarks>
    public static MissingState? StateOf(bool present, DateTime? expires, DateTime today, bool countExpiry, int windowDays)
    {
        // Absence wins over every other check, so a missing record is reported even when expiry is
        // switched off.
        if (!present) return MissingState.Missing;
        if (!countExpiry || expires is null) return null;

        var days = DaysLeft(expires.Value, today);
        // An expiry date of today gives 0 and counts as Expiring, not Expired. Expired starts the
        // day after.
        if (days < 0) return MissingState.Expired;
        // A date exactly at the window edge is still Expiring. With a 14-day window, 14 days left
        // shows and 15 does not.
        if (days > Window(windowDays)) return null;
        return MissingState.Expiring;
    }

    public static int DaysLeft(DateTime expires, DateTime today) => (expires.Date - today.Date).Days;

    /// <summary>
    /// A window the offered buttons do not hold is treated as the seed rather than shown a
    /// negative number — the seed is what decides how much ahead is shown, so what stands in when
    /// the cookie is unreadable is what the seed arranges for.
    /// </summary>
    public static int Window(int windowDays) => WindowDays.Contains(windowDays) ? windowDays : SeedWindowDays;

    public static string StateLine(MissingState state, int? daysLeft) => state switch
    {
        MissingState.Missing => "Missing",
        MissingState.Expired => "Expired",
        MissingState.Failed => "Failed",
        _ => daysLeft switch { 0 => "Expires today", 1 => "Expires in 1 day", int d => $"Expires in {d} days", _ => "Expiring" },
    };

    /// <summary>
    /// Missing and Failed never show a date, even if one was passed in.
    /// </summary>
    public static string DateLine(MissingState state, DateTime? expires)
        => expires is not { } at || state is MissingState.Missing or MissingState.Failed
            ? "Not recorded"
            : (state == MissingState.Expired ? "Expired " : "Expires ") + at.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>Most in need of doing something about first, and within a state the nearest of its dates first.</summary>
    public static int Urgency(MissingState state, int? daysLeft)
        => (int)(state == MissingState.Failed ? MissingState.Expired : state) * 10_000
         + (daysLeft + 1_000 ?? 0);

    public static string WindowLabel(int days) => $"{days} days ahead";
}

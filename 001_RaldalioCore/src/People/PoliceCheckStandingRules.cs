namespace Raldalio.Core.People;

using Raldalio.Core.Enums;

/// <summary>
/// Where a holder of the rostered position stands on their police check — the roll a
/// rota reads beside the staff on it. Kept in its own class rather than folded into
/// <see cref="PoliceCheckRules"/>, which is the status itself.
/// </summary>
public enum PoliceCheckStanding
{
    /// <summary>Checked and within the cycle. Not listed — nothing to act on.</summary>
    Current,

    /// <summary>Still good today but its renewal turn comes inside the rota's window.</summary>
    Expiring,

    /// <summary>
    /// The renewal is <b>overdue</b> — the status gone out of date, or left on Expired
    /// by hand.
    /// </summary>
    Expired,

    /// <summary>No check recorded, or one still pending.</summary>
    Missing,

    /// <summary>
    /// Not in All, so Parse never returns it and Word gives it an empty string.
    /// Nobody is -1, so default(PoliceCheckStanding) is 0, Current, not Nobody.
    /// </summary>
    Nobody = -1,
}

/// <summary>
/// Turns a stored status, check date and cycle into a rota standing, with the lines and date bounds
/// that go with it.
/// </summary>
public static class PoliceCheckStandingRules
{
    /// <summary>Every standing in roll order; the rota's CSV parse walks it.</summary>
    public static readonly IReadOnlyList<PoliceCheckStanding> All =
        [PoliceCheckStanding.Current, PoliceCheckStanding.Expiring, PoliceCheckStanding.Expired, PoliceCheckStanding.Missing];

    /// <summary>
    /// The list holding only Nobody, kept apart from All.
    /// </summary>
    public static readonly IReadOnlyList<PoliceCheckStanding> None = [PoliceCheckStanding.Nobody];

    /// <summary>How the four read on the wire and in the export.</summary>
    public static string Word(PoliceCheckStanding standing) => standing switch
    {
        PoliceCheckStanding.Current => "Current",
        PoliceCheckStanding.Expiring => "Expiring",
        PoliceCheckStanding.Expired => "Expired",
        PoliceCheckStanding.Missing => "Missing",
        _ => string.Empty,
    };

    /// <summary>
    /// Matching is case-blind and ignores surrounding spaces; a null, blank or unknown word gives
    /// null rather than a default standing.
    /// </summary>
    public static PoliceCheckStanding? Parse(string? value) =>
        All.Cast<PoliceCheckStanding?>().FirstOrDefault(s => string.Equals(Word(s!.Value), value?.Trim(), StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Where a person stands. No check, or a pending one, is Missing. A Current or
    /// Expired check is read off its date: past the turn it is Expired, lapsing in the
    /// coming window Expiring, otherwise Current. <c>null</c> for any other status.
    /// </summary>
    public static PoliceCheckStanding? Of(PoliceCheckStatus? stored, DateTime? checkedOn, int years, DateTime today, int windowDays)
    {
        // Checked before the status test below, so a missing or pending check is listed rather
        // than dropped as null.
        if (stored is null or PoliceCheckStatus.Pending)
            return PoliceCheckStanding.Missing;
        // Failed and any other status have no standing, so the caller leaves them off the roll.
        if (stored is not (PoliceCheckStatus.Current or PoliceCheckStatus.Expired))
            return null;
        var expires = PoliceCheckRules.Expires(stored, checkedOn, years);
        // A check stored as Expired but still inside its turn is not caught here and reads by its
        // date below, as Current or Expiring.
        if (PoliceCheckRules.StatusOn(stored, expires, today) == PoliceCheckStatus.Expired)
            return PoliceCheckStanding.Expired;
        // Counted against the window as cleaned by MissingRecordRules; a check with no usable date
        // has no turn and stays Current.
        return expires is { } turn && MissingRecordRules.DaysLeft(turn, today) <= MissingRecordRules.Window(windowDays)
            ? PoliceCheckStanding.Expiring
            : PoliceCheckStanding.Current;
    }

    /// <summary>
    /// The expiry line's date. A check stored as Expired shows it only once the turn is
    /// behind the day; any other check with a turn shows it.
    /// </summary>
    public static DateTime? ExpiryShown(PoliceCheckStatus? stored, DateTime? checkedOn, int years, DateTime today)
    {
        // Expires already returns null for a status without a turn or a date in 1900 or earlier.
        var expires = PoliceCheckRules.Expires(stored, checkedOn, years);
        // A check set to Expired by hand before its turn shows no date, so the line does not name
        // a future day as the day it ran out.
        return expires is not { } turn || (stored == PoliceCheckStatus.Expired && turn.Date >= today.Date) ? null : turn;
    }

    /// <summary>
    /// The two bounds of the analytics' check standing: the earliest check date still
    /// valid today, and the earliest one still valid the day after the window. The
    /// exact <see cref="Of"/> runs after.
    /// </summary>
    public static (DateTime ExpiredBefore, DateTime ExpiresFrom) CheckedOnCutoffs(DateTime today, int years, int windowDays) => (
        CheckedOnFrom(today.Date, years),
        CheckedOnFrom(today.Date.AddDays(MissingRecordRules.Window(windowDays) + 1), years));

    /// <summary>
    /// The earliest check date that can still be valid on <paramref name="day"/>: the
    /// check <c>years</c> years back, walked down one day while the one before it has
    /// not yet expired, and forward while the turn has not come — 29 February in
    /// particular lands on whichever side of it the turn does.
    /// </summary>
    public static DateTime CheckedOnFrom(DateTime day, int years)
    {
        // Unknown cycles fall back to the seed count, the same way Expires does, so both bounds
        // agree with the per-person reading.
        var count = PoliceCheckRules.Years(years);
        // With a three-year cycle and day 1 Mar 2025, this starts at 1 Mar 2022, whose turn is
        // exactly that day, so it is still valid.
        var date = day.Date.AddYears(-count);
        while (date.AddDays(-1).AddYears(count) >= day.Date) date = date.AddDays(-1);
        while (date.AddYears(count) < day.Date) date = date.AddDays(1);
        // Afterwards date.AddYears(count) is on or after day and the date before it turns before
        // day, so the result is the exact boundary even across 29 February.
        return date;
    }

    /// <summary>
    /// The date line under the standing — <c>null</c> for a missing check.
    /// </summary>
    public static string? DateLine(PoliceCheckStanding standing, DateTime? expires) => standing switch
    {
        PoliceCheckStanding.Expired => expires is { } ran ? "Expired " + Day(ran) : "No expiry date recorded",
        PoliceCheckStanding.Missing => null,
        _ => expires is { } turn ? "Expires " + Day(turn) : "No check date recorded",
    };

    /// <summary>
    /// Same format and culture as PoliceCheckRules, so the two lines show dates alike.
    /// </summary>
    private static string Day(DateTime day) => day.ToString("d MMM yyyy", NzCulture.Nz);

    /// <summary>The earliest day a check date counts as recorded.</summary>
    public static readonly DateTime FirstRealDay = new(1901, 1, 1);
}

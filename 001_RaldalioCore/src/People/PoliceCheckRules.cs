namespace Raldalio.Core.People;

using Raldalio.Core.Enums;

/// <summary>
/// How long a police check runs before someone has to get a new one, and what the
/// record should read.
///
/// The turn is a count of years — the cycle configured for the organisation — and the
/// due date lands on the same day that many years on.
///
/// This is when the next check is <i>due</i>. Nothing here writes a stored "Expired" —
/// the status is told from the date when somebody asks.
/// </summary>
public static class PoliceCheckRules
{
    /// <summary>
    /// The cycle every new organisation is seeded with, and the one used for any count
    /// not in <see cref="AllYears"/>.
    /// </summary>
    public const int SeedYears = 3;

    /// <summary>The cycles the registry offers, as a whole number of years.</summary>
    public static readonly IReadOnlyList<int> AllYears = [1, 2, 3, 4, 5];

    /// <summary>
    /// Years between checks, made safe to trust: any count the picker does not offer is
    /// the default, so a stored <c>0</c> cannot say that checks never expire, and a
    /// <c>50</c> cannot quietly mean every check is good for fifty years.
    /// </summary>
    public static int Years(int years) => AllYears.Contains(years) ? years : SeedYears;

    /// <summary>
    /// When the check is due for renewal: the day it was done, that many years on.
    ///
    /// Only a <b>Current</b> or <b>Expired</b> check has a turn; any other status has
    /// no date. A check with no date recorded has no year to run from either.
    ///
    /// <c>null</c> when it has no date to work from.
    /// </summary>
    public static DateTime? Expires(PoliceCheckStatus? status, DateTime? checkedOn, int years)
    {
        // A date in 1900 or earlier counts as none recorded, so a default or placeholder year
        // never produces a due date in the distant past.
        if (status is not (PoliceCheckStatus.Current or PoliceCheckStatus.Expired) || checkedOn is not { } day || day.Year <= 1900)
            return null;
        // The time of day is dropped first, so the due date is a calendar day; AddYears moves 29
        // February to 28 February in a year without one.
        return day.Date.AddYears(Years(years));
    }

    /// <summary>
    /// What the status reads as <b>on this day</b>: <c>Current</c> turns Expired once
    /// the turn is behind the day, every other stage is as stored.
    /// </summary>
    public static PoliceCheckStatus? StatusOn(PoliceCheckStatus? stored, DateTime? expires, DateTime today) =>
        stored == PoliceCheckStatus.Current && expires is { } turn && turn.Date < today.Date
            ? PoliceCheckStatus.Expired
            : stored;

    /// <summary>The count as the picker words it: <c>1 year</c>, <c>2 years</c>.</summary>
    public static string YearsLabel(int years) => years == 1 ? "1 year" : $"{years} years";

    /// <summary>
    /// The one-line reading the record carries — <c>null</c> for nobody checked at all
    /// or a pending check.
    /// </summary>
    public static string? Line(PoliceCheckStatus? stored, DateTime? checkedOn, int years, DateTime today)
    {
        // A pending check, or none at all, has no line; every other status gets one below.
        if (stored is null or PoliceCheckStatus.Pending)
            return null;
        // Expires gives null for Failed, so a failed check falls through to the last arm and shows
        // its completion day.
        var expires = Expires(stored, checkedOn, years);
        // Value cannot throw here: stored is not null past the guard, and StatusOn only returns
        // stored or Expired.
        return StatusOn(stored, expires, today).Value switch
        {
            // The current reading carries its expiry; a lapsed one the day it ran out;
            // the others their completion day.
            PoliceCheckStatus.Current => expires is { } turn ? $"Valid · until {Day(turn)}" : Word(stored.Value),
            PoliceCheckStatus.Expired when expires is { } ranOut && ranOut.Date < today.Date => $"Expired · since {Day(ranOut)}",
            var status =>
                $"{Word(status)}{(checkedOn is { } cleared && cleared.Year > 1900 ? " · " + Day(cleared) : string.Empty)}",
        };
    }

    /// <summary>The status's own word.</summary>
    private static string Word(PoliceCheckStatus status) => status switch
    {
        PoliceCheckStatus.Current => "Valid",
        PoliceCheckStatus.Expired => "Expired",
        PoliceCheckStatus.Pending => "Pending",
        PoliceCheckStatus.Failed => "Failed",
        _ => status.ToString(),
    };

    /// <summary>
    /// Dates read day first with a short month, in the New Zealand culture, whatever the server's
    /// own culture is.
    /// </summary>
    private static string Day(DateTime day) => day.ToString("d MMM yyyy", NzCulture.Nz);
}

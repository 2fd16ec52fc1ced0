using Raldalio.Core.Time;

namespace Raldalio.Core.Services;

/// <summary>
/// The rules behind the expiry of service authorisations: the window the dashboard warns inside, and when a person's
/// authorisations ran out.
/// </summary>
public static class ServiceExpiryRules
{
    /// <summary>
    /// Within this many days of its end date an authorisation is listed as expiring soon.
    /// </summary>
    public const int ExpiringWindowDays = 14;

    /// <summary>The window in words, as the dashboard says it.</summary>
    public const string ExpiringWindowWords = "14 days";

    /// <summary>
    /// Whether an authorisation with this many days left falls inside the window.
    /// </summary>
    public static bool IsExpiring(int? daysUntilExpiry) => daysUntilExpiry is >= 0 and <= ExpiringWindowDays;

    /// <summary>
    /// The day the last of a person's authorisations ended, or null when one of them still runs today or later, or there
    /// are none.
    /// </summary>
    public static DateTime? RanOutOn(IEnumerable<(DateTime Start, DateTime End)> authorisations, DateTime today)
    {
        DateTime? ranOutOn = null;
        foreach (var (_, end) in authorisations)
        {
            // Any authorisation still running today makes the whole answer null at once, whatever
            // the others' dates.
            if (end.Date >= today.Date) return null;
            if (ranOutOn is null || end.Date > ranOutOn.Value) ranOutOn = end.Date;
        }
        return ranOutOn;
    }

    /// <summary>How much is left of an authorisation, in words; null when there is no count of days.</summary>
    public static string? DaysLeftWords(int? days) => days switch
    {
        null => null,
        < 0 and int => "ended " + Days(-days!.Value) + " ago",
        0 => "ends today",
        _ => Days(days ?? 0) + " left"
    };

    private static string Days(int n) => n == 1 ? "1 day" : $"{n} days";
}

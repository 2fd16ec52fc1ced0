namespace Raldalio.Client.Appointments;

using System.Globalization;

// The key is what says what a row of away and unavailable is: an 'a' row is a client away,
// b7:20260810 is one recurring day off a pattern.
public static class AvailabilityKeys
{
    // Whether the key is a client's absence: 'a' followed by its id.
    public static bool IsAbsence(string key) => key is { Length: > 1 }
        && key[0] is 'a' && int.TryParse(key[1..], NumberStyles.None, CultureInfo.InvariantCulture, out _);

    // the pattern each row came from, for the rows keyed by one.
    //
    // A bare pattern key answers its own id, so the dragging and the editing can say what the row
    // is whether the date is still there to say it again.
    public static int? SeriesOf(string key)
    {
        // Anything not starting with 'b', and a bare "b", is no pattern key.
        if (key is not { Length: > 1 } || key[0] is not 'b') { return null; }
        // Without a colon the whole rest is the id, so "b7" and "b7:20260810" both answer 7.
        var sep = key.IndexOf(':');
        return int.TryParse(sep < 0 ? key[1..] : key[1..sep], NumberStyles.None,
            CultureInfo.InvariantCulture, out var seriesId) ? seriesId : null;
    }

    // The day a pattern key names after its colon, for the keys of one recurring day.
    public static DateTime? DateOf(string key)
    {
        // Only a key whose pattern id reads as a number can name a day.
        if (SeriesOf(key) is not int) { return null; }
        var sep = key.IndexOf(':');
        // The day must be exactly eight digits in year, month, day order, read the same in every
        // culture, e.g. ":20260810" gives 10 August 2026.
        return sep > 0 && DateTime.TryParseExact(key[(sep + 1)..], "yyyyMMdd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out var date) ? date : null;
    }

    // The request's own side of the same strings, so what is saved is what was shown
    public static string BlockDay(int seriesId, DateTime date) => "b" + seriesId.ToString(CultureInfo.InvariantCulture)
        + ":" + date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

    /// <summary>
    /// The bare pattern key, which SeriesOf reads back as the same id.
    /// </summary>
    public static string Series(int seriesId) => "b" + seriesId.ToString(CultureInfo.InvariantCulture);
}

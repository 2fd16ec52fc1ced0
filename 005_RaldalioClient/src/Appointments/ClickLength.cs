using System.Globalization;

namespace Raldalio.Client.Appointments;

/// <summary>
/// How long a new shift runs when it is made with one click on the roster: the lengths a person
/// may choose, how the choice is stored as a reading, and its words.
/// </summary>
public static class ClickLength
{
    /// <summary>The length a new shift gets until a person chooses another.</summary>
    public const int DefaultMinutes = 120;

    /// <summary>The lengths offered, in minutes.</summary>
    public static IReadOnlyList<int> Choices { get; } = [15, 30, 45, 60, 90, 120, 180, 240, 480];

    /// <summary>The minutes as a length.</summary>
    public static TimeSpan Of(int minutes) => TimeSpan.FromMinutes(Minutes(minutes));

    /// <summary>Any minutes brought to the nearest length offered.</summary>
    public static int Minutes(int minutes)
        => minutes <= 0 ? DefaultMinutes : Choices.OrderBy(c => Math.Abs(c - minutes)).ThenBy(c => c).First();

    /// <summary>A stored reading as minutes: the default when there is none or it is not a number.</summary>
    public static int Minutes(string? stored)
        => int.TryParse(stored, NumberStyles.Integer, CultureInfo.InvariantCulture, out var m) ? Minutes(m) : DefaultMinutes;

    /// <summary>The minutes as the reading stores them.</summary>
    public static string Stored(int minutes) => Minutes(minutes).ToString(CultureInfo.InvariantCulture);

    /// <summary>The length in words: "45 minutes", "2 hours", "1 h 30 min".</summary>
    public static string Name(int minutes)
    {
        var m = Minutes(minutes);
        return m < 60 ? $"{m} minutes"
            : m % 60 == 0 ? (m == 60 ? "1 hour" : $"{m / 60} hours")
            : $"{m / 60} h {m % 60} min";
    }

    /// <summary>A new supervision's length: an hour, or the click length when that is shorter.</summary>
    public static TimeSpan Supervision(TimeSpan clickLength)
        => clickLength > TimeSpan.Zero && clickLength < TimeSpan.FromHours(1) ? clickLength : TimeSpan.FromHours(1);
}

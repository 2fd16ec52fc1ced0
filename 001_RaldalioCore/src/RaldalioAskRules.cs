using System.Globalization;

namespace Raldalio.Core;

/// <summary>
/// The limit on what a person may ask Raldalio, and the line that warns them as they near it.
/// </summary>
public static class RaldalioAskRules
{
    /// <summary>The most characters an ask may hold.</summary>
    public const int Max = 4000;

    /// <summary>The room warning shows at this many characters left, not sooner.</summary>
    public const int RoomWarning = 500;

    /// <summary>The ceiling as people read it: 4000 as "4,000".</summary>
    private static string MaxText =>
        Max.ToString("N0", CultureInfo.InvariantCulture);

    /// <summary>The line under the box for an ask of this length, or null while there is room to spare.</summary>
    /// <remarks>
    /// Says "character", never "words": the box counts characters, and a person who reads the
    /// count as words decides wrongly about whether it is safe to send.
    /// </remarks>
    public static string? RoomLine(int length)
    {
        // A length over Max makes left negative, which falls through to the full line, not to
        // null.
        var left = Max - length;
        // Exactly 500 left shows the line: 3500 characters shows "500 characters left", while 3499
        // characters gives null.
        if (left > RoomWarning)
        {
            // Room to spare: the caller shows nothing under the box.
            return null;
        }
        // When left is 0 or below, the box is full. One left reads "1 character left" in the
        // singular; 1,200 left would read with a separator, though the warning never reaches that
        // high.
        return left > 0
            ? $"{left.ToString("N0", CultureInfo.InvariantCulture)} {(left == 1 ? "character" : "characters")} left. This box takes up to {MaxText}."
            : $"This box is full: it takes up to {MaxText} characters.";
    }

    /// <summary>True when the ask, trimmed, is longer than <see cref="Max"/>.</summary>
    public static bool TooLong(string? ask) => (ask ?? string.Empty).Trim().Length > Max;

    /// <summary>What stands in for the answer when <see cref="TooLong"/> holds.</summary>
    public static string TooLongMessage =>
        $"What you asked is longer than {MaxText} characters, so it was not sent to Raldalio. Shorten it.";
}

using System.Globalization;

namespace Raldalio.Client.Common;

/// <summary>
/// A date as a form's date field holds it, yyyy-MM-dd. A date still being typed is not complete,
/// and is not read.
/// </summary>
public static class FormDates
{
    /// <summary>Whether the text reads whole as a day.</summary>
    public static bool IsComplete(string? entered) =>
        entered is not null && DateTime.TryParseExact(entered.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture,
            DateTimeStyles.None, out _);

    /// <summary>The day a complete entry names; see <see cref="IsComplete"/>.</summary>
    public static DateTime Parse(string entered) =>
        DateTime.ParseExact(entered.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None);
}

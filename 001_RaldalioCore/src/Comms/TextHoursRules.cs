using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Comms;

/// <summary>
/// The hours a client is texted in, as two whole hours.
///
/// No window means any time. What someone may choose is a fixed set rather than
/// a range, because a free-text range is easy to put somewhere that does not read as
/// one.
/// </summary>
public static class TextHoursRules
{
    /// <summary>
    /// The first entry, "any time", is also what Parse falls back to. In every window, From is
    /// earlier than Until, and NextAllowed relies on that.
    /// </summary>
    public static readonly IReadOnlyList<(int? From, int? Until)> Choices =
    [
        (null, null), (8, 20), (9, 19), (9, 17),
    ];

    /// <summary>
    /// The pair must match exactly, so (8, null) is not a choice even though Label reads it as "At
    /// any time".
    /// </summary>
    public static bool IsChoice(int? from, int? until) => Choices.Contains((from, until));

    /// <summary>What a person is told.</summary>
    public static string Label(int? from, int? until) =>
        from is { } a && until is { } b ? $"Between {Hour(a)} and {Hour(b)}" : "At any time";

    /// <summary>The two numbers as one string, for a form to read back.</summary>
    public static string Key(int? from, int? until) =>
        from is { } a && until is { } b ? $"{a}-{b}" : "any";

    /// <summary>
    /// An unknown key returns the default tuple (null, null), which means any time.
    /// </summary>
    public static (int? From, int? Until) Parse(string key) =>
        Choices.FirstOrDefault(c => Key(c.From, c.Until) == key);

    /// <summary>Twelve-hour, the way somebody is asked the question.</summary>
    public static string Hour(int hour) => hour switch
    {
        0 => "12am",
        12 => "12pm",
        < 12 => $"{hour}am",
        _ => $"{hour - 12}pm",
    };

    /// <summary>
    /// The next moment a text may go, given the hours chosen.
    /// </summary>
    /// <param name="nzNow">
    /// NZ time, which is what decides this, not the local one.
    /// </param>
    /// <returns>
    /// <paramref name="nzNow"/> when there is no window or it is inside the hours;
    /// otherwise the start of the window today, or tomorrow when today's has passed.
    /// </returns>
    public static DateTime NextAllowed(DateTime nzNow, int? from, int? until)
    {
        if (from is not { } start || until is not { } end) return nzNow;

        // Until is exclusive. With 9 to 17, 16:59 is inside the window and 17:00 is not.
        if (nzNow.Hour >= start && nzNow.Hour < end) return nzNow;

        var today = nzNow.Date.AddHours(start);
        // Before the window, for example 07:30 with 8 to 20, the answer is 08:00 today. After it,
        // for example 21:00, the answer is 08:00 tomorrow.
        return nzNow < today ? today : today.AddDays(1);
    }
}

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// How a shift that stands in for a cancelled one is written about: the worker gave away a shift
/// already on their planner and this one was worked instead, so the pair is one time of work.
/// </summary>
public static class DrawerInstead
{
    /// <summary>
    /// The two answers and the footnote are fixed strings, so the pay and claim wording stays the
    /// same wherever the question is asked.
    /// </summary>
    public const string Yes = "Yes, link them";
    public const string No = "No, it is separate";
    public const string Foot = "Linking changes nothing about pay or claims. It tells the roster to show the cancelled shift inside this one.";

    /// <summary>
    /// What tied means to a worker read aloud.
    /// </summary>
    public static string Head(ApptInsteadDto i) =>
        i.WentThere
            ? $"{i.Title} {RosterView.Span(i.Start, i.End)}: {Lower(i.Words)}. Is this where {i.WorkerName} went next?"
            : $"Instead of a cancelled shift?";

    /// <summary>The cancelled shift as a phrase, for the other side of the sentence.</summary>
    public static string What(ApptInsteadDto i) =>
        i.Words + (i.Claimed ? " · paid and claimed" : " · paid, not claimed");

    /// <summary>
    /// The same question worded from the other end, saying whose the cancelled shift is.
    /// </summary>
    public static string? Question(ApptInsteadDto i) =>
        !i.WentThere
            ? $"{i.WorkerName} had {i.Title} {RosterView.Span(i.Start, i.End)} cancelled. Is this shift instead of it?"
            : null;

    /// <summary>A shift sent across from another client's block is already the other half, so it
    /// is offered already linked and the note says so.</summary>
    public static string Sent(ApptInsteadDto i) =>
        "Opened from Send to another client, so it is linked to " + Possessive(i.Title) + " cancelled shift.";

    /// <summary>
    /// Always appends "'s", so a name already ending in s reads as "James's".
    /// </summary>
    private static string Possessive(string name) =>
        name + "'s";

    /// <summary>
    /// Only the first character is lowered; an empty string comes back as it is rather than failing
    /// on s[0].
    /// </summary>
    private static string Lower(string s) => s.Length == 0 ? s : char.ToLowerInvariant(s[0]) + s[1..];
}

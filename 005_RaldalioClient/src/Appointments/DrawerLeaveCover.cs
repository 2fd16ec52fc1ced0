using System.Linq;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>
/// What the booking drawer says about a shift whose worker is away: what the leave covers, and
/// what the save does about it.
/// </summary>
public static class DrawerLeaveCover
{
    /// <summary>
    /// Splits on spaces and keeps the first word; a name of only spaces has no entries and comes
    /// back whole.
    /// </summary>
    private static string First(string name) =>
        name.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? name;

    /// <summary>
    /// Uses the roster's English culture so weekday and month names never follow the machine's
    /// locale.
    /// </summary>
    private static string Day(DateTime d) => d.ToString("ddd d MMM", RosterView.En);

    /// <summary>The eyebrow above the choice.</summary>
    public static string Eyebrow(ApptLeaveCoverDto cover) => "Cover " + First(cover.WorkerName) + "'s shift";

    /// <summary>Why there is a choice: who is away, and when the leave ends.</summary>
    public static string OnLeave(ApptLeaveCoverDto cover) =>
        First(cover.WorkerName) + " is on leave until " + Day(cover.LastDay);

    /// <summary>True when the worker has more than this one shift to cover.</summary>
    public static bool Asks(ApptLeaveCoverDto cover) => cover?.Shifts?.Count > 1;

    /// <summary>The choice to cover only this shift, naming its day.</summary>
    public static string OnlyThis(ApptLeaveCoverDto cover) => "Only this shift: " + Day(cover.Shifts[0].Date);

    /// <summary>The rest of the run, named by its weekday when the shifts are weekly.</summary>
    public static string Every(ApptLeaveCoverDto cover)
    {
        // Time of day is dropped so a run at 9:00 and one at 14:00 on the next week still sit
        // exactly 7 days apart.
        var days = cover.Shifts.Select(s => s.Date.Date).ToList();
        // Pairs each date with the next: 3, 10 and 17 Mar give gaps 7 and 7, so weekly. A single
        // date has no pairs and counts as weekly, so it reads "Every Monday". An empty list would
        // fail on days[0].
        var weekly = days.Zip(days.Skip(1), (a, b) => (b - a).Days).All(gap => gap == 7);
        return (weekly ? "Every " + days[0].ToString("dddd", RosterView.En)
                       : "Every shift of this repeat") + " while " + First(cover.WorkerName) + " is on leave";
    }

    /// <summary>The shifts the rest of the run takes in, so the choice is informed.</summary>
    public static string Count(ApptLeaveCoverDto cover) =>
        cover.Shifts.Count + (cover.Shifts.Count == 1 ? " shift: " : " shifts: ")
            + string.Join(", ", cover.Shifts.Select(s => s.Date.ToString("d MMM", RosterView.En)));

    /// <summary>When the shift falls back to them under the rest of the run.</summary>
    public static string After(ApptLeaveCoverDto cover) =>
        (cover.BackOn is { } d ? First(cover.WorkerName) + " is back on this shift from " + Day(d) + ". " : "")
            + "Nothing after the leave changes.";

    /// <summary>Shifts the save fills: those without a note against them.</summary>
    public static int Filled(ApptBookCheckDto? check) => check?.Covers.Count(c => c.Note == null) ?? 0;

    /// <summary>The save's button, which takes its name from what the save will do.</summary>
    public static string SaveWord(ApptBookCheckDto? check)
    {
        // Zero or one filled shift both read as a single cover, so a missing check never shows
        // "Cover 0 shifts".
        var n = Filled(check);
        return n <= 1 ? "Cover this shift" : "Cover " + n + " shifts";
    }

    /// <summary>A shift the save leaves open, with why.</summary>
    public static string StaysOpen(string why) => "Stays open: " + why.TrimEnd('.');
}

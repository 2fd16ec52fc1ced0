/*
 * Turns induction and week records into the card's short words and tone keys, as static functions
 * with no state. Current finds the open week, which State uses for its progress words. The tone
 * methods return keys such as "ok", "warn" and "bad" for the view to style.
 */
using Raldalio.Application.DTOs.Inductions;

namespace EvtaRel.UI.Profile.Induction;

/// <summary>
/// The card's plain language, decided where it can be tested rather than
/// in a view: whose turn it is and where they stand.
/// </summary>
public static class InductionCardWords
{
    /// <summary>
    /// Returns the first week whose State is "open", or null when no week is open.
    /// </summary>
    public static InductionWeekDto? Current(InductionDto i) =>
        i.Weeks.FirstOrDefault(w => w.State == "open");

    public static string State(InductionDto i)
    {
        if (i.StoppedAt != null) return "Stopped";
        if (i.CompletedAt != null) return i.Outcome ?? "Complete";
        var week = Current(i);
        // Example: week 3 open among 8 weeks gives "Week 3 of 8". A running induction with no open
        // week falls through to the waiting text.
        return week == null ? "Waiting for the next week" : $"Week {week.Number} of {i.Weeks.Count}";
    }

    /// <summary>
    /// Order matters: stopped beats completed, and completed beats an overdue week. A running
    /// induction is only "bad" when some week is overdue.
    /// </summary>
    public static string Tone(InductionDto i) =>
        i.StoppedAt != null ? "bad"
        : i.CompletedAt != null ? "ok"
        : i.Weeks.Any(w => w.Overdue) ? "bad" : "warn";

    /// <summary>The line under the state: the start, the named people, the manager.</summary>
    public static string Line(InductionDto i)
    {
        var parts = new List<string> { $"Started {i.StartsOn:d MMM yyyy}" };
        if (i.StartWords is { Length: > 0 } w) parts.Add(w);

        var named = string.Join(" · ", i.Named.Select(n => $"{n.Label} {n.Name}"));
        if (named.Length > 0) parts.Add(named);

        parts.Add($"Service manager {i.ManagerName}");
        // Parts are joined with " · ". An empty Named list gives an empty string, which is skipped
        // at 35, and any blank part is dropped here.
        return string.Join(" · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
    }

    /// <summary>A skill's plain word.</summary>
    public static string AreaWord(string state) => state switch
    {
        "demonstrated" => "Demonstrated",
        "more" => "More support",
        "awaiting" => "Awaiting",
        "later" => "Not open",
        _ => "Not in this week"
    };

    public static string? AreaTone(string state) => state switch
    {
        "demonstrated" => "ok",
        "more" => "warn",
        _ => null
    };

    public static string WeekTone(InductionWeekDto w) => w.State switch
    {
        "done" => "done",
        "open" when w.Overdue => "due",
        _ => "later"
    };

    /// <summary>
    /// Example: an open week that is not overdue, with no Step and with WaitingOn set, gives "Open
    /// · " followed by that name. Overdue replaces the step word.
    /// </summary>
    public static string WeekWords(InductionWeekDto w) => w.State switch
    {
        "done" => w.Outcome ?? "Reviewed",
        "stopped" => "Not opened",
        "open" when w.WaitingOn is { } who => (w.Overdue ? "Overdue" : w.Step ?? "Open") + " · " + who,
        "open" => "Open",
        _ => $"Opens {w.OpensOn:ddd d MMM}"
    };
}

/*
 * Turns editor-trail and feedback-open readings into the sentences, figures and notes of the
 * Editor trails tab. Each count line, row figure and field line takes a reading or row and returns
 * one string. Counts of one get singular wording, and a dash stands in wherever there is nothing
 * to divide by. Flow names are rebuilt from hyphenated keys using the ordered Prefixes table. The
 * long explanations are constants, and Note and FeedbackNote add the newest count's time when the
 * reading has one.
 */
using Raldalio.Application.DTOs.Management;

namespace EvtaRel.UI.Platform;

/// <summary>How the Editor trails tab is worded. A static class tests can reach.</summary>
public static class EditorTrailRules
{
    /// <summary>What a flow is, written back from the name the apps key their editors by.</summary>
    public static string FlowName(string? flow)
    {
        // Null, empty or whitespace keys get a fixed name. This also guarantees that words[0]
        // below exists.
        if (string.IsNullOrWhiteSpace(flow)) return "Unnamed editor";

        // For example, "form-new-claim" matches "form" plus the hyphen, and its length 14 exceeds
        // 5, giving "Form · new claim". A bare "form-" fails the length test and falls through to
        // the general case.
        foreach (var (prefix, label) in Prefixes)
            if (flow.StartsWith(prefix + "-", StringComparison.Ordinal) && flow.Length > prefix.Length + 1)
                return label + " · " + flow[(prefix.Length + 1)..].Replace('-', ' ');

        // With no known prefix, hyphens become spaces and only the first character is upper-cased:
        // "client-list" becomes "Client list".
        var words = flow.Replace('-', ' ');
        return char.ToUpperInvariant(words[0]) + words[1..];
    }

    public static string CountLine(EditorTrailReading reading, string app = "desktop")
    {
        // N0 adds group separators, so 1200 flows read "1,200 editors" in a culture that uses
        // commas.
        var editors = reading.Flows.Count == 1 ? "One editor" : $"{reading.Flows.Count:N0} editors";
        // The window and send wording come from the private helpers below. The scope suffix comes
        // from SpeedRules.AppScope for the app, which defaults to "desktop".
        return $"{editors}, {Window(reading.Days)}, from {Sends(reading.Batches)} · {SpeedRules.AppScope(app)}";
    }

    public static string CountLine(FeedbackOpenReading reading, string app = "desktop")
    {
        var screens = reading.Screens.Count == 1 ? "One screen" : $"{reading.Screens.Count:N0} screens";
        return $"{screens}, {Window(reading.Days)}, from {Sends(reading.Batches)} · {SpeedRules.AppScope(app)}";
    }

    /// <summary>A flow's three outcomes read as one figure, for the row.</summary>
    public static string SittingsLine(EditorFlowRow row)
    {
        var outcome = $"{row.Saved:N0} saved, {row.Abandoned:N0} closed without saving";
        // The opened-only part is appended only when it is above zero; saved and closed counts
        // always show.
        return row.OpenedOnly > 0 ? $"{outcome}, {row.OpenedOnly:N0} opened only" : outcome;
    }

    /// <summary>
    /// The count is only a guard: zero sittings give a dash instead of a misleading 0%. Otherwise
    /// the value rounds to a whole number, so 66.6 prints "67%".
    /// </summary>
    public static string Percent(double percent, int of) => of == 0 ? "—" : $"{percent:0}%";

    /// <summary>
    /// "0.#" keeps at most one decimal and drops a trailing zero: 3.0 prints "3" and 1.46 prints
    /// "1.5".
    /// </summary>
    public static string PerSitting(double rate, int sittings) => sittings == 0 ? "—" : $"{rate:0.#}";

    /// <summary>
    /// The first entry is treated as the top jump, so this depends on Jumps arriving most-first.
    /// </summary>
    public static string TopJump(EditorFlowRow row) =>
        row.Jumps.Count == 0 ? "none" : Jump(row.Jumps[0]);

    public static string Jump(EditorJumpRow jump) => $"{jump.From} back to {jump.To} {jump.Jumps:N0}";

    /// <summary>A flow row's figures as one line, for a screen reader to carry.</summary>
    public static string FlowLine(EditorFlowRow row) =>
        $"{(row.Sittings == 1 ? "1 sitting" : $"{row.Sittings:N0} sittings")} · {Percent(row.SavedPercent, row.Sittings)} saved · " +
        $"median {EditorTrailBands.Label(row.MedianBand)} · {Percent(row.StraightDownPercent, row.Sittings)} filled straight down";

    /// <summary>How often a field was come back to, in words.</summary>
    public static string ReturnsLine(EditorFieldRow field)
    {
        int n = field.ReturnVisits;
        // Zero and one get their own wording; larger counts print the number with separators.
        return n == 0 ? "never came back to" : n == 1 ? "came back to once" : $"came back to {n:N0} times";
    }

    /// <summary>
    /// A SavedSeen of zero means the field never appeared on a saved form, which avoids printing "0
    /// of 0 saves".
    /// </summary>
    public static string BlankLine(EditorFieldRow field) =>
        field.SavedSeen == 0 ? "not on a saved form" : $"{field.LeftBlank:N0} of {field.SavedSeen:N0} saves";

    /// <summary>
    /// Each field jumped back to is listed with its count, joined by middle dots, in the order the
    /// row holds them.
    /// </summary>
    public static string JumpedBack(EditorFieldRow field) =>
        field.JumpedBackTo.Count == 0
            ? "none"
            : string.Join(" · ", field.JumpedBackTo.Select(j => $"{j.To} {j.Jumps:N0}"));

    public const string FieldsNote =
        "Times in counts each time the keyboard went into a field, and came back to counts those after the first in a sitting. Time in it is the average for each time in, each stay cut at five minutes. Jumped back to names the fields above this one that people went back up to from it, the most first: a field often jumped back to from below may belong further down, or be easy to miss.";

    public const string NotReady =
        "The editor_trails table is not on this database yet. Run scripts/pending/editor-trails-01.sql; until then the apps keep their counts and sends them once it is there.";

    public const string FeedbackNotReady =
        "The feedback_opens table is not on this database yet. Run scripts/pending/editor-trails-01.sql; until then the apps keep their counts and sends them once it is there.";

    public const string EmptyTitle = "Nothing sent yet";

    public const string EmptyNote =
        "No computer has sent its editor trails in this window. They go with the screen loads, on sign-out, on closing and every four hours, so a window that began with the release that counts them may simply be waiting for the first sends.";

    public const string FeedbackEmptyNote =
        "No computer has sent where Send feedback was opened in this window. The counts go with the screen loads, on sign-out, on closing and every four hours.";

    public static string Note(EditorTrailReading reading)
    {
        var note =
            "A sitting is one time an editor was open with at least one field gone into; opened only is opened and closed with none. " +
            "Filled straight down is a sitting that never went back up to a field above the last one; a jump back up is each time it did, and a scroll reversal is the form scrolled one way and then back. " +
            "Fields are in the form's own order, named by their labels. Nothing anybody typed is counted: left blank is all that is known of a value. " +
            "Each computer counts these and sends them with its screen loads, so the newest are not here until their computer sends. Open an editor for its fields.";
        // When the reading carries a newest time, it is appended, formatted by ServerRules.Nz as
        // day, short month and 24-hour time. Otherwise the note stands alone.
        return reading.NewestUtc is { } when ? note + " The newest count here is from " + ServerRules.Nz(when, "d MMM HH:mm") + "." : note;
    }

    public static string FeedbackNote(FeedbackOpenReading reading)
    {
        var note = "Opened counts each time Send feedback was opened on the screen, from Help, the palette or Ctrl+Shift+F; sent counts a report sent from it. Each computer counts these and sends them with its screen loads, so the newest are not here until their computer sends.";
        return reading.NewestUtc is { } when ? note + " The newest count here is from " + ServerRules.Nz(when, "d MMM HH:mm") + "." : note;
    }

    /// <summary>
    /// One day reads "last day"; any other value reads "last N days".
    /// </summary>
    private static string Window(int days) => days == 1 ? "last day" : $"last {days} days";
    private static string Sends(int batches) => batches == 1 ? "one send" : $"{batches:N0} sends";

    /// <remarks>
    /// Checked in order and first match wins; every prefix is matched with the hyphen that follows it.
    /// </remarks>
    private static readonly (string Prefix, string Label)[] Prefixes =
    [
        ("profile", "Profile"),
        ("form", "Form"),
        ("feedback", "Send feedback"),
    ];
}

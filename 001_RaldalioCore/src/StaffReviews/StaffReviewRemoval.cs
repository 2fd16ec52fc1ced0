using Raldalio.Core.Time;

namespace Raldalio.Core.StaffReviews;

/// <summary>
/// The rules for taking a recorded review off a person's reviews: the reasons,
/// their refusals, and how the removal is worded.
/// </summary>
public static class StaffReviewRemoval
{
    /// <summary>
    /// Done outside Raldalio: the review is not withdrawn, only shown as having
    /// been done another way.
    /// </summary>
    public const string DoneAnotherWay = "done-another-way";

    /// <summary>Started by mistake: the review never happened.</summary>
    public const string StartedByMistake = "started-by-mistake";

    /// <summary>Any other reason, which asks for the words.</summary>
    public const string Other = "other";

    /// <summary>The most a reason may carry, the paper record's note limit.</summary>
    public const int NoteMax = 500;

    /// <summary>The reasons, in the order they are shown.</summary>
    public static readonly IReadOnlyList<(string Key, string Label, string Hint)> Reasons = new[]
    {
        (DoneAnotherWay, "Done another way", "Such as in the old system"),
        (StartedByMistake, "Started by mistake", "It should not have been started"),
        (Other, "Another reason", "Say why below"),
    };

    /// <summary>The words a reason key is recorded and shown with, <c>null</c> when the key is not one of the three.</summary>
    public static string? LabelOf(string key) => Reasons.FirstOrDefault(r => r.Key == key).Label;

    /// <summary>
    /// Why the reason and note cannot be taken, or <c>null</c> when they can.
    /// </summary>
    public static string? Refusal(string? reason, string? note)
    {
        // An unknown key is refused the same way as no reason.
        if (reason is null || LabelOf(reason) is null)
            return "Pick why the review is being removed.";
        var words = note?.Trim() ?? "";
        // Only Other requires words; the other two reasons may be taken with an empty note.
        if (reason == Other && words.Length == 0)
            return "Say why the review is being removed.";
        // The limit applies to every reason, counted after trimming.
        if (words.Length > NoteMax)
            return $"The reason can be up to {NoteMax} characters.";
        return null;
    }

    /// <summary>The confirm modal's line about what the removal does.</summary>
    /// <param name="typeKey">The form being taken off.</param>
    /// <param name="shortName">What the form is called.</param>
    /// <param name="first">The person's first name.</param>
    /// <param name="started">True when anything has been written on the form.</param>
    /// <param name="reason">
    /// The chosen reason, which decides what the line says for a final probation
    /// review: "done another way" confirms the probation, any other reason puts a
    /// new final probation review in its place.
    /// </param>
    public static string ConfirmBody(string? typeKey, string shortName, string first, bool started, string? reason = null)
    {
        var writing = started
            ? " What has been written is withdrawn and stays on the form's history."
            : "";
        // The first arm that matches wins, so done-another-way must come before the
        // any-known-reason arm. A null or unknown reason on a final review falls through to the
        // arm that explains both outcomes.
        var outcome = typeKey switch
        {
            // Taking a final probation review off moves the probation
            // decision, so the line says where it lands for each reason.
            "reviewfinal" when reason == DoneAnotherWay =>
                " " + first + "'s probation is recorded as confirmed, decided outside Raldalio, and their first annual review is due on the next anniversary of their start.",
            "reviewfinal" when LabelOf(reason) is not null =>
                " A new final probation review is due on the same date, so the probation decision is still made.",
            "reviewfinal" =>
                " What happens next depends on the reason: done another way records the probation as confirmed; any other reason puts a new final probation review in its place.",
            "appraisal" =>
                " " + first + "'s next annual review is due a year after this one.",
            _ => " The other probation reviews stay as they are.",
        };
        // The short name is lowered to sit mid-sentence.
        return $"The {shortName.ToLowerInvariant()} comes off {first}'s reviews and out of every list." + writing + outcome;
    }

    /// <summary>
    /// True when the removal should put back the review the recording displaced,
    /// because the person still has to have a final probation review decided.
    /// </summary>
    /// <remarks>
    /// After "done another way" there is nothing to put back: the decision has
    /// already been made.
    /// </remarks>
    public static bool PutsBack(string? typeKey, string? reason)
        => typeKey == "reviewfinal" && reason != DoneAnotherWay;

    /// <summary>How a removed review's words read, the reason first, then what was written about it.</summary>
    public static string Words(string? reason, string? note)
    {
        // An unknown or null reason is shown as "Removed" rather than left blank.
        var label = LabelOf(reason) ?? "Removed";
        var words = note?.Trim();
        // For Other the note stands alone, since its label would add nothing; for any reason, an
        // empty note leaves just the label.
        return string.IsNullOrEmpty(words) ? label : reason == Other ? words : label + ": " + words;
    }
}

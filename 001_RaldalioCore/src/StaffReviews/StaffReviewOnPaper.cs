using Raldalio.Core.Time;

namespace Raldalio.Core.StaffReviews;

/// <summary>
/// The rules for recording a staff review that happened outside the system: the
/// scanned copy of the form, the date it was done, and how the screen words it.
/// </summary>
public static class StaffReviewOnPaper
{
    /// <summary>The longest note a paper record carries.</summary>
    public const int NoteMax = 500;

    /// <summary>The entity type a copy is stored under, beside the reviews it belongs to.</summary>
    public const string DocumentEntityType = "StaffReview";

    /// <summary>
    /// The category a document carries while it is only the paper copy.
    /// </summary>
    public const string FileCategory = "paper-copy";

    /// <summary>
    /// The category a document wears when the record was imported from the old
    /// application rather than done on paper here.
    /// </summary>
    public const string ImportedFileCategory = "old-app-file";

    /// <summary>The most copies uploaded at once.</summary>
    public const int MaxFilesAtOnce = 10;

    /// <summary>The size of one upload, 50 megabytes.</summary>
    public const long MaxFileBytes = 50L * 1024 * 1024;
    /// <summary>
    /// Why the paper record cannot be recorded, or <c>null</c> when it can.
    /// </summary>
    /// <param name="completedOn">When the review was done.</param>
    /// <param name="startDate">When the person's employment began, nullable when unknown.</param>
    /// <param name="today">Today.</param>
    /// <param name="note">What the manager wrote about it.</param>
    public static string? Refusal(DateTime? completedOn, DateTime? startDate, DateTime today, string? note)
    {
        // A missing completion date is refused before any other rule is checked.
        if (completedOn is not DateTime date)
            return "Give the date it was completed.";

        // A review cannot be done after the day it is recorded.
        if (date.Date > today.Date)
            return "The date cannot be after today.";

        // Nobody is reviewed before they are in the job.
        if (startDate is DateTime start && date.Date < start.Date)
            return "The date is before their start date.";

        // Length is counted after trimming, so leading and trailing spaces do not count toward the
        // 500; a null note counts as empty.
        if ((note?.Trim() ?? "").Length > NoteMax)
            return $"The note can be up to {NoteMax} characters.";

        // A missing start date skips the start check rather than refusing the record.
        return null;
    }

    /// <summary>
    /// The state words a paper record reads as on the screen, the search and the
    /// history.
    /// </summary>
    /// <param name="completedOn">When the review was done, <c>CompletedAt</c>.</param>
    /// <returns>"Done on paper · 21 Dec", NZ date.</returns>
    public static string StateWords(DateTime completedOn)
        => "Done on paper · " + NzStamp.ToStamp(completedOn, "d MMM");

    /// <summary>
    /// The print-outs' line about a paper review, which both the probation form
    /// and the annual appraisal carry when the record is one done outside the
    /// system.
    /// </summary>
    /// <param name="completedOn">When it was done.</param>
    /// <param name="recordedByName">Who recorded it, or null when the reader has no name.</param>
    public static string SignedLine(DateTime completedOn, string? recordedByName)
    {
        // A blank or missing name leaves the recorded-by part off entirely instead of showing an
        // empty name.
        var who = string.IsNullOrWhiteSpace(recordedByName) ? "" : " · recorded by " + recordedByName.Trim();
        return "Done on paper, completed " + NzStamp.ToStamp(completedOn, "d MMM yyyy") + who;
    }

    /// <summary>
    /// Shortens a copy's name for the button that opens it.
    /// </summary>
    public static string CopyLabel(string name)
    {
        // Names of 28 characters or fewer are kept whole.
        if (name.Length <= 28) return name;
        // The extension is kept so the file type still shows once the name is cut.
        var extension = Path.GetExtension(name);
        // The stem takes what is left after the extension and the ellipsis:
        // "quarterly-review-scan-final.pdf" (31) keeps 23 characters, then "…", then ".pdf", 28 in
        // all. With a very long extension it still keeps at least 1 character, so the result can
        // run past 28.
        var stem = Math.Max(1, 28 - extension.Length - 1);
        // The stem is cut by character count, so the extension is shown whole whatever its length.
        return name[..stem] + "…" + extension;
    }

    /// <summary>
    /// The note written when a review is withdrawn because it was done on paper.
    /// </summary>
    public static string WithdrawalNote(DateTime completedOn)
        => "Review recorded as done on paper. Completed " + NzStamp.ToStamp(completedOn, "d MMM yyyy") + ".";

    /// <summary>
    /// How a paper record is named where the history and the due lines say the
    /// form's name.
    /// </summary>
    public static string HistoryWords(string? typeKey, DateTime completedOn)
    {
        // The form's short name leads the line, so the history reads the same way for every paper
        // type.
        var name = StaffReviewCadence.ShortName(typeKey);
        // The only paper form that confirms a probation, and the one that
        // must say so.
        var confirmed = typeKey == "reviewfinal"
            ? ", probation confirmed"
            : "";
        // Only reviewfinal gets the confirmed suffix; every other type ends at the date.
        return name + " done on paper, completed " + NzStamp.ToStamp(completedOn, "d MMM yyyy") + confirmed;
    }

    /// <summary>
    /// The confirm modal's line about what recording a paper review does,
    /// which names the outcome it has when the form has one.
    /// </summary>
    /// <param name="typeKey">The form recorded.</param>
    /// <param name="first">The person's first name.</param>
    /// <param name="started">True when anything has been written on the form.</param>
    public static string ConfirmLine(string? typeKey, string first, bool started)
    {
        // The withdrawal sentence appears only when something was written, so an untouched form
        // says nothing about history.
        var writing = started
            ? " What has been written on it here is withdrawn and stays on the form's history."
            : "";
        // Types with no outcome of their own, including null, fall to the last arm.
        var outcome = typeKey switch
        {
            // Confirming the probation means the next due review is the
            // annual one.
            "reviewfinal" =>
                " " + first + "'s probation is recorded as confirmed, decided on the paper review, and their first annual review is due on the next anniversary of their start.",
            "appraisal" =>
                " " + first + "'s next annual review is due a year after this one.",
            _ => " The other probation reviews stay as they are.",
        };
        return "It reads as done on the day it was completed, and leaves every list of reviews due." + writing + outcome;
    }
}

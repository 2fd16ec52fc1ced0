using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Helpers;

/// <summary>
/// The words a staff review's bar carries: the status line, the line under it, and what the viewer
/// may still do about the review.
/// </summary>
/// <remarks>
/// The words depend on who is viewing (the manager, the reviewer, or anyone else) and on the
/// review's stage.
/// </remarks>
public static class StaffReviewBarWords
{
    public const string NoManager = "None found";

    public sealed record Words(string? State, string? Next, Moves Moves);

    /// <summary>
    /// What the viewer may still do about the review.
    /// </summary>
    public enum Moves { None, Write, TakeBack, Sign, Decide }

    /// <summary>
    /// What the bar puts on the review and what may still be done about it, or null where
    /// the bar keeps its own words.
    /// </summary>
    public static Words? For(StaffReviewWorkflowDto f, string staffFirst, string? pickedReviewer = null, bool meetingEntered = false)
    {
        // An empty stage and a signed review keep the bar's own words.
        if (f.Stage is "" or "signed") return null;
        var staff = staffFirst;
        var manager = f.AuthorName ?? "the manager";
        var their = First(f.AuthorName);
        var reviewer = f.ReviewerName ?? "the reviewer";
        // A reviewer picked on the screen is named before the one saved on the review.
        var theirs = First(pickedReviewer ?? f.ReviewerName);
        var sent = On(f.SentAt, "sent ");
        var back = On(f.ReturnedAt);
        var approved = On(f.ApprovedAt);
        // Any viewer other than "manager" or "reviewer" gets the read only words, all with
        // Moves.None.
        return f.Viewer switch
        {
            "manager" => f.Stage switch
            {
                "draft" or "returned" => new(
                    f.Stage is "returned" ? $"Returned by {(f.ReturnedByName ?? reviewer)}{back}" : $"Draft{(f.SavedAt is { } sd ? " · saved " + Time(sd) : "")}",
                    f.NoReviewerReason ?? (f.Stage is "returned"
                        ? $"Make the changes, then send it back to {theirs}."
                        : $"Next {theirs} reviews it. Then you go over it with {staff} and you both sign."),
                    Moves.Write),
                "senior" => new(
                    $"With {reviewer} for review{sent}",
                    $"You can change it again if {First(reviewer)} returns it, or if you take it back.",
                    Moves.TakeBack),
                // until the meeting date is entered, the line asks for it
                "approved" => new(
                    $"Approved by {reviewer}{approved}",
                    meetingEntered
                        ? $"Go over it with {staff}. {staff} adds their comments, then you both sign."
                        : $"Go over it with {staff}. {staff} adds their comments, then you both sign. Enter the meeting date first.",
                    Moves.Sign),
                _ => null,
            },
            "reviewer" => f.Stage switch
            {
                "senior" when f.CanApprove => new($"Waiting on you · from {manager}{(f.SentAt is { } st ? ", " + Stamp(st) : "")}",
                    $"Approve it, or return it to {their} with what needs to change.",
                    Moves.Decide),
                "senior" => new("You can no longer approve this review", $"{their} can take it back and send it to another reviewer.", Moves.None),
                "returned" => new($"Returned to {their}{back}", f.Lapsed ? "" : $"It comes back to you when {their} sends it again.", Moves.None),
                "approved" => new($"Approved by you{approved}", $"{their} goes over it with {staff} next.", Moves.None),
                "draft" => new("Draft", f.Lapsed ? "" : $"{their} has not sent it to you yet.", Moves.None),
                _ => null,
            },
            _ => f.Stage switch
            {
                "draft" => new($"Draft · {manager} is writing it", "", Moves.None),
                "senior" => new($"With {reviewer}{sent}", "", Moves.None),
                "returned" => new($"Returned to {manager}{back}", "", Moves.None),
                "approved" => new($"Approved by {reviewer}{approved}", $"{their} and {staff} meet and sign next.", Moves.None),
                _ => null,
            },
        };
    }

    /// <summary>The steps of a staff review, in order, for its progress track.</summary>
    public static readonly IReadOnlyList<string> StepLabels = ["Write", "Senior review", "Meet and sign", "Signed"];

    /// <summary>A name's first name, or the word for no name at all.</summary>
    public static string First(string? name) => name?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "them";

    /// <summary>
    /// The invariant culture keeps month names in English whatever the device culture.
    /// </summary>
    public static string Short(DateTime d) => d.ToString("d MMM", System.Globalization.CultureInfo.InvariantCulture);

    public static string Stamp(DateTime d) => d.ToStamp("d MMM");

    /// <summary>
    /// With the invariant culture tt gives AM or PM, lowered here, as in 3:05pm.
    /// </summary>
    public static string Time(DateTime d) => d.ToString("h:mmtt", System.Globalization.CultureInfo.InvariantCulture).ToLowerInvariant();

    /// <summary>
    /// A missing date adds nothing; otherwise it reads like " · sent " followed by the stamp.
    /// </summary>
    private static string On(DateTime? at, string lead = "") => at is { } a ? " · " + lead + Stamp(a) : "";

    /// <summary>
    /// The progress track for a stage: steps before the current one are done, the current one is
    /// now (or returned), and the rest are next. A signed review has every step done.
    /// </summary>
    public static IReadOnlyList<Step> Steps(string? stage)
    {
        // Returned and any unknown stage sit at step 0, back at writing.
        var at = stage switch
        {
            "senior" => 1,
            "approved" => 2,
            "signed" => 3,
            _ => 0,
        };
        // For signed, at is 3 and every step is done, the last one marked current.
        var signed = stage is "signed";
        // A step before the current one is done and not current.
        return StepLabels.Select((label, i) => i < at || signed ? new Step(label, "done", "Done", i == at)
            : i == at ? new Step(label, "now", stage is "returned" ? "Returned" : "Now", true)
            : new Step(label, "next", "", false)).ToList();
    }

    public sealed record Step(string Label, string State, string Word, bool Current);
}

using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Plan;

/// <summary>
/// The rules for GM notes on an assessment, kept out of the page so they can be
/// tested alone.
/// </summary>
public static class PlanGmNotes
{
    // Notes are keyed, not positional, so inserting a domain later does not shift
    // which text sits against which section.
    public static string DomainKey(int lifeDomainId) => "dom|" + lifeDomainId;
    /// <summary>
    /// Each kind of key has its own prefix, so a section key can never collide with a domain id or
    /// a record key.
    /// </summary>
    public static string AboutKey(string sectionKey) => "about|" + sectionKey;
    public static string RecordKey(string objectiveOrRiskKey) => "rec|" + objectiveOrRiskKey;

    /// <summary>
    /// These strings are the review state values returned by StateOf.
    /// </summary>
    public const string None = "none";
    public const string Returned = "returned";
    public const string Reviewed = "reviewed";

    /// <summary>Where a notebook stands once a note lands on it.</summary>
    public static string StateOf(MyPlanAssessmentStatus status, DateTime? reviewedDate) => status switch
    {
        MyPlanAssessmentStatus.Submitted or MyPlanAssessmentStatus.Modified => Reviewed,
        MyPlanAssessmentStatus.Draft or MyPlanAssessmentStatus.Completed when reviewedDate is not null => Returned,
        _ => None,
    };

    /// <summary>
    /// What the notebook should hold once saved.
    ///
    /// Only an approver changes the notes: any other save keeps the stored notes
    /// as they are. An approver's save replaces them with the notes sent, and a
    /// note left blank is dropped.
    /// </summary>
    public static Dictionary<string, PlanAssessmentGmNoteDto> Merge(
        IReadOnlyDictionary<string, PlanAssessmentGmNoteDto>? stored,
        IReadOnlyDictionary<string, PlanAssessmentGmNoteDto>? incoming,
        bool approverWriting,
        string? authorName,
        DateTime now)
    {
        // This is a copy, so a non-approver gets back the stored notes without the caller's
        // dictionary being shared.
        var merged = stored?.ToDictionary(p => p.Key, p => p.Value)
                     ?? new Dictionary<string, PlanAssessmentGmNoteDto>();

        if (!approverWriting) return merged;

        // A note the approver leaves alone keeps the name and date it was saved
        // with - rewriting them on every save would stamp a note written days ago
        // as written just now.
        var applied = new Dictionary<string, PlanAssessmentGmNoteDto>();
        // A null incoming set from an approver clears every note, since only the notes that were
        // sent survive.
        foreach (var (key, note) in incoming ?? new Dictionary<string, PlanAssessmentGmNoteDto>())
        {
            var text = note?.Text?.Trim();
            if (string.IsNullOrEmpty(text) || string.IsNullOrWhiteSpace(key)) continue;

            // The text is trimmed before the comparison, so a note that only gains surrounding
            // spaces keeps its original author and date.
            applied[key] = merged.TryGetValue(key, out var saved) && saved.Text == text
                ? saved
                : new PlanAssessmentGmNoteDto { Text = text, AuthorName = authorName, WrittenAt = now };
        }

        // A stored key missing from the incoming set is dropped, so an approver removes a note by
        // leaving it out.
        return applied;
    }

}

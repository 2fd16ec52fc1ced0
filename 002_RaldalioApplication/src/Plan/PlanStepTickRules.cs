using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Plan;

/// <summary>
/// The rules for qualifying a progress step's tickbox and for marking a
/// ladder rung as reached.
/// </summary>
public static class PlanStepTickRules
{
    /// <summary>
    /// The longest note a tick may carry.
    /// </summary>
    public const int NoteMax = 1000;

    /// <summary>
    /// Whether a change of tick needs a note: unticking always does, and
    /// ticking does when no journal backs it.
    /// </summary>
    public static bool NeedsNote(bool ticked, int journalsBehind) => ticked || journalsBehind <= 0;

    /// <summary>
    /// How many of a shown step's journals are not reflected in the plan,
    /// for <see cref="NeedsNote"/>: one unless the step is known to have no
    /// journal awaiting approval.
    /// </summary>
    public static int JournalsBehind(PlanAssessmentMilestoneDto milestone)
        => milestone.AwaitingJournalApproval != false ? 1 : 0;

    /// <summary>How many of a rung's journals are not reflected in the plan, for <see cref="NeedsNote"/>.</summary>
    public static int JournalsBehind(PlanAssessmentMarkerDto rung) => rung.JournalCount;

    /// <summary>
    /// Whether a rung is reached: its first tick as the page holds it, or,
    /// with no ticks, whether any journal names it.
    /// </summary>
    public static bool Reached(PlanAssessmentMarkerDto rung)
        => rung.Ticks.Count > 0
            ? rung.Ticks[0].Ticked
            : rung.JournalCount > 0;

    /// <summary>
    /// Why this tick may not be saved this way, or <c>null</c> if it may be,
    /// naming the problem in present tense.
    /// </summary>
    public static string? Refusal(bool ticked, bool tick, int journalsBehind, string? note)
    {
        // A tick that changes nothing is refused before any note is checked.
        if (ticked == tick)
        {
            return tick
                ? "It is already ticked."
                : "It is not ticked.";
        }

        // Here ticked is the current state, so moving away from ticked always needs a note.
        var requiresNote = NeedsNote(ticked, journalsBehind);

        // A note only has to be present where nothing else already says why.
        if (requiresNote && string.IsNullOrWhiteSpace(note))
        {
            return tick
                ? "Nothing in the journals backs it. Say how you know it happened."
                : "Say why it is being unticked.";
        }

        // The note is measured untrimmed, unlike the routine limits, and a note with no content
        // passes when none is required.
        return note is { Length: > NoteMax }
            ? $"The note is {note.Length} characters. It can be {NoteMax} at most."
            : null;
    }
}

using Raldalio.Application.DTOs.Plan;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// The one read of "why a read-only item is read-only", shared by the
/// domain page and the walk.
/// </summary>
public static class RecordWhy
{
    public sealed record Line(string? Head, string Text);

    /// <summary>The detail column's why line.</summary>
    public static Line? For(AssessmentSession s, PlanAssessmentObjectiveDto o)
    {
        // The order matters: an end or hold pending at this review wins over the item's live ended
        // or held state.
        var peek = DomainVocab.Peek(s, o.Key);
        // An "end" on an item that has already ended falls through to the ended wording below.
        if (peek.Action == "end" && !DomainVocab.IsEnded(o))
            return new Line("Ending at this review · " + Outcome(peek.EndOutcome),
                Words(o.ClosingStatement) ?? "No closing statement yet.");
        if (peek.Action == "hold")
            return new Line("Going on hold at this review", Words(o.ClosingStatement));
        var head = DomainVocab.EndedWord(o);
        // With no LiveEndedOn date the head stands alone. The text is null when no closing
        // statement exists and the assessment does not read live reasons.
        if (head != null)
            return new Line(o.LiveEndedOn is { } d ? $"{head} · {AssessmentWords.Day(d)}" : head,
                Words(o.LiveClosingStatement)
                ?? (s.Assessment.ReadsLiveReasons ? "No closing statement was recorded." : null));
        if (DomainVocab.IsHeld(o)) return new Line("On hold", Words(o.LiveClosingStatement));
        return null;
    }

    /// <summary>The risk detail column's why line.</summary>
    public static Line? For(AssessmentSession s, PlanAssessmentRiskDto r)
    {
        // Only a pending resolve gives a risk a why line. Every other risk has none.
        if (DomainVocab.Peek(s, r.Key).Action != "resolve") return null;
        return new Line("Resolving at this review", Words(r.ResolvedReason) ?? "No closing notes yet.");
    }

    /// <summary>The label the outcome list gives a key.</summary>
    private static string Outcome(string key)
        => DomainVocab.Outcomes.FirstOrDefault(x => x.Key == key).Name ?? "outcome not chosen";

    /// <summary>
    /// Blank text turns into null so the callers' ?? fallbacks take over.
    /// </summary>
    private static string Words(string text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();
}

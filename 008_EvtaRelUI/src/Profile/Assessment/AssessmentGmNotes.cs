/*
 * Gathers the assessment's non-blank notes and pins each to the place it belongs, in display
 * order: the about-me sections, then each domain by sort order followed by that domain's
 * objectives and then its risks. A local Take helper looks each place's key up in the note map,
 * adds a match to the result and records the key in a shared set. A final pass gives any note left
 * unmatched a place at the review step.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;

namespace EvtaRel.UI.Profile.Assessment;

public sealed record GmNoteAt(string Key, string Where, string Short, AssessmentPlace Place, PlanAssessmentGmNoteDto Note)
{
    /// <summary>
    /// Null for every place outside the domain step, even if the place carries a domain id.
    /// </summary>
    public int? DomainId => Place.Step == AssessmentStep.Domain ? Place.DomainId : null;

    public bool IsAbout => Place.Step == AssessmentStep.About;

    // A note at a record opens onto that record.
    public bool IsRecord => Place.Part == DomainPart.Running;
}

/// <summary>
/// The notes the guidance worker has left on the assessment as it stands, each
/// set against the place it names.
/// </summary>
public static class AssessmentGmNotes
{
    public static IReadOnlyList<GmNoteAt> List(AssessmentSession s)
    {
        var notes = s.Assessment.Extras.GmNotes;
        if (notes.Count == 0) return [];

        // With notes present, nothing is shown when this session does not write notes and no
        // review has been started.
        if (!s.WritesGmNotes && s.Assessment.ReviewState == "none") return [];

        var result = new List<GmNoteAt>();
        var taken = new HashSet<string>();

        void Take(string key, string where, string @short, AssessmentPlace place)
        {
            // A blank note is neither listed nor marked taken, and the leftover pass also skips
            // blanks, so it never appears.
            if (!notes.TryGetValue(key, out var n) || string.IsNullOrWhiteSpace(n.Text)) return;
            // Marking the key keeps the leftover pass from listing the same note a second time at
            // the review.
            taken.Add(key);
            result.Add(new GmNoteAt(key, where, @short, place, n));
        }

        foreach (var c in AssessmentAboutMe.All)
            Take(PlanGmNotes.AboutKey(c.Key),
                 $"About me — {c.Label}", c.RailName,
                 new(AssessmentStep.About, c.Key, null, DomainPart.Overview, DomainPage.List, null, null));

        foreach (var domain in s.Assessment.Domains.OrderBy(d => d.SortOrder))
        {
            Take(PlanGmNotes.DomainKey(domain.LifeDomainId), domain.Name, domain.Name,
                 new(AssessmentStep.Domain, null, domain.LifeDomainId, DomainPart.Overview, DomainPage.List, null, null));

            foreach (var o in s.Assessment.Objectives.Where(o => o.LifeDomainId == domain.LifeDomainId))
            {
                // Every objective type other than Goal is labelled a support need and opens the
                // support-need page.
                var noun = o.ObjectiveType == Raldalio.Core.Enums.MyPlanObjectiveType.Goal ? "goal" : "support need";
                Take(PlanGmNotes.RecordKey(o.Key), RecordWhere(domain.Name, o.Statement, noun), RecordShort(o.Statement, noun),
                     new(AssessmentStep.Domain, null, domain.LifeDomainId, DomainPart.Running,
                         o.ObjectiveType == Raldalio.Core.Enums.MyPlanObjectiveType.Goal ? DomainPage.Goal : DomainPage.SupportNeed, o.Key, null));
            }

            foreach (var r in s.Assessment.Risks.Where(r => r.LifeDomainId == domain.LifeDomainId))
                Take(PlanGmNotes.RecordKey(r.Key), RecordWhere(domain.Name, r.Summary, "risk"), RecordShort(r.Summary, "risk"),
                     new(AssessmentStep.Domain, null, domain.LifeDomainId, DomainPart.Running, DomainPage.Risk, r.Key, null));
        }

        // One that names a section that has gone is placed at the review.
        foreach (var (key, n) in notes)
            if (!taken.Contains(key) && !string.IsNullOrWhiteSpace(n.Text))
                result.Add(new GmNoteAt(key, "Something no longer in this assessment", "No longer here",
                                        new(AssessmentStep.Review, null, null, DomainPart.Overview, DomainPage.List, null, null), n));

        return result;
    }

    // What a person sees it by — the name given to it, never its key.
    private static string RecordWhere(string domainName, string statement, string noun)
        => $"{domainName} — {Clip(statement, 60) ?? $"a {noun} with nothing written yet"}";

    // Small enough to sit in a rail without changing the rail's width.
    private static string RecordShort(string statement, string noun) => Clip(statement, 28) ?? $"a {noun}";

    private static string? Clip(string? text, int max)
    {
        var t = text?.Trim();
        if (string.IsNullOrEmpty(t)) return null;
        // With max 28, a 40-character statement keeps its first 27 characters, trailing spaces
        // trimmed, plus the ellipsis, so the result is at most 28 characters.
        return t.Length <= max ? t : t[..(max - 1)].TrimEnd() + "…";
    }
}

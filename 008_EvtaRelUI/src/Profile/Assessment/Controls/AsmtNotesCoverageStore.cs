using Raldalio.Application.DTOs.Plan;

namespace EvtaRel.UI.Profile.Assessment.Controls;

/// <summary>
/// What the notes were found to cover before this sitting.
///
/// A widget reads it when its part is drawn. Setting a result notifies the session, so the page redraws
/// against what is now known.
///
/// Kept against the session, not against a sheet, because a sheet is re-created every time its card is opened
/// while the sittings are not.
/// </summary>
public static class AsmtNotesCoverageStore
{
    /// <summary>
    /// Weak keys let a result live only as long as its session, so no entry needs removing when a
    /// session ends.
    /// </summary>
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<AssessmentSession, PlanNotesCoverageDto> Results = new();

    /// <summary>Everything found, or <see langword="null"/> when nothing has been stored for this session.</summary>
    public static PlanNotesCoverageDto For(AssessmentSession session) =>
        Results.TryGetValue(session, out var r) ? r : null;

    /// <summary>Put a result in the place the widgets look, and notify the session. One call, so the two never disagree.</summary>
    public static void Set(AssessmentSession session, PlanNotesCoverageDto result)
    {
        // The store is written before the notify, so anything redrawn on notification already sees
        // the new result.
        Results.AddOrUpdate(session, result);
        session.Notify();
    }

    /// <summary>The coverage row for one life domain, or <see langword="null"/> if there is none.</summary>
    public static PlanNotesCoverageRowDto Domain(AssessmentSession session, int? lifeDomainId)
    {
        // A missing domain id finds no row rather than matching a row whose id is null.
        if (lifeDomainId is not int id) return null;
        var result = For(session);
        return result?.Rows.FirstOrDefault(r => r.Kind == "domain" && r.LifeDomainId == id);
    }

    /// <summary>The coverage row for one section of About me.</summary>
    public static PlanNotesCoverageRowDto Section(AssessmentSession session, string sectionKey)
    {
        var result = For(session);
        return result?.Rows.FirstOrDefault(r => r.Kind == "about-me" && r.SectionKey == sectionKey);
    }

    /// <summary>The sections of About me the notes gave an answer. Empty when the notes covered none.</summary>
    public static IReadOnlyList<PlanNotesCoverageRowDto> SpokenSections(AssessmentSession session)
    {
        var result = For(session);
        // Only about-me rows with a source count as spoken; rows present without a source are left
        // out.
        return result == null ? [] : result.Rows.Where(r => r.Kind == "about-me" && r.Source != null).ToList();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core.Enums;
using EvtaRel.UI.Profile.Assessment.Controls;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// The domain page's running column — Goals, Support needs and Risks in one.
/// The three moved down the page as one column, so
/// they reflow together as the other column grows.
///
/// The heads carry the "+ Add" controls. Notes carry no +: they fill on their
/// own from the conversation, and populating one is the Organize step's job,
/// never a placed note's.
/// </summary>
public partial class DomainRunning : ComponentBase
{
    private bool _showEndedGoals;
    private bool _showEndedNeeds;

    /// <summary>The conversation speaks to this domain — read-only here;
    /// populating it is the Organize step's job.</summary>
    private PlanNotesCoverageRowDto NotesRow => AsmtNotesCoverageStore.Domain(Session, DomainId);

    /// <summary>
    /// Required: every member reads Session.Place, Session.Assessment or Session.Takes, so the
    /// column cannot render without a session.
    /// </summary>
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = null!;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// With no domain in place this falls to 0, and the lists below then hold only items whose
    /// LifeDomainId is 0.
    /// </summary>
    private int DomainId => Session.Place.DomainId ?? 0;

    /// <summary>
    /// Recomputed on every read; the markup calls Running(Goals) three times per render, so each
    /// call filters the whole objective list afresh.
    /// </summary>
    private List<PlanAssessmentObjectiveDto> Goals =>
        Session.Assessment.Objectives
            .Where(o => o.LifeDomainId == DomainId && o.ObjectiveType == MyPlanObjectiveType.Goal).ToList();

    private List<PlanAssessmentObjectiveDto> Needs =>
        Session.Assessment.Objectives
            .Where(o => o.LifeDomainId == DomainId && o.ObjectiveType == MyPlanObjectiveType.SupportNeed).ToList();

    private List<PlanAssessmentRiskDto> Risks =>
        Session.Assessment.Risks.Where(r => r.LifeDomainId == DomainId).ToList();

    /// <summary>
    /// Risks do not use this: their Add shows on an approved plan too, and only view-only hides it.
    /// </summary>
    private bool CanAdd => !Session.IsViewOnly && !Session.IsApproved;

    /// <summary>
    /// Running and Ended split one list with the same test, so each item lands in exactly one of
    /// them.
    /// </summary>
    private static List<PlanAssessmentObjectiveDto> Running(List<PlanAssessmentObjectiveDto> list) =>
        list.Where(o => !DomainVocab.IsEnded(o)).ToList();

    private static List<PlanAssessmentObjectiveDto> Ended(List<PlanAssessmentObjectiveDto> list) =>
        list.Where(DomainVocab.IsEnded).ToList();

    // ------ Add from here --------------------------------------------------

    /// <summary>"You don't work on goals with this client." The rules page names
    /// the services; the walkthrough has a client's first name to put in it.</summary>
    private string SupportTypeNote =>
        PlanHoldsRules.IsOverviewOnly(Session.Assessment.Extras.SupportType)
            ? $"{Session.FirstName}'s support type holds no goals, support needs or risks. This domain has an overview only."
            : $"A plan for a client on {ServiceNames} holds no goals, support needs or risks. This domain has an overview only.";

    private string ServiceNames => Session.Assessment.Holds?.ServiceNames ?? $"{Session.FirstName}'s services";

    /// <summary>A kind shows when the client's type takes it, or when work of
    /// that kind already sits here — the form holds work its type does not take
    /// and that work earns its place on the page.</summary>
    private bool Shows(PlanHoldsRules.Kind kind, int here) => Session.Takes(kind) || here > 0;

    /// <summary>
    /// An empty count hides the badge, so a head with nothing running shows no "0".
    /// </summary>
    private static string Count(int n) => n == 0 ? string.Empty : n.ToString();

    /// <summary>
    /// SubKey is cleared so the opened page starts at its top and not at a sub-item left from an
    /// earlier place.
    /// </summary>
    private void Open(DomainPage page, string key) =>
        Session.GoTo(Session.Place with { Page = page, ItemKey = key, SubKey = null });

    private void Add(PlanHoldsRules.Kind kind) =>
        Session.GoToNew(() => DomainWalk.Add(Session, DomainId, kind));

    // ------ Risks ----------------------------------------------------------

    private static string RiskDecision(PlanAssessmentRiskDto r) =>
        r.IsNew || r.RiskId is null ? "New" : r.Action switch
        {
            MyPlanAssessmentRiskAction.Resolved => "Resolved",
            MyPlanAssessmentRiskAction.Materially => "Updated",
            MyPlanAssessmentRiskAction.None => "No change",
            _ => "Not decided yet",
        };

    /// <summary>The row's small facts, named.</summary>
    private static List<string> RiskMeta(PlanAssessmentRiskDto r)
    {
        var meta = new List<string>();
        if (!string.IsNullOrWhiteSpace(r.Category)) meta.Add(r.Category);
        // Both must be set before the pair is named. First throws if a value is missing from
        // DomainVocab's tables, so a new enum member needs a row there.
        if (r.Probability != MyPlanRiskProbability.Unset && r.Severity != MyPlanRiskSeverity.Unset)
            meta.Add($"{DomainVocab.Likelihoods.First(x => x.Value == r.Probability).Label} × {DomainVocab.Severities.First(x => x.Value == r.Severity).Label}");
        if (r.IsNew) meta.Add("Added at this review");
        return meta;
    }
}

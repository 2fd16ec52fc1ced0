using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Assessment.Domain;

/// <summary>
/// The where-am-I view of a domain being walked. The walk is purely a
/// VIEW over the objective lists — we hold no copy. Stops are found by
/// key, because keys, type and domain survive every move while
/// positions do not.
///
/// Order of the walk: for each kind the LIVE items first, then the
/// ENDED items; Goals, then Support needs, both before Risks. An ended
/// item is listed only when it is the item open now (Key == openKey).
/// </summary>
public static class DomainWalk
{
    /// <summary>One draft item an Add creates: a review cadence of
    /// six months and support level Moderate.</summary>
    private const int NewCadence = 6;
    private const MyPlanSupportLevel NewLevel = MyPlanSupportLevel.Moderate;

    /// <summary>
    /// The items this walk shows. openKey is the item the view is open
    /// on right now; an ended item shows only when its Key == openKey.
    /// </summary>
    public static IReadOnlyList<Stop> Stops(AssessmentSession session, int domainId, string openKey)
    {
        // The list is rebuilt from the session's lists on every call and holds no copy, so adds
        // and ends show up on the next call.
        var stops = new List<Stop>();
        foreach (var type in new[] { MyPlanObjectiveType.Goal, MyPlanObjectiveType.SupportNeed })
        {
            // Filtering keeps the list's own order within a type. The whole Goal block, live then
            // ended, comes before any SupportNeed stop.
            var all = session.Assessment.Objectives
                .Where(o => o.LifeDomainId == domainId && o.ObjectiveType == type).ToList();
            var page = type == MyPlanObjectiveType.Goal ? DomainPage.Goal : DomainPage.SupportNeed;
            var kind = PlanHoldsRules.KindOf(type);
            // Live block: live items, the order the domain page
            // shows them in.
            stops.AddRange(all
                .Where(o => !DomainVocab.IsEnded(o))
                .Select(o => new Stop(kind, o.Key, Name(o), page)));
            // Ended block: only the ended item that is open now.
            stops.AddRange(all
                .Where(o => DomainVocab.IsEnded(o) && o.Key == openKey)
                .Select(o => new Stop(kind, o.Key, Name(o), page)));
        }
        // Risks: every risk of the domain.
        stops.AddRange(session.Assessment.Risks
            .Where(r => r.LifeDomainId == domainId)
            .Select(r => new Stop(PlanHoldsRules.Kind.Risk, r.Key, Name(r), DomainPage.Risk)));
        // For example, two live goals, an ended goal that is open now, one support need and one
        // risk give five stops: goal, goal, ended goal, support need, risk.
        return stops;
    }

    /// <summary>The stop before this one, or null at the top.</summary>
    public static Stop Previous(IReadOnlyList<Stop> stops, string key)
    {
        // A key not in the walk gives -1, so it reads as the top and there is no previous stop.
        var i = IndexOf(stops, key);
        return i <= 0 ? null : stops[i - 1];
    }

    /// <summary>The stop after this one, or null at the bottom.</summary>
    public static Stop Next(IReadOnlyList<Stop> stops, string key)
    {
        var i = IndexOf(stops, key);
        // A key not in the walk gives null, the same as the last stop.
        return i < 0 || i + 1 >= stops.Count ? null : stops[i + 1];
    }

    /// <summary>The first stop of a kind, or null when the walk holds
    /// none of it.</summary>
    public static Stop FirstOf(IReadOnlyList<Stop> stops, PlanHoldsRules.Kind kind)
        => stops.FirstOrDefault(s => s.Kind == kind);

    /// <summary>
    /// The first match wins, so duplicate keys would always land on the earlier stop.
    /// </summary>
    private static int IndexOf(IReadOnlyList<Stop> stops, string key)
    {
        for (var i = 0; i < stops.Count; i++)
            if (stops[i].Key == key) return i;
        return -1;
    }

    /// <summary>The carousel's wheel: the kinds this domain carries
    /// (one the session takes or one that still holds items), in the
    /// wheel's fixed order.</summary>
    public static IReadOnlyList<PlanHoldsRules.Kind> Types(AssessmentSession session, int domainId)
        => PlanHoldsRules.Kinds
            .Where(k => session.Takes(k) || Has(session, domainId, k))
            .ToList();

    /// <summary>The carousel's view of the walk being shown: the wheel
    /// (plus the kind on screen), the position among the kind's own
    /// stops, and the two neighbours — wrapping around the wheel, but
    /// fewer than three kinds mean there is no neighbour to wrap to.</summary>
    public static Carousel CarouselFor(
        AssessmentSession session, int domainId, IReadOnlyList<Stop> stops, Stop here)
    {
        var types = Types(session, domainId).ToList();
        // The kind on screen is added at the end of the wheel when the wheel would not carry it,
        // so the view always has a place on the wheel.
        if (!types.Contains(here.Kind)) types.Add(here.Kind);
        var ofKind = stops.Where(s => s.Kind == here.Kind).ToList();
        // Position is 1-based. It is 0 when here.Key is not among its kind's stops.
        var position = ofKind.FindIndex(s => s.Key == here.Key) + 1;
        var i = types.IndexOf(here.Kind);
        var n = types.Count;
        // Neighbours wrap only with three or more kinds. On the wheel [Goal, SupportNeed, Risk],
        // Goal gets Previous Risk and Next SupportNeed. On [Goal, Risk], Goal gets no previous and
        // Next Risk, and Risk gets Previous Goal and no next.
        return new Carousel(
            here.Kind,
            position,
            ofKind.Count,
            i > 0 ? types[i - 1] : n >= 3 ? types[n - 1] : null,
            i + 1 < n ? types[i + 1] : n >= 3 ? types[0] : null);
    }

    /// <summary>Whether an item of the kind may be added here.</summary>
    public static bool CanAdd(AssessmentSession session, PlanHoldsRules.Kind kind)
        => !session.IsViewOnly && session.HoldsObjectives && session.Takes(kind)
           && (kind == PlanHoldsRules.Kind.Risk || !session.IsApproved);

    /// <summary>The Add button: one click makes a draft item with the
    /// defaults and puts the walk on it.</summary>
    public static AssessmentPlace Add(AssessmentSession session, int domainId, PlanHoldsRules.Kind kind)
    {
        // Risks may still be added once the session is approved (see CanAdd), so this branch does
        // not check approval.
        if (kind == PlanHoldsRules.Kind.Risk)
        {
            // Action is Maintain; the level enums stay at zero.
            var risk = new PlanAssessmentRiskDto
            {
                Key = AssessmentSession.NewKey("r"),
                IsNew = true,
                LifeDomainId = domainId,
                Action = MyPlanAssessmentRiskAction.Maintain
            };
            // The item goes into the list before NoteAdded, and the returned place puts the walk
            // on the new key.
            session.Assessment.Risks.Add(risk);
            session.NoteAdded(risk.Key);
            return Place(domainId, DomainPage.Risk, risk.Key);
        }
        var type = kind == PlanHoldsRules.Kind.Goal
            ? MyPlanObjectiveType.Goal
            : MyPlanObjectiveType.SupportNeed;
        var obj = new PlanAssessmentObjectiveDto
        {
            Key = AssessmentSession.NewKey("o"),
            IsNew = true,
            ObjectiveType = type,
            LifeDomainId = domainId,
            ReviewCadenceMonths = NewCadence,
            SupportLevel = NewLevel
        };
        session.Assessment.Objectives.Add(obj);
        session.NoteAdded(obj.Key);
        return Place(domainId, kind == PlanHoldsRules.Kind.Goal ? DomainPage.Goal : DomainPage.SupportNeed, obj.Key);
    }

    /// <summary>The walk's place for an item: the running part of the
    /// domain step, on the item's page and key.</summary>
    public static AssessmentPlace Place(int domainId, DomainPage page, string key)
        => new(AssessmentStep.Domain, null, domainId, DomainPart.Running, page, key, null);

    public static AssessmentPlace Place(int domainId, Stop stop)
        => Place(domainId, stop.Page, stop.Key);

    /// <summary>A blank item an Add left unfilled. Untouched means
    /// still its defaults: nothing typed, no routines, milestones or
    /// markers, support level and cadence at the Add's defaults, every
    /// alert on and no alert threshold set.</summary>
    public static bool IsBlank(PlanAssessmentObjectiveDto o)
    {
        // Only an item that is not new and already has an ObjectiveId is excluded. An unsaved
        // item, or one flagged new, is judged by its fields.
        if (!o.IsNew && o.ObjectiveId is not null) return false;
        return Empty(o.Statement) && Empty(o.WhereWeAre) && Empty(o.WhatStaffDo) && Empty(o.Safeguards)
               && Empty(o.Category) && o.Routines.Count == 0 && o.Milestones.Count == 0
               && o.MilestoneGroups.Count == 0 && o.MarkerGroups.Count == 0
               && o.SupportLevel == MyPlanSupportLevel.Moderate
               && (o.ReviewCadenceMonths ?? NewCadence) == NewCadence
               && o.AlertBarrierEnabled && o.AlertStalledEnabled
               && o.AlertConsistencyEnabled && o.AlertNoJournalsEnabled
               && o.AlertNoEvidenceEnabled && o.AlertRiskConcernEnabled
               && o.AlertBarrierThreshold is null && o.AlertStalledWeeks is null
               && o.AlertConsistencyDropPercent is null && o.AlertNoJournalsWeeks is null;
    }

    public static bool IsBlank(PlanAssessmentRiskDto r)
    {
        // The same rule as for objectives, using RiskId. Action is not compared, so Maintain and
        // any other action both count as blank.
        if (!r.IsNew && r.RiskId is not null) return false;
        return Empty(r.Summary) && Empty(r.Description) && Empty(r.EarlyWarningSigns)
               && Empty(r.Safeguards) && Empty(r.Category) && r.Probability == MyPlanRiskProbability.Unspecified
               && r.Severity == MyPlanRiskSeverity.Unspecified;
    }

    /// <summary>
    /// Whitespace-only text counts as empty here and in Name.
    /// </summary>
    private static bool Empty(string s) => string.IsNullOrWhiteSpace(s);

    /// <summary>The name a stop has, as the domain page shows it: the
    /// statement, else a placeholder.</summary>
    public static string Name(PlanAssessmentObjectiveDto o)
        => Empty(o.Statement)
            ? (o.ObjectiveType != MyPlanObjectiveType.SupportNeed ? "New goal" : "New support need")
            : o.Statement.Trim();

    public static string Name(PlanAssessmentRiskDto r)
        => Empty(r.Summary) ? "New risk" : r.Summary.Trim();

    /// <summary>
    /// Any kind other than Goal or SupportNeed reads "Risk".
    /// </summary>
    public static string Word(PlanHoldsRules.Kind kind) => kind switch
    {
        PlanHoldsRules.Kind.Goal => "Goal",
        PlanHoldsRules.Kind.SupportNeed => "Support need",
        _ => "Risk"
    };

    /// <summary>Whether any item of the kind exists in the domain,
    /// live or ended — the wheel carries every kind that holds one.</summary>
    private static bool Has(AssessmentSession session, int domainId, PlanHoldsRules.Kind kind)
        => kind == PlanHoldsRules.Kind.Risk
            ? session.Assessment.Risks.Any(r => r.LifeDomainId == domainId)
            : session.Assessment.Objectives.Any(o =>
                o.LifeDomainId == domainId && PlanHoldsRules.KindOf(o.ObjectiveType) == kind);

    /// <summary>A place in the domain walk. Key is wire data
    /// (objective or risk key); Name is the title as the page shows
    /// it. Page is the page the kind lives on.</summary>
    public sealed record Stop(PlanHoldsRules.Kind Kind, string Key, string Name, DomainPage Page);

    /// <summary>The carousel's view of the walk being shown: the kind
    /// on screen, its place among the kind's own items, and the kinds
    /// on either side, wrapping the lap.</summary>
    public sealed record Carousel(
        PlanHoldsRules.Kind Current, int Position, int Count,
        PlanHoldsRules.Kind? Previous, PlanHoldsRules.Kind? Next);
}

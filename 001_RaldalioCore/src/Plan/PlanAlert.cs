namespace Raldalio.Core.Plan;

using Raldalio.Core.Enums;
using Raldalio.Core.Models;
using Raldalio.Core.Roster;

/// <summary>An objective the alert pass may judge, carrying just the fields the alert rules read, so the pure
/// logic runs without a database.</summary>
public sealed record PlanAlertObjective(int ObjectiveId, int LifeDomainId, MyPlanObjectiveType Type,
    MyPlanObjectiveStatus Status, DateTime Started, bool BarrierOn, int? BarrierThreshold, bool StalledOn,
    int? StalledWeeks, bool NoJournalsOn, int? NoJournalsWeeks, bool RiskConcernOn, DateTime? ActiveSince = null);

/// <summary>A missed routine check with its noted reason.</summary>
public sealed record PlanAlertRoutineMiss(DateTime At, string Routine, RoutineNotDoneReason? Reason);

/// <summary>A journal entry's moment, type and review status.</summary>
public sealed record PlanAlertJournal(DateTime At, MyPlanJournalEntryType Type, int ReviewStatus);

/// <summary>A completed assessment: when, what kind, the target it would force, the life domains it scored, the
/// domains worked in its window and the objectives it touched.</summary>
public sealed record PlanAlertReview(DateTime On, MyPlanAssessmentType Type, int? TriggerObjectiveId,
    IReadOnlyCollection<int> RatedDomains, IReadOnlyCollection<int>? WorkedDomains = null,
    IReadOnlyCollection<int>? TouchedObjectives = null);

namespace Raldalio.Core.Enums;

/// <summary>
/// Operational, evidence-based flags raised by the weekly alert engine.
/// These drive admin-facing alerts and may be
/// visible to participants as plain-language wording — never visible to a family member or allied professional.
/// </summary>
public enum MyPlanAlertKind
{
    /// <summary>The same barrier recorded repeatedly on a goal or checkpoint this week.</summary>
    RepeatedBarriers = 0,
    /// <summary>A goal unmoved for a configurable span, or worried >21 days without a check-in.</summary>
    Stalled = 1,
    /// <summary>A person with no journal entries in the last 7 days.</summary>
    NoJournals = 2,
    /// <summary>A risk concern journal entry (the one automatic checkpoint of the period).</summary>
    RiskConcern = 3,
    /// <summary>A routine's completion rate this period below a configurable threshold.</summary>
    RoutineNotDone = 4,
}

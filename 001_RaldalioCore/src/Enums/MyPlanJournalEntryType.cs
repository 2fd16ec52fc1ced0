namespace Raldalio.Core.Enums;

/// <summary>
/// Effective journal types. Auto-generated types (10-15) never satisfy the first-week human progress entry
/// rule.
/// </summary>
public enum MyPlanJournalEntryType
{
    // Logged by a person
    Progress = 0,
    /// <summary>
    /// Types from 0 to 5 are entered by a person; the numbers 6 to 9 are left unused.
    /// </summary>
    Barrier = 1,
    Celebration = 2,
    Reflection = 3,
    Review = 4,
    RoutineCompletion = 5,

    // Auto-generated from operational logs / alert engine
    RiskConcern = 10,
    /// <summary>
    /// Types from 10 to 15 never count as the first-week human progress entry.
    /// </summary>
    PersonsVoice = 11,
    SupportDelivered = 12,
    ChoiceAndControl = 13,
    VariationOrIssue = 14,
    FollowUpNeeded = 15,
}

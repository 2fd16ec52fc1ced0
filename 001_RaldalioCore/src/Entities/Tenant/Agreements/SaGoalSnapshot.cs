namespace Raldalio.Core.Entities.Tenant.Agreements;

/// <summary>
/// Copy of a goal taken for one document, so later goal edits do not change it.
/// </summary>
public class SaGoalSnapshot
{
    public int Id { get; set; }
    public int DocumentId { get; set; }
    public int GoalId { get; set; }
    public bool IncludedInActionPlan { get; set; }
    public bool IncludedAsProgressGoal { get; set; }
    public string? Description { get; set; }
    public string? Outcome { get; set; }
    public string? SupportNeeded { get; set; }
    public string? Capabilities { get; set; }
    /// <summary>Numeric value of the GoalStatus enum at time of document creation.</summary>
    public int GoalStatus { get; set; }
    public int? LifeDomainId { get; set; }
    public string? LifeDomainName { get; set; }
    /// <summary>Text of the most recent journal entry at time of document creation.</summary>
    public string? LatestJournalEntry { get; set; }
    /// <summary>JSON-serialised array of step strings from GoalStep records.</summary>
    public string? StepsJson { get; set; }
    public string? Safeguards { get; set; }
    public int? GroupType { get; set; }
    public int? GoalNumber { get; set; }
    public string? ClosingStatement { get; set; }
}

using Raldalio.Core.Governance;

namespace Raldalio.Core.Entities.Tenant.Governance;

/// <summary>The year's plan - a focus area per priority, each with actions.</summary>
public class GovPlan
{
    public int Id { get; set; }

    /// <summary>Nullable: the plan is drafted before it is approved.</summary>
    public int? ApprovedItemId { get; set; }

    /// <summary>The start of the calendar year the plan covers.</summary>
    public DateTime YearStart { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
}

/// <summary>One focus area of a plan, and the order it is reported in.</summary>
public class GovPriority
{
    public int Id { get; set; }
    public int PlanId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>
    /// Priorities are reported in ascending SortOrder.
    /// </summary>
    public int SortOrder { get; set; }
}

/// <summary>One action under a priority.</summary>
public class GovPlanAction
{
    public int Id { get; set; }
    public int PriorityId { get; set; }
    public string What { get; set; } = "";
    public int? OwnerId { get; set; }
    public DateTime? Due { get; set; }

    /// <summary>
    /// Free text.
    /// </summary>
    public string? Cadence { get; set; }
    public string? Evidence { get; set; }
    /// <summary>
    /// The action's current progress.
    /// </summary>
    public PlanProgress Progress { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}

namespace Raldalio.Core.Entities.Tenant.Plan;

// Persists the plan alert-config panel. One row per tenant (these settings
// are network-wide, not per-user).
public class PlanAlertSettings
{
    /// <summary>
    /// Updated in place rather than adding rows. There is one row per tenant, not one per user.
    /// </summary>
    public int Id { get; set; }

    // Barrier alert: on-since + threshold; null = off.
    public DateTime? BarriersOnSince { get; set; }

    /// <summary>
    /// Only read when BarriersOnSince is set.
    /// </summary>
    public int? BarrierThreshold { get; set; }

    // Plan-not-updated alert: on-since + window in weeks; null = off.
    public DateTime? StalledOnSince { get; set; }

    /// <summary>
    /// The window in weeks. For example, 4 flags a plan not updated in the last 28 days.
    /// </summary>
    public int? StalledWeeks { get; set; }

    // No-progress-notes alert: on-since + window in weeks; null = off.
    public DateTime? NoJournalsOnSince { get; set; }

    public int? NoJournalsWeeks { get; set; }

    /// <summary>
    /// These two alerts have no threshold. Each is turned on by its date alone, and null means off.
    /// </summary>
    public DateTime? RiskConcernOnSince { get; set; }

    public DateTime? RoutinesOnSince { get; set; }

    // Who last wrote the panel + when.
    public DateTime SetAt { get; set; }

    public int? SetByUserId { get; set; }
}

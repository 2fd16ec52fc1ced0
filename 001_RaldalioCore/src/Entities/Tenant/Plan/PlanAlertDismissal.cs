namespace Raldalio.Core.Entities.Tenant.Plan;

// Persists the alert banner's Dismiss buttons. One row per change; the
// current state of a (client, objective, kind) is its newest row.
public class PlanAlertDismissal
{
    /// <summary>
    /// Rows are only ever added. To read the current state, take the newest row per client,
    /// objective and kind, ordered by DismissedAt.
    /// </summary>
    public int Id { get; set; }
    public int ClientId { get; set; }
    public int ObjectiveId { get; set; }
    /// <summary>
    /// A plain int, so the values must match the alert kinds the banner uses.
    /// </summary>
    public int Kind { get; set; }

    public string Reason { get; set; } = string.Empty;

    public DateTime DismissedAt { get; set; }
    public int DismissedByUserId { get; set; }
}

/*
 * A cover arrangement in which a cover user stands in for a team's manager from FromDate to
 * ToDate. It records who asked and when, the answer and when it came, any decline reason, and when
 * and by whom it ended.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Authorization;

public class LeaveCover
{
    /// <summary>
    /// A Guid kept apart from the int Id.
    /// </summary>
    public Guid AskId { get; set; }
    public int TeamId { get; set; }
    public int ManagerUserId { get; set; }
    public int CoverUserId { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime ToDate { get; set; }
    public int AskedByUserId { get; set; }
    public DateTime AskedAt { get; set; }
    public int Id { get; set; }
    public LeaveCoverAnswer Answer { get; set; }
    public DateTime? AnsweredAt { get; set; }
    public string? DeclineReason { get; set; }
    public DateTime? EndedAfter { get; set; }
    public DateTime? EndedAt { get; set; }
    public int? EndedByUserId { get; set; }
}

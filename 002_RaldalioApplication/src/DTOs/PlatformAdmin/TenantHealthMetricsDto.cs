/*
 * Snapshot of one tenant's users, storage, error rate, response time and recent activity at
 * RecordedAt.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public class TenantHealthMetricsDto
{
    public Guid TenantId { get; set; }

    public string TenantName { get; set; } = string.Empty;

    public DateTime RecordedAt { get; set; }

    public int ActiveUserCount { get; set; }

    public int TotalUserCount { get; set; }

    /// <summary>
    /// Computed on each read, so 40 active out of 160 total users gives 25; with zero total users
    /// it returns 0 instead of dividing by zero.
    /// </summary>
    public decimal ActiveUserPercentage =>
        TotalUserCount > 0
            ? (decimal)ActiveUserCount / TotalUserCount * 100m
            : 0m;

    public long StorageUsedMB { get; set; }

    public decimal ErrorRate { get; set; }

    public int AvgResponseTimeMs { get; set; }

    public DateTime? LastActivityAt { get; set; }

    public int LoginCountLast24Hours { get; set; }
}

/*
 * Gathers platform-wide counts, rates and timings for a health view. RecordedAt defaults to the
 * UTC time at which each instance is built, so a value that is never set shows when the object was
 * built.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public class PlatformHealthDto
{
    public int TotalTenants { get; set; }

    public int ActiveTenants { get; set; }

    public int SuspendedTenants { get; set; }

    public int TotalUsers { get; set; }

    public int ActiveSessions { get; set; }

    public decimal ErrorRate { get; set; }

    public int AvgResponseTimeMs { get; set; }

    public long TotalStorageUsedMB { get; set; }

    public DateTime? LastTenantCreated { get; set; }

    public int LoginsLast24Hours { get; set; }

    public DateTime RecordedAt { get; set; } = DateTime.UtcNow;
}

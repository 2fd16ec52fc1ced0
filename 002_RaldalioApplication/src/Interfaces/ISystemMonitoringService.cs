using Raldalio.Application.DTOs.PlatformAdmin;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The platform administrator's view across tenants: process health, audit trail, errors and
/// announcements.
/// </summary>
public interface ISystemMonitoringService
{
    /// <summary>Health of the running server process.</summary>
    Task<PlatformHealthDto> GetPlatformHealthAsync();

    /// <summary>
    /// Tenant activity across every tenant, capped at limit rows (1000 by default), optionally from
    /// since onward.
    /// </summary>
    Task<List<TenantActivityLogDto>> GetGlobalAuditTrailAsync(
        DateTime? since = null,
        int limit = 1000);

    /// <summary>Errors logged, optionally from a given date.</summary>
    Task<List<ErrorLogDto>> GetSystemErrorsAsync(
        DateTime? since = null,
        int limit = 50);

    /// <summary>
    /// Create a system announcement.
    /// </summary>
    Task<SystemAnnouncementDto> CreateSystemAnnouncementAsync(CreateSystemAnnouncementRequest request,
        Guid createdBy);

    /// <summary>Pending announcements, or every one recorded when asked.</summary>
    Task<List<SystemAnnouncementDto>> GetSystemAnnouncementsAsync(bool includeProcessed = false);
}

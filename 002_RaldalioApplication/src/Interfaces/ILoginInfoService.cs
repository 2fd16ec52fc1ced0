using Raldalio.Application.DTOs.Admin;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Tenant-side audit reads for the Login Info screen (Admin → Login Info).
/// Single-tenant boundary: queries through CurrentTenantId only.
/// </summary>
public interface ILoginInfoService
{
    /// <summary>
    /// One row per login (login/logout-shaped AuditLog entites) in the current tenancy,
    /// newest login first. Failed logins carry null LoggedOut — no session ever opened.
    /// </summary>
    Task<List<UserLoginInfoDto>> GetTenantLoginInfoAsync();

    /// <summary>
    /// Every page open for one person in the current tenancy, newest first — drill-down under
    /// tenant login info. Pages only: "System → "; unmapped cold pages render their explanation.
    /// <paramref name="limit"/> caps the read.
    /// </summary>
    Task<List<PageActivityDto>> GetUserPageActivityAsync(int userId, int limit = 100);
}

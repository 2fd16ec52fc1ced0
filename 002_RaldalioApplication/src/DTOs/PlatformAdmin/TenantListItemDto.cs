/*
 * Summarises one tenant for a listing: id, name, subdomain, code prefix, status, contact email,
 * creation time, and counts of users, active users and enabled modules.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.PlatformAdmin;

public class TenantListItemDto
{
    public Guid Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Subdomain { get; set; } = string.Empty;

    public string CodePrefix { get; set; } = string.Empty;

    public TenantStatus Status { get; set; }

    public string PrimaryContactEmail { get; set; } = string.Empty;

    public DateTime CreatedAt { get; set; }

    public int UserCount { get; set; }

    public int ActiveUserCount { get; set; }

    public int EnabledModuleCount { get; set; }
}

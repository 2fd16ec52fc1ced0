/*
 * Requests a change to a tenant's status, with an optional reason.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.PlatformAdmin;

public class UpdateTenantStatusRequest
{
    public TenantStatus Status { get; set; }

    public string? Reason { get; set; }
}

/*
 * Summarises one organisation for a listing: its identity, demo flag, status, Services flag,
 * modules on against modules offered, sign-ins in the last day, and the latest change with its
 * optional time.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.PlatformAdmin;

public sealed class OrganisationListItemDto
{
    public Guid TenantId { get; set; }

    public string Name { get; set; } = string.Empty;

    public bool IsDemo { get; set; }

    public TenantStatus Status { get; set; }

    public bool Services { get; set; }

    public int ModulesOn { get; set; }

    public int ModulesOffered { get; set; }

    public int SignedInLastDay { get; set; }

    public string? LastChange { get; set; }

    public DateTime? LastChangeAt { get; set; }

    public DateTime CreatedAt { get; set; }
}

/*
 * Three shapes describe one organisation's modules. OrganisationModulesDto repeats the listing
 * summary, adds one OrganisationModuleDto per module and has an optional CannotSwitch text.
 * OrganisationClientsDto holds a tenant id and two flags.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.PlatformAdmin;

public sealed class OrganisationModulesDto
{
    public Guid TenantId { get; set; }

    public string Name { get; set; } = string.Empty;

    public bool IsDemo { get; set; }

    public TenantStatus Status { get; set; }

    public DateTime CreatedAt { get; set; }

    public bool Services { get; set; }

    public int ModulesOn { get; set; }

    public int ModulesOffered { get; set; }

    public List<OrganisationModuleDto> Modules { get; set; } = new();

    public string? CannotSwitch { get; set; }
}

public sealed class OrganisationClientsDto
{
    public Guid TenantId { get; set; }

    public bool Read { get; set; }

    public bool HasClients { get; set; }
}

/// <summary>
/// A single module row: its key, texts and group, whether it is on and whether it can be switched,
/// optional Needs, NeededBy and refusal texts, and the time and name of its last change.
/// </summary>
public sealed class OrganisationModuleDto
{
    public string Key { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string Line { get; set; } = string.Empty;

    public string Group { get; set; } = string.Empty;

    public bool IsOn { get; set; }

    public bool Switchable { get; set; }

    public string? Needs { get; set; }

    public string? NeededBy { get; set; }

    public string? Refusal { get; set; }

    public string? RefusalSentence { get; set; }

    public DateTime? ChangedAt { get; set; }

    public string? ChangedByName { get; set; }
}

/*
 * Describes what switching one module on or off for a tenant would do before the change is made.
 * It sets the requested state (On) beside the current one (IsOnNow) and lists what would be hidden
 * and set up. It also holds a permission count, optional positions and notes, and a Refusal text.
 * OlderInstallsDto nests a count of older installs, a NotCounted text and optional Words.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public sealed class ModuleSwitchPreviewDto
{
    public Guid TenantId { get; set; }

    public string OrganisationName { get; set; } = string.Empty;

    public string Key { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public bool On { get; set; }

    public bool IsOnNow { get; set; }

    public List<string> Hides { get; set; } = new();

    public string OpenNow { get; set; } = string.Empty;

    public OlderInstallsDto OlderInstalls { get; set; } = new();

    public List<string> SetsUp { get; set; } = new();

    public string? HidesNothingYet { get; set; }

    public int Permissions { get; set; }

    public List<string>? Positions { get; set; }

    public string? PositionsNote { get; set; }

    public string? FiguresNote { get; set; }

    public string? Note { get; set; }

    public string? Refusal { get; set; }
}

public sealed class OlderInstallsDto
{
    public int Count { get; set; }

    public string NotCounted { get; set; } = string.Empty;

    public string? Words { get; set; }
}

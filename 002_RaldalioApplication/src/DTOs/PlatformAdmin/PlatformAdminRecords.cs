/*
 * Request and result shapes for platform administration. The module switch result pairs a
 * ModuleSwitchStatus with an error code, an optional message and payload, and lists of refusals
 * and warnings.
 */
namespace Raldalio.Application.DTOs.PlatformAdmin;

public sealed class CreateFeatureFlagRequest
{
}

public sealed class CreateSystemAnnouncementRequest
{
}

public sealed class CreateTenantRequest
{
}

public sealed class ErrorLogDto
{
}

public sealed class FeatureFlagDetailDto
{
}

public sealed class ModuleSelectionDto
{
}

public sealed class ModuleSwitchResultDto
{
    public int CorrelationId { get; set; }
    public string? Data { get; set; }
    public string ErrorCode { get; set; } = string.Empty;
    public string? Message { get; set; }
    public string Module { get; set; } = string.Empty;
    /// <summary>
    /// Both lists start empty, so a caller can count or loop over them without a null check.
    /// </summary>
    public List<string> Refusals { get; set; } = new();
    public List<string> Warnings { get; set; } = new();
    public ModuleSwitchStatus Status { get; set; }
    public OlderInstallsDto? OlderInstalls { get; set; }
}

public sealed class TenantActivityLogDto
{
}

public sealed class TenantDetailDto
{
}

public sealed class TenantModuleDto
{
}

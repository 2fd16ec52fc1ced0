using Raldalio.Application.DTOs.PlatformAdmin;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Organisation module administration, over the two BDDD atoms.
///
/// Deliberately separate from the co-owned plan surface (its lifecycle calls live there):
/// the plan endpoints predate this and are co-owned with their own in-flight edits, and this
/// service starts its own.
/// </summary>
public interface IModuleAdministrationService
{
    /// <summary>The organisation's stored module keys.</summary>
    Task<List<TenantModuleDto>> GetTenantModulesAsync(Guid tenantId);

    /// <summary>Replace the module set on the two BDDD atoms and let the write move the substrate.</summary>
    Task<bool> UpdateTenantModulesAsync(UpdateTenantModulesRequest request, Guid modifiedBy);

    /// <summary>The tenant counts per module.</summary>
    Task<List<ModuleAdoptionDto>> GetModuleAdoptionStatsAsync();

    /// <summary>
    /// Check a selection against THE ARCHITECTURE: each key known and active, and the whole
    /// selection inside the client's stated boundary.
    /// </summary>
    Task<bool> ValidateModuleConfigurationAsync(int[] moduleIds);

    /// <summary>The catalogue as a picker wants it: key, name, description, inside the boundary.</summary>
    Task<List<ModuleSelectionDto>> GetAvailableModulesAsync();

    // The module page's own surface — the organisation and markers the administration
    // page shows above its two boards, and the read that paints a board with both sides
    // of its own truth settled. NOT_CHANGED is answered by this
    // service as nothing, never as a changed switch.

    /// <summary>Which kind of organisation this is, for the page mode.</summary>
    Task<OrganisationKind> KindOfAsync(Guid tenantId, CancellationToken ct = default);

    /// <summary>Every organisation, for the page's switcher to pick among them.</summary>
    Task<List<OrganisationListItemDto>> GetOrganisationsAsync(CancellationToken ct = default);

    /// <summary>The organisation's full module catalogue and what it holds now.</summary>
    Task<OrganisationModulesDto> GetOrganisationAsync(Guid tenantId, CancellationToken ct = default);

    /// <summary>The clients section's account tallies, settled at this read.</summary>
    Task<OrganisationClientsDto?> ReadClientsAsync(Guid tenantId, CancellationToken ct = default);

    /// <summary>The module history, a page of thirty a time.</summary>
    Task<ModuleHistoryPageDto> GetHistoryAsync(Guid tenantId, int page, CancellationToken ct = default);

    // The four organisation-managed toggles' own pair — the preview before the switch, and
    // the switch that carries its declaration.

    /// <summary>The preview: what switching this key would move, and whether any of it is staff's to recognise.</summary>
    Task<ModuleSwitchPreviewDto?> PreviewAsync(Guid tenantId, string key, bool on, CancellationToken ct = default);

    /// <summary>
    /// The switch. The service does not trust its own earlier answer: when the names want
    /// recognition and no consent has been settled, the write does not happen at all.
    /// </summary>
    Task<ModuleSwitchResultDto?> SwitchAsync(Guid tenantId, string key, SwitchModuleRequest request, Guid by, CancellationToken ct = default);
}

using Raldalio.Core;
using Raldalio.Core.Entities.Master;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Reads the module catalogue and which modules are enabled, by key, category and service type.
/// </summary>
public interface IModuleService
{
    /// <summary>
    /// Checks one module by its key string; the same keys as the enabled-keys list below.
    /// </summary>
    Task<bool> IsModuleEnabledAsync(string moduleKey);
    /// <summary>
    /// The enabled modules as whole entities, where the keys list gives only their keys.
    /// </summary>
    Task<List<Module>> GetEnabledModulesAsync();

    /// <summary>The enabled modules' keys — what the client's own gates are about.</summary>
    Task<List<string>> GetEnabledModuleKeysAsync();

    /// <summary>
    /// Every module, enabled or not, for pickers and catalogues.
    /// </summary>
    Task<List<Module>> GetAllModulesAsync();
    /// <summary>
    /// The modules of one category, whether enabled or not.
    /// </summary>
    Task<List<Module>> GetModulesByCategoryAsync(ModuleCategory category);

    /// <summary>
    /// Whether this organisation runs any service-type module — device, worker,
    /// community, residential or camhs. Specialism modules do not count: a clinic and
    /// its therapy have no staff to find one installed for.
    /// </summary>
    Task<bool> HasAnyServiceTypeModuleAsync();

    /// <summary>
    /// The enabled service-type modules, as the managed keys — the name lists' locus,
    /// up front: only the codes an organisation runs do open (model, "Name lists").
    /// </summary>
    Task<List<ModuleKey>> GetEnabledServiceTypeModulesAsync();
}

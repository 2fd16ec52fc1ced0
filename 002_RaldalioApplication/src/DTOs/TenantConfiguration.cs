using Raldalio.Core;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs;

/// <summary>
/// A tenant's configuration — its name, type, modules and connection —
/// held in memory.
/// </summary>
public class TenantConfiguration
{
    public Guid TenantId { get; set; }
    public string TenantName { get; set; } = string.Empty;
    public TenantTypeId TenantType { get; set; }
    public string[] EnabledModules { get; set; } = [];
    public string ConnectionString { get; set; } = string.Empty;
    private HashSet<Raldalio.Core.ModuleKey>? _enabledModuleKeys;

    /// <summary>
    /// Parsed once on first read and then cached; changing EnabledModules afterwards does not
    /// update it.
    /// </summary>
    public HashSet<Raldalio.Core.ModuleKey> EnabledModuleKeys =>
        _enabledModuleKeys ??= Raldalio.Core.ModuleKeyExtensions.ParseDbKeys(EnabledModules);

    public int MaxUsers { get; set; }

    /// <summary>
    /// Whether this is a demo tenant.
    /// </summary>
    public bool IsDemo { get; set; }

    public bool IsModuleEnabled(Raldalio.Core.ModuleKey module) => EnabledModuleKeys.Contains(module);

    /// <summary>
    /// Any name starting with "core." counts as enabled, and the check is case-sensitive; other
    /// names are compared ignoring case.
    /// </summary>
    [Obsolete("Use IsModuleEnabled(ModuleKey) instead.")]
    public bool IsModuleEnabled(string moduleName)
    {
        // Core modules are always on
        if (moduleName.StartsWith("core."))
            return true;

        return EnabledModules.Contains(moduleName, StringComparer.OrdinalIgnoreCase);
    }
    /// <summary>
    /// A service module on its own is enough to make this true.
    /// </summary>
    public bool HasWorkTypeModule => EnabledModuleKeys.Any(m => m.IsWorkType()) || HasAnyServiceType;

    /// <summary>
    /// The first work-type module the organisation has.
    /// </summary>
    public ModuleKey? WorkTypeModule => EnabledModuleKeys.Where(m => m.IsWorkType()).Select(m => (ModuleKey?)m).FirstOrDefault();

    /// <summary>
    /// Whether the organisation has any service module switched on.
    /// </summary>
    public bool HasAnyServiceType => EnabledModuleKeys.Any(m => m.IsServiceType());

    /// <summary>
    /// The service modules this organisation has switched on.
    /// </summary>
    public IReadOnlyList<ModuleKey> EnabledServiceTypes =>
        EnabledModuleKeys.Where(m => m.IsServiceType()).ToList();
}

using Raldalio.Core.Modules;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The modules a named tenant runs, read from its registry row — for a caller that holds NO
/// tenant, or one establishing a different tenant from the one on its own request (support mode,
/// where a platform administrator runs work against the tenant they were told to see, not the one
/// their token names).
///
/// Everyone else asks <see cref="ITenantConfigurationProvider"/>; this exists only because that
/// answer is wrong for them. Singleton, so it resolves its own registry scope rather than reusing
/// one per request.
/// </summary>
public interface ITenantModules
{
    /// <summary>
    /// A tenant that isn't there technically has no modules, so every module screen reads as
    /// switched off and names the missing piece — which is what a demonstration of a missing
    /// implementation is for.
    /// </summary>
    Task<ModuleSet> ForTenantAsync(Guid tenantId, CancellationToken ct = default);
}

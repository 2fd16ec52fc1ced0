using Raldalio.Application.DTOs.Management;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The platform admin's crash queue -- the privileged READ of recent startup FATAL
/// markers across every onboarded tenant, and the privileged WRITE of marking one reviewed
/// -- which makes it display-only.
/// </summary>
public interface IPlatformCrashQueueService
{
    /// <summary>
    /// Reads recent crash markers from every active tenant's <c>{VaultPath}/Logs/</c> area
    /// and returns the merged queue. Not audited: reading
    /// -- including the read an unread marker surfaces on -- is not an administrative write
    /// (the IPlatformTenants precedent -- its queries are not audited either).
    /// </summary>
    /// <param name="unreviewedOnly">
    /// True for the standing surface (only markers with no reviewed record); false for
    /// every recent marker.
    /// </param>
    /// <param name="perTenantLimit">The all-recent history cap, per tenant.</param>
    Task<PlatformCrashQueue> GetQueueAsync(bool unreviewedOnly, int perTenantLimit);

    /// <summary>
    /// Marks one crash marker reviewed on the central file
    /// -- there is NO "no, not reviewed" path, only this one-way act. Never
    /// touches the marker on disk. False when the tenant is unknown or inactive
    /// (no statement is made across an opaque tenant id -- matching the GetVaultForTenant
    /// refusal), or the platform database is unavailable; true on success and on an
    /// already-reviewed id (idempotent). Audited as a platform administrative write.
    /// </summary>
    Task<bool> MarkReviewedAsync(Guid tenantId, int id);
}

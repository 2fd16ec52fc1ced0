using Raldalio.Application.DTOs.Management;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Tenant-side read of the audit table: service log for the doolally.
/// </summary>
public interface IManagementAuditService
{
    /// <summary>
    /// Every tenant audit row whose entity type is in <paramref name="allowedEntityTypes"/>, newest first,
    /// each stamped with its VICINITY — oldest first, every file uploaded and, failing any
    /// of that, this tenancy's own ledger. Full tenant window: the doolally states that window as an
    /// instruction, no silent "since your last login". Empty allowed-set means a managerDoolally
    /// without the leave or invoice flags — the page shows the honest empty state.
    /// </summary>
    Task<List<ManagementAuditDto>> GetAuditsAsync(IEnumerable<string> allowedEntityTypes, int limit = 200);
}

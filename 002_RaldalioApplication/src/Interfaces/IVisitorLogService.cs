/*
 * Declares the visitor-log calls across offices. Visitors sign in, then sign out either by entry
 * id or by name. Hosts can be looked up by office or name, and a host's reply to a visitor can be
 * read or set to coming. Scans are read and processed, and offices are listed, created and
 * updated. Each office's kiosk state can be read and unlocked with a password. Log entries and
 * offices are each keyed by an int id.
 */
using Raldalio.Application.DTOs.Visitors;

namespace Raldalio.Application.Interfaces
{
    public interface IVisitorLogService
    {
        Task<List<VisitorHostDto>> GetHostsAsync(int? officeId = null, string? name = null);
        Task<List<VisitorLogEntryDto>> GetOnSiteAsync(int? officeId = null);
        Task<List<VisitorLogEntryDto>> GetHistoryAsync(DateTime fromUtc, DateTime toUtc);
        /// <summary>
        /// byStaff defaults to false here, while SignOutAsync requires the caller to pass it.
        /// </summary>
        Task<VisitorLogEntryDto> SignInAsync(VisitorSignInRequest request, bool byStaff = false);
        Task<VisitorLogEntryDto> SignOutAsync(int id, bool byStaff);
        Task<VisitorLogEntryDto> SignOutByNameAsync(VisitorSignOutByNameRequest request);
        Task<VisitorHostReplyDto?> GetHostReplyAsync(int id);
        Task<VisitorHostReplyDto> HostComingAsync(int id);
        /// <summary>
        /// Takes the same request type as ScanAsync but returns a different result type.
        /// </summary>
        Task<VisitorScanStart> ReadScanAsync(VisitorScanRequest request);
        Task<VisitorScanResult> ScanAsync(VisitorScanRequest request);
        Task<List<VisitorOfficeDto>> GetOfficesAsync(bool withDetail);
        Task<VisitorOfficeDto> CreateOfficeAsync(SaveVisitorOfficeRequest request);
        Task<VisitorOfficeDto> UpdateOfficeAsync(int id, SaveVisitorOfficeRequest request);
        Task<VisitorKioskStateDto?> GetKioskStateAsync(int officeId);
        Task<VisitorKioskUnlockResult> UnlockKioskAsync(int officeId, string password);

        /// <summary>
        /// Resolves the staff accounts delegated a
        /// kiosk-unlock capability to their account display names, tenant-scoped.
        /// </summary>
        Task<Dictionary<Guid, string>> GetStaffNamesAsync(IReadOnlyCollection<Guid> accountIds);
        Task<bool> OfficeIsActiveAsync(int officeId);
    }
}

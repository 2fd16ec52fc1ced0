using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// User management CRUD service interface — create, update, save contacts, approve.
    /// Split from the former UserService; the cross-domain resolver
    /// (GetAssignableRoles) remains on IUserService to preserve the
    /// circular-dependency manager-detection path via lazy resolution.
    /// </summary>
    public interface IUserManagementService
    {
        /// <summary>
        /// Returns the new user's int id.
        /// </summary>
        Task<int> CreateUserAsync(CreateUserRequest request);

        /// <summary>
        /// The authority level of a staff role, by the role's own id — what a position's power
        /// limit is compared against when a position is given, or when a card's history is read.
        /// </summary>
        Task<AuthorityLevel?> GetRoleAuthorityLevelAsync(int roleId);

        /// <summary>
        /// The seniority rank of a staff role, by the role's own id — what the "every worker hired
        /// before this one" question of pay progression reads, taken from where the person sits in
        /// the organisation rather than from how much power they hold. Null when the role carries no
        /// rank.
        /// </summary>
        Task<int?> GetRoleRankAsync(int roleId);

        /// <summary>
        /// Whether a staff or payroll code is free in the installation - and to whom, when not. Backs
        /// the Add People code field, so the code is settled while there is still something to do.
        /// </summary>
        Task<UserCodeAvailability> CheckEmployeeCodeAsync(string code);

        /// <summary>
        /// Each flag unlocks one group of fields: HR, bank, or payroll inputs. With a flag left
        /// false, that group is presumably left as it is. A PositionGiver is only needed when a
        /// position is being given.
        /// </summary>
        Task UpdateUserAsync(int id, UpdateUserRequest request, bool mayChangeHr = false,
            bool mayChangeBank = false, bool mayChangePayrollInputs = false,
            PositionGiver? positionGiver = null);

        /// <summary>
        /// Replaces the person's office contacts with the submitted rows: an id present updates its
        /// row, a new id inserts one, an absent existing row is deleted, and the Main flag is
        /// normalised to exactly one main contact when any exist.
        /// </summary>
        Task SaveContactsAsync(int userId, List<ContactDto> contacts);

        /// <summary>
        /// Licensing and compliance fields are saved through this separate call, outside
        /// UpdateUserAsync.
        /// </summary>
        Task UpdateStaffLicensingComplianceAsync(int id, UpdateStaffLicensingComplianceRequest request);

        /// <summary>
        /// Pending approvals and the approve and reject actions are keyed by the user account's
        /// Guid, not by the int user id.
        /// </summary>
        Task<List<PendingUserApprovalDto>> GetPendingApprovalsAsync();
        /// <summary>
        /// The approval request is optional, so a null request approves access with no further
        /// details.
        /// </summary>
        Task ApproveUserAccessAsync(Guid userAccountId, ApproveUserAccessRequest? request = null);
        Task RejectUserAccessAsync(Guid userAccountId);
    }
}

/*
 * Who may read a supervision; values rise as readers widen, and the short names alias them.
 */
namespace Raldalio.Core.Roster;

public enum SupervisionReadBy : byte
{
    Managers = 1,
    ManagersAndStaff = 2,
    ManagersStaffAndClient = 3,
    Supervisor = Managers,
    Staff = ManagersAndStaff,
    StaffAndClient = ManagersStaffAndClient,
}

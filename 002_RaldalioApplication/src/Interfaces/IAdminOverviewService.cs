/*
 * Contract for the admin and assistant dashboards and their to-do lists. It also marks a task's
 * run as done for a cycle key, undoes that mark, and sets the pay week. GetDashboardAsync defaults
 * to AdminDashboardPart.Whole, so a caller that names no part gets everything.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Manager;

namespace Raldalio.Application.Interfaces;

public interface IAdminOverviewService
{
    Task<List<ManagerToDoListRowDto>> GetToDoListAsync();
    Task<AdminDashboardDto> GetDashboardAsync(AdminDashboardReach reach, AdminDashboardPart part = AdminDashboardPart.Whole);
    Task<List<ManagerToDoListRowDto>> GetAuthorisationToDoListRowsAsync();
    Task<AssistantDashboardDto> GetAssistantDashboardAsync(bool authorisations, bool agreements);
    Task<bool> MarkRunDoneAsync(string taskKey, string cycleKey);
    Task<bool> UndoRunDoneAsync(string taskKey, string cycleKey);
    Task<bool> SetPayWeekAsync(int week);
}

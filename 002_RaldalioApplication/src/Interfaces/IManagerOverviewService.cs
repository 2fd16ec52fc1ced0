using Raldalio.Application.DTOs.Manager;

namespace Raldalio.Application.Interfaces;

// The active manager's to-do lists and dashboard, over every person the manager is Active or
// Temporary on:
//   GetToDoListAsync   — the to-do list rows.
//   GetDashboardAsync  — the dashboard for the chosen reach.
//   GetPlanChainAsync  — the plan chains for a batch of people, fetched apart from the
//                        dashboard so the grid paints first and the chains drop in after.
//
// Tenant is never a caller input — the execution context supplies it.
public interface IManagerOverviewService
{
    /// <summary>
    /// These three have no default body, so every implementation must supply them; the members
    /// below fall back to their defaults when not overridden.
    /// </summary>
    Task<List<ManagerToDoListRowDto>> GetToDoListAsync();
    Task<ManagerDashboardDto> GetDashboardAsync(GmDashboardReach reach);
    /// <summary>
    /// An empty batch of ids is passed on as it stands; this contract sets no rule for it.
    /// </summary>
    Task<List<SmClientDto>> GetPlanChainAsync(IReadOnlyCollection<int> clientIds);

    // The Assessment To Do list: people whose latest completed assessment has lapsed.
    Task<List<ManagerToDoListRowDto>> GetAssessmentToDoListRowsAsync();

    // The To Do list's exact people for one kind. Null = not known off this surface: the caller
    // falls back to the membership lookup.
    Task<IReadOnlyCollection<int>?> GetToDoListPeopleAsync(string kindKey)
        => Task.FromResult<IReadOnlyCollection<int>?>(null);

    // The per-person assessment deadlines for a set of people. Default = empty: the caller
    // fails open and no mask fires.
    Task<Dictionary<int, (DateTime? DaysPast, bool Scheduled)>> GetAssessmentDeadlinesAsync(
        IReadOnlyCollection<int> clientIds)
        => Task.FromResult(new Dictionary<int, (DateTime? DaysPast, bool Scheduled)>());

    // Exit Notice To Do list: people with an open exit notice. Default = no rows.
    Task<List<ManagerToDoListRowDto>> GetExitNoticeToDoListRowsAsync() => Task.FromResult(new List<ManagerToDoListRowDto>());

    // Exit Plan Declined list: exit plans that were declined. Default = no rows.
    Task<List<ManagerToDoListRowDto>> GetDeclinedExitToDoListRowsAsync() => Task.FromResult(new List<ManagerToDoListRowDto>());

    // Sent Payment list: payments that were sent; clearing an entry goes through
    // ClearApprovedPaymentAsync. Defaults = no rows, nothing cleared.
    Task<List<ManagerToDoListRowDto>> GetSentPaymentToDoListRowsAsync() => Task.FromResult(new List<ManagerToDoListRowDto>());
    /// <summary>
    /// False means nothing was cleared, which is also what an implementation without payment
    /// support reports.
    /// </summary>
    Task<bool> ClearApprovedPaymentAsync(int paymentInformationId) => Task.FromResult(false);
}

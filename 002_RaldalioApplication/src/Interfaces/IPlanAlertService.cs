using Raldalio.Application.DTOs.Plan;
using Raldalio.Core.Enums;
using Raldalio.Core.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The proactive nudges -- freshness and report-to-plan.
/// Guidance only: nothing here writes.
/// </summary>
public interface IPlanAlertService
{
    /// <summary>The role-aware to-do list.</summary>
    Task<List<Application.DTOs.Manager.ManagerToDoListRowDto>> ToDoListRowsAsync(CancellationToken cancellationToken = default);

    /// <summary>The specific durable alert behind a to-do row -- its heading and
    /// sub-list (which domain, which objective, which note, own plan or sub-plan).</summary>
    Task<PlanAlert> AlertAsync(
        int clientId,
        int objectiveId,
        MyPlanAlertKind kind,
        CancellationToken cancellationToken = default);

    /// <summary>Dismiss or reaffirm an alert. Refused where the note was KEPT.
    /// Returns the logged change wording, for the caller's audit line.</summary>
    Task<string> DismissAsync(
        int clientId,
        DismissPlanAlertRequest request,
        int userId,
        CancellationToken cancellationToken = default);

    /// <summary>The administrator's switches and cycle sizes.</summary>
    Task<PlanAlertSettingsDto> GetSettingsAsync(CancellationToken cancellationToken = default);

    /// <summary>Save the switches and cycle sizes. Returns the logged change wording.</summary>
    Task<string> UpdateSettingsAsync(
        UpdatePlanAlertSettingsRequest request,
        int userId,
        CancellationToken cancellationToken = default);
}

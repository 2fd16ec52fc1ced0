using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The client portal: a client's plan, dashboard and journals.
/// </summary>
public interface IClientPlanService
{
    /// <summary>The client's plan, for reading.</summary>
    Task<ClientPlanReadDto> GetPlanReadAsync(int clientId, bool readsJournals = true);

    /// <summary>
    /// The client's dashboard.
    /// </summary>
    Task<ClientDashboardDto> GetDashboardAsync(int clientId, double? authorisedHoursPerWeek = null);

    /// <summary>A page of the client's journals.</summary>
    Task<ClientJournalPageDto> GetJournalsAsync(int clientId, ClientJournalQuery query);

    /// <summary>True where the user is a client.</summary>
    Task<bool> IsClientAsync(int userId);
}

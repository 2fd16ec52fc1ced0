using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// What a client pays toward a service, over time.
/// </summary>
public interface IClientContributionService
{
    /// <summary>Every amount the client pays.</summary>
    Task<List<ClientContributionDto>> ListAsync(int clientId);

    /// <summary>Adds an amount; returns the client's amounts after it.</summary>
    Task<List<ClientContributionDto>> AddAsync(int clientId, AddClientContributionRequest request, ClientContributionSource source = ClientContributionSource.Manual);

    /// <summary>Deletes one amount; returns the client's amounts after it.</summary>
    Task<List<ClientContributionDto>> DeleteAsync(int clientId, int id);

    /// <summary>For every client id given, the amount in force on a day.</summary>
    Task<Dictionary<int, decimal>> InForceAsync(IEnumerable<int> clientIds, DateTime day);
}

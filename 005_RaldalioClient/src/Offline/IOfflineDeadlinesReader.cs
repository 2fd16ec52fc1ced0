using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Core.Offline.Copy;
using System.Collections.Immutable;

namespace Raldalio.Client.Offline;

/// <summary>What its users ask of NoOfflineDeadlinesReader and the other implementations.</summary>
public interface IOfflineDeadlinesReader
{
    Task<CopyRead<CopyDeadlines>> ReadAsync(CancellationToken cancellationToken = default);
}

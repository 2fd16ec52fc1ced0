using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Core.Offline.Copy;
using System.Collections.Immutable;

namespace Raldalio.Client.Offline;

/// <summary>What its users ask of NoOfflinePeopleReader and the other implementations.</summary>
public interface IOfflinePeopleReader
{
    Task<CopyPeoplePage> ReadAsync(CopyPeopleQuery query, CancellationToken cancellationToken = default);
}

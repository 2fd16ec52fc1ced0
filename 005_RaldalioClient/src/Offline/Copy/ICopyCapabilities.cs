using Microsoft.Extensions.Logging;
using Raldalio.Core.Offline;
using System.Collections.Concurrent;
using System.Text.Json;

namespace Raldalio.Client.Offline.Copy;

/// <summary>What its users ask of CopyCapabilities and the other implementations.</summary>
public interface ICopyCapabilities
{
    Task<CopyListsHonoured> ReadAsync(OfflineAccount account, TimeSpan maxAge, CancellationToken cancellationToken = default);
}

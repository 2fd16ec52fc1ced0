using Microsoft.Extensions.Logging;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using System.Text.Json.Serialization;

namespace Raldalio.Client.Offline.Items;

/// <summary>What its users ask of HeldDeviceBars and the other implementations.</summary>
public interface IHeldDeviceBars
{
    Task<HeldBarsRead> ReadAsync(OfflineAccount account, CancellationToken cancellationToken = default);
    Task<bool> BarAsync(OfflineAccount account, Guid deviceId, DateTime? serverUtc, CancellationToken cancellationToken = default);
}

using Microsoft.Extensions.Logging;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Sealing;
using System;
using System.Collections.Generic;

namespace Raldalio.Client.Offline.Items;

/// <summary>What its users ask of NoHeldItemsSetAside and the other implementations.</summary>
public interface IHeldItemsSetAside
{
    Task<HeldSetAsideRead> ListAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}

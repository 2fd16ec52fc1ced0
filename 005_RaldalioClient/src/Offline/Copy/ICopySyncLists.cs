/*
 * Declares the sync reads of an account's picks and recent opens, plus a prune of recent opens
 * across that account.
 */
using Microsoft.Extensions.Logging;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Application.Offline.Copy;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using System.Security.Cryptography;

namespace Raldalio.Client.Offline.Copy;

/// <summary>What its users ask of OfflineCopyLists and the other implementations.</summary>
public interface ICopySyncLists
{
    /// <summary>
    /// Both reads return nullable lists, so callers must tell a null reply apart from an empty
    /// list.
    /// </summary>
    Task<IReadOnlyList<string>?> PicksForSyncAsync(OfflineAccount account, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<CopyRecentOpen>?> RecentForSyncAsync(OfflineAccount account, CancellationToken cancellationToken = default);
    Task PruneRecentEverywhereAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}

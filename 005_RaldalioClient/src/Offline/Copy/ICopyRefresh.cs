/*
 * Declares how an offline copy is refreshed: a stop hook set once at init, then a plain run and a
 * signed run for an account and a mode string, both returning a CopyRefreshOutcome.
 */
using Microsoft.Extensions.Logging;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Raldalio.Core.Replay;
using System.Security.Cryptography;

namespace Raldalio.Client.Offline.Copy;

/// <summary>What its users ask of CopyRefresher and the other implementations.</summary>
public interface ICopyRefresh
{
    ICopyRefreshStop? Stop { get; init; }
    Task<CopyRefreshOutcome> RunAsync(OfflineAccount account, string mode, CancellationToken cancellationToken = default);
    /// <summary>
    /// standAside is an optional predicate that stays null unless the caller supplies one.
    /// </summary>
    Task<CopyRefreshOutcome> RunSignedAsync(OfflineAccount account, string mode, CancellationToken cancellationToken = default, Func<bool>? standAside = null);
}

/*
 * Exposes the read-only state of an offline sitting: its phase, the opened copy, the as-of point
 * and two UTC times. It raises Changed so that watchers can read that state again.
 */
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Offline.Copy;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Json;

namespace Raldalio.Client.Offline;

/// <summary>What its users ask of ClosedOfflineSitting and the other implementations.</summary>
public interface IOfflineSitting
{
    OfflineSittingPhase Phase { get; }
    IOpenedCopy? Copy { get; }
    CopyAsOf? AsOf { get; }
    DateTime? UsableUntilUtc { get; }
    DateTime? ClosesAtUtc { get; }
    event Action? Changed;
}

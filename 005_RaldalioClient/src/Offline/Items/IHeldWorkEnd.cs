/*
 * Declares the end-of-work handling for held offline items. It offers flags for active, discard
 * allowed and erase at end, a clock, the items still due to be told and the first erase time. It
 * also offers calls to mark items told, read typed text, send now, set aside and discard.
 */
using Microsoft.Extensions.Logging;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Sealing;
using System;
using System.Collections.Generic;

namespace Raldalio.Client.Offline.Items;

/// <summary>What its users ask of NoHeldWorkEnd and the other implementations.</summary>
public interface IHeldWorkEnd
{
    bool Active { get; }
    bool DiscardAllowed { get; }
    bool EraseAtEnd { get; }
    DateTime UtcNow { get; }
    IReadOnlyList<HeldItemView> DueToTell();
    DateTime? FirstEraseUtc();
    Task<int> MarkToldAsync(IReadOnlyCollection<Guid> itemIds, CancellationToken cancellationToken = default);
    Task<HeldTypedText?> TypedAsync(Guid itemId, CancellationToken cancellationToken = default);
    void SendNow();
    Task<HeldSetAsideRead> SetAsideAsync(CancellationToken cancellationToken = default);
    Task<HeldDiscardOutcome> DiscardAsync(Guid itemId, CancellationToken cancellationToken = default);
}

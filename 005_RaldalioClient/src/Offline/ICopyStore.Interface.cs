/*
 * Declares the sealed offline copy store, one account per call: status, reading and resealing the
 * key ring, opening the copy, resetting for a new PIN key, and erasing with a reason. OpenAsync
 * takes an already opened KeyRingOpened rather than a raw KeyRing, and its SealResult carries the
 * opened copy.
 */
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Raldalio.Client.Offline;

/// <summary>What its users ask of NoCopyStore and the other implementations.</summary>
public interface ICopyStore
{
    Task<CopyStatus> StatusAsync(OfflineAccount account, CancellationToken cancellationToken = default);
    Task<OfflineRead> ReadRingAsync(OfflineAccount account, CancellationToken cancellationToken = default);
    Task<SealResult<IOpenedCopy>> OpenAsync(OfflineAccount account, KeyRingOpened ring, CancellationToken cancellationToken = default);
    Task<OfflineWrite> ResealRingAsync(OfflineAccount account, KeyRing ring, CancellationToken cancellationToken = default);
    Task<OfflineWrite> ResetForNewPinKeyAsync(OfflineAccount account, CancellationToken cancellationToken = default);
    Task<bool> EraseAsync(OfflineAccount account, CopyEraseReason reason, CancellationToken cancellationToken = default);
}

/*
 * Declares the per-account store of copy metadata, which callers read whole or update by passing a
 * function from the stored meta to its replacement.
 */
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Raldalio.Core.Time;
using System.Text.Json.Serialization;

namespace Raldalio.Client.Offline;

/// <summary>What its users ask of NoCopyMetaStore and the other implementations.</summary>
public interface ICopyMetaStore
{
    /// <summary>
    /// HeldWork checks Found before taking Value's ServerHighWaterUtc as the latest server time
    /// seen.
    /// </summary>
    Task<OfflineRecordRead<CopyMeta>> ReadAsync(OfflineAccount account, CancellationToken cancellationToken = default);
    /// <summary>
    /// The change maps the current meta to the one kept; the returned meta may be null.
    /// </summary>
    Task<CopyMeta?> UpdateAsync(OfflineAccount account, Func<CopyMeta, CopyMeta> change, CancellationToken cancellationToken = default);
}

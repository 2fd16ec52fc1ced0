using System.Text.Json;
using System.Text.Json.Serialization;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline;

/// <summary>
/// The committed generation one copy has sealed so far, paired with the record that generation
/// committed. The two are read together so that a reader never sees the old number beside the new
/// record (or the reverse).
/// </summary>
public sealed record CopyStatus(int CommittedGeneration, CopyMeta? Meta)
{
    /// <summary>No kept copy: generation 0 and no record.</summary>
    public static CopyStatus None { get; } = new(0, null);
}

/// <summary>
/// The store for a computer that keeps no offline copy: every read finds nothing, a reseal reports
/// that nothing is kept, and a reset or removal has nothing to do and succeeds.
/// </summary>
public sealed class NoCopyStore : ICopyStore
{
    /// <summary>
    /// Generation 0 with no record means no copy, the same as CopyStatus.None.
    /// </summary>
    public Task<CopyStatus> StatusAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        Task.FromResult<CopyStatus>(CopyStatus.None);

    public Task<OfflineRead> ReadRingAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        Task.FromResult<OfflineRead>(OfflineRead.Absent);

    /// <summary>
    /// Opening fails as NotFound rather than throwing, so callers take the usual missing-copy path.
    /// </summary>
    public Task<SealResult<IOpenedCopy>> OpenAsync(OfflineAccount account, KeyRingOpened ring, CancellationToken cancellationToken = default) =>
        Task.FromResult<SealResult<IOpenedCopy>>(SealResult<IOpenedCopy>.Fail(SealFailure.NotFound, "this computer keeps no offline copy"));

    /// <summary>
    /// A reseal says nothing is kept, not that it succeeded, so a caller cannot take a key change
    /// as written to a copy.
    /// </summary>
    public Task<OfflineWrite> ResealRingAsync(OfflineAccount account, KeyRing ring, CancellationToken cancellationToken = default) =>
        Task.FromResult<OfflineWrite>(OfflineWrite.NotKept("This computer keeps no offline copy."));

    /// <summary>
    /// A reset or removal succeeds because there is nothing to clear, so sign-out and PIN changes
    /// go ahead.
    /// </summary>
    public Task<OfflineWrite> ResetForNewPinKeyAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        Task.FromResult<OfflineWrite>(OfflineWrite.Done);

    public Task<bool> EraseAsync(OfflineAccount account, CopyEraseReason reason, CancellationToken cancellationToken = default) =>
        Task.FromResult(true);
}

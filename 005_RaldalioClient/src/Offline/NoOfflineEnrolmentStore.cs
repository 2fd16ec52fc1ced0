using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Core.Offline;

namespace Raldalio.Client.Offline;

/// <summary>The byte layer without a disk to read bytes from: every read comes back absent,
/// the list is empty, and a write keeps nothing and names why.</summary>
public sealed class NoOfflineEnrolmentStore : IOfflineEnrolmentStore
{
    /// <summary>
    /// Every read reports Absent, never a damaged or empty record, so callers take the path of a
    /// computer that was never enrolled.
    /// </summary>
    public Task<OfflineRecordRead<OfflineEnrolmentRecord>> ReadAsync(OfflineAccount account,
        CancellationToken cancellationToken = default)
        => Task.FromResult(OfflineRecordRead<OfflineEnrolmentRecord>.Absent);

    public Task<IReadOnlyList<OfflineEnrolmentRecord>> ListAsync(CancellationToken cancellationToken = default)
        => Task.FromResult<IReadOnlyList<OfflineEnrolmentRecord>>(Array.Empty<OfflineEnrolmentRecord>());

    public Task<OfflineWrite> WriteAsync(OfflineEnrolmentRecord record,
        CancellationToken cancellationToken = default)
        => Task.FromResult<OfflineWrite>(OfflineWrite.NotKept("This computer keeps no offline enrolment."));

    /// <summary>
    /// Null tells the caller there was no record to change; the change delegate is never invoked.
    /// </summary>
    public Task<OfflineEnrolmentRecord?> UpdateAsync(OfflineAccount account,
        Func<OfflineEnrolmentRecord, OfflineEnrolmentRecord> change, CancellationToken cancellationToken = default)
        => Task.FromResult<OfflineEnrolmentRecord?>(null);

    /// <summary>
    /// Reports true, as though the removal succeeded, since there is nothing held that could
    /// remain.
    /// </summary>
    public Task<bool> RemoveAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => Task.FromResult(true);
}

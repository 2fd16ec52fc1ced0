using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline;

/// <summary>The enrolment records this client keeps for offline sign-in, one per account.</summary>
public interface IOfflineEnrolmentStore
{
    /// <summary>What is there, in the account's own words.</summary>
    /// <remarks>A file that opens as no enrolment for this account is
    /// <see cref="OfflineRecordRead{T}.NoneThatOpens"/>, never found.</remarks>
    Task<OfflineRecordRead<OfflineEnrolmentRecord>> ReadAsync(
        OfflineAccount account, CancellationToken cancellationToken = default);

    /// <summary>Every enrolment the index names that can be read.</summary>
    Task<IReadOnlyList<OfflineEnrolmentRecord>> ListAsync(CancellationToken cancellationToken = default);

    /// <summary>Keep <paramref name="record"/> as the enrolment for its account, then record the
    /// account in the index; done only when both happened.</summary>
    Task<OfflineWrite> WriteAsync(
        OfflineEnrolmentRecord record, CancellationToken cancellationToken = default);

    /// <summary>Change the record for <paramref name="account"/>, if there is one; the changed
    /// record, or null when nothing was written.</summary>
    Task<OfflineEnrolmentRecord?> UpdateAsync(
        OfflineAccount account, Func<OfflineEnrolmentRecord, OfflineEnrolmentRecord> change,
        CancellationToken cancellationToken = default);

    /// <summary>Remove the enrolment for <paramref name="account"/> and the files derived from it,
    /// then take the account out of the index; true once all of it is gone.</summary>
    Task<bool> RemoveAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}

/// <summary>What offline sign-in costs a computer that did not say yes to it: enrolments can still
/// be read, but none is written or changed.</summary>
public sealed class ReadOnlyOfflineEnrolmentStore(IOfflineEnrolmentStore inner) : IOfflineEnrolmentStore
{
    /// <summary>
    /// Every write is refused here without reaching _inner. Only reads, and the read inside
    /// RemoveAsync, are passed through to it.
    /// </summary>
    private readonly IOfflineEnrolmentStore _inner = inner ?? throw new ArgumentNullException(nameof(inner));

    /// <summary>Reading is still the inner store's to do — this only refuses the writes.</summary>
    public Task<OfflineRecordRead<OfflineEnrolmentRecord>> ReadAsync(
        OfflineAccount account, CancellationToken cancellationToken = default) => _inner.ReadAsync(account, cancellationToken);

    /// <summary>Listing is still the inner store's to do.</summary>
    public Task<IReadOnlyList<OfflineEnrolmentRecord>> ListAsync(CancellationToken cancellationToken = default) =>
        _inner.ListAsync(cancellationToken);

    /// <summary>Refused: offline sign-in is off on this computer.</summary>
    public Task<OfflineWrite> WriteAsync(
        OfflineEnrolmentRecord record, CancellationToken cancellationToken = default) =>
        Task.FromResult(OfflineWrite.NotKept("Offline sign-in is off on this computer."));

    /// <summary>No record is changed here, so nothing is written.</summary>
    public Task<OfflineEnrolmentRecord?> UpdateAsync(
        OfflineAccount account, Func<OfflineEnrolmentRecord, OfflineEnrolmentRecord> change,
        CancellationToken cancellationToken = default) =>
        Task.FromResult<OfflineEnrolmentRecord?>(null);

    /// <summary>Removable only when there is nothing there to remove: the test is still the inner
    /// store's to do, the refusal only to write.</summary>
    public async Task<bool> RemoveAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        (await _inner.ReadAsync(account, cancellationToken).ConfigureAwait(false)).Outcome == OfflineReadOutcome.Absent;
}

using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline;

/// <summary>What reading the index found — and whether it could be trusted to say
/// <em>no account is enrolled here</em>.
///
/// <para>Like <see cref="OfflineReadOutcome"/>, this deliberately carries no exception, so no caller
/// can be tempted to treat a file that could not be read the way they treat one that is not there:
/// <see cref="OfflineReadOutcome.Absent"/> is an answer, <see cref="OfflineReadOutcome.Failed"/> is
/// not.</para></summary>
public sealed record OfflineIndexRead(
    OfflineReadOutcome Outcome,
    IReadOnlyList<OfflineAccount> Accounts,
    string? Why)
{
    /// <summary>Nothing there.</summary>
    public static OfflineIndexRead None { get; } =
        new(OfflineReadOutcome.Absent, Array.Empty<OfflineAccount>(), Why: null);

    /// <summary>What the kept accounts are.</summary>
    public static OfflineIndexRead Of(IReadOnlyList<OfflineAccount> accounts) =>
        new(OfflineReadOutcome.Found, accounts ?? throw new ArgumentNullException(nameof(accounts)), Why: null);

    /// <summary>The read was refused, and says why. Never an answer about which accounts are kept
    /// on this machine.</summary>
    public static OfflineIndexRead Failed(string why) =>
        new(OfflineReadOutcome.Failed, Array.Empty<OfflineAccount>(), why);
}

/// <summary>Which accounts have an offline enrolment kept on this machine.</summary>
public interface IOfflineEnrolmentIndex
{
    /// <summary>Every account this client keeps on this machine.</summary>
    /// <remarks>Answering <see cref="OfflineReadOutcome.Absent"/> — and an empty list — means
    /// <em>no account kept here</em>. Answering <see cref="OfflineReadOutcome.Failed"/> means
    /// nothing could be said.</remarks>
    Task<OfflineIndexRead> ReadAsync(CancellationToken cancellationToken = default);

    /// <summary>Keep <paramref name="account"/>; yes if it already was.</summary>
    Task<OfflineWrite> AddAsync(OfflineAccount account, CancellationToken cancellationToken = default);

    /// <summary>Take <paramref name="account"/> out; vacuously so if it was not there.</summary>
    Task<OfflineWrite> RemoveAsync(OfflineAccount account, CancellationToken cancellationToken = default);
}

/// <summary>Switched off — keeps nothing and says so (see
/// <see cref="ReadOnlyOfflineEnrolmentStore"/>). Writing nothing is the point
/// there, so <see cref="AddAsync"/> refuses rather than pretending to have kept the account
/// somewhere.</summary>
public sealed class NoOfflineEnrolmentIndex : IOfflineEnrolmentIndex
{
    /// <summary>There is never anything to read.</summary>
    public Task<OfflineIndexRead> ReadAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult(OfflineIndexRead.None);

    /// <summary>Refused — this client keeps no offline enrolment, so it keeps no index of one.</summary>
    public Task<OfflineWrite> AddAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        Task.FromResult(OfflineWrite.NotKept("This computer keeps no offline enrolment."));

    /// <summary>Nothing to take out, so it is vacuously done.</summary>
    public Task<OfflineWrite> RemoveAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        Task.FromResult(OfflineWrite.Done);
}

/// <summary>The index in memory, for tests.</summary>
public sealed class MemoryOfflineEnrolmentIndex : IOfflineEnrolmentIndex
{
    /// <summary>
    /// Guards every replacement of _body. Bodies are immutable, so a reader always sees one whole
    /// body.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Starts as an empty index at the current format.
    /// </summary>
    private OfflineEnrolmentIndexBody _body = new();

    /// <summary>When set, reads answer <see cref="OfflineReadOutcome.Failed"/> and changes are
    /// refused.</summary>
    public bool RefuseReads { get; set; }

    /// <summary>What the table holds (or that it could not be read).</summary>
    public Task<OfflineIndexRead> ReadAsync(CancellationToken cancellationToken = default)
    {
        // Cancellation is checked before RefuseReads, so a cancelled read throws rather than
        // answering Failed.
        cancellationToken.ThrowIfCancellationRequested();

        // Answers Failed without taking the lock, because the table is not consulted.
        if (RefuseReads)
            return Task.FromResult(OfflineIndexRead.Failed("The file could not be read."));

        // An empty table answers None (Absent), never Found with an empty list. Either way it
        // would mean no account is kept here.
        lock (_gate)
            return Task.FromResult(_body.Accounts.Count == 0
                ? OfflineIndexRead.None
                : OfflineIndexRead.Of(_body.Accounts.Select(entry => entry.ToAccount()).ToList()));
    }

    /// <summary>Adds the account to the table.</summary>
    public Task<OfflineWrite> AddAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        Change(account, body => body.With(account), cancellationToken);

    /// <summary>Takes the account out of the table.</summary>
    public Task<OfflineWrite> RemoveAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        Change(account, body => body.Without(account), cancellationToken);

    /// <summary>
    /// Shared by AddAsync and RemoveAsync, so both refuse for the same reasons and in the same
    /// order.
    /// </summary>
    private Task<OfflineWrite> Change(
        OfflineAccount account, Func<OfflineEnrolmentIndexBody, OfflineEnrolmentIndexBody> change,
        CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // An incomplete account is refused before the table is looked at.
        if (!account.IsComplete)
            return Task.FromResult(OfflineWrite.NotKept("The path is not one this store keeps."));

        // Checked after completeness. An incomplete account is refused for its path even while
        // reads are refused.
        if (RefuseReads)
            return Task.FromResult(OfflineWrite.NotKept("The file could not be read."));

        // The read-change-replace happens under the lock, so two adds at once cannot lose one
        // another's account.
        lock (_gate)
            _body = change(_body);

        // Done even when the change left the body as it was. Adding a kept account, or removing an
        // absent one, still succeeds.
        return Task.FromResult(OfflineWrite.Done);
    }
}

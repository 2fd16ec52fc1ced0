using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline.Copy;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Items;

/// <summary>What one check of the sent journal against the API's epoch found.</summary>
/// <param name="Settled">False when the check could not finish this time: the journal
/// would not be read or written, or the API did not answer. The next check asks again.</param>
/// <param name="BackToWaiting">Sent entries whose request the API does not hold and whose
/// held item was put back to waiting, to be sent again.</param>
/// <param name="ToNeedsYou">Sent entries whose request the API does not hold and that
/// have no held item left to send again; they now need the person.</param>
/// <param name="StillThere">Sent entries whose request the API still holds.</param>
public sealed record EpochWatchResult(bool Settled, int BackToWaiting = 0, int ToNeedsYou = 0, int StillThere = 0)
{
    /// <summary>It finished and found nothing to settle.</summary>
    public static EpochWatchResult Nothing { get; } = new(Settled: true);

    /// <summary>
    /// Not settled: the next check asks the API again.
    /// </summary>
    public static EpochWatchResult NotNow { get; } = new(Settled: false);
}

/// <summary>Checks the journal's sent entries against the API when the data set's epoch
/// or the API's start has changed, putting back to waiting what the API never received
/// and marking for the person what cannot be sent again.</summary>
public sealed class SentJournalEpochWatch
{
    /// <summary>
    /// Each call to the verifier asks about at most 100 request keys; 250 keys take three calls
    /// (100, 100 and 50).
    /// </summary>
    private const int MaxReceiptsPerCall = 100;

    private readonly SentJournal _journal;
    private readonly HeldItemStore _store;
    private readonly IReceiptVerifier _verifier;
    private readonly ILogger<SentJournalEpochWatch>? _logger;

    public SentJournalEpochWatch(SentJournal journal, HeldItemStore store, IReceiptVerifier verifier,
        ILogger<SentJournalEpochWatch>? logger = null)
    {
        _journal = journal ?? throw new ArgumentNullException(nameof(journal));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _verifier = verifier ?? throw new ArgumentNullException(nameof(verifier));
        _logger = logger;
    }

    /// <summary>Settle the journal's sent entries against the epoch the API named, asking
    /// the API under <paramref name="session"/> which requests it still holds. Only held
    /// items in <paramref name="items"/> are put back to waiting.</summary>
    public async Task<EpochWatchResult> CheckAsync(OfflineAccount account, Guid session, EpochSaid? said,
        IReadOnlyList<HeldItemEntry> items, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(items);
        if (said is null)
            return EpochWatchResult.Nothing;  // no epoch was named: there is nothing to check against

        var read = await _journal.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (read.NotThisBuilds)
            return EpochWatchResult.Nothing;  // written by a newer build: its entries are that build's to settle
        if (!read.Read && !read.NeverOpens)
            return EpochWatchResult.NotNow;   // it could not be read this time: neither settled nor set aside

        var file = read.File;
        // This only skips the API call. The hearing and a start the file has not recorded yet are
        // still written.
        if (file.CheckedAgainst(said))
        {
            // Already checked against this epoch: asking again finds what the last check
            // found. Only the hearing, and a start not yet named, are written down.
            if (file.HasHeard(said) && (said.StartId is null || file.Start is not null))
                return EpochWatchResult.Nothing;

            return new EpochWatchResult(await _journal.ChangeAsync(account,
                current => current.Hearing(said) with { Start = current.Start ?? said.StartId },
                cancellationToken).ConfigureAwait(false));
        }

        // Before any epoch has been recorded, there is nothing to compare against, so no keys are
        // checked. The epoch is still recorded below.
        var keys = file.Epoch is null ? [] : file.Entries.Where(e =>
                e.State == SentJournalState.Sent && !UnderThis(e, said)).Select(e => e.RequestKey)
            .Distinct(StringComparer.Ordinal).ToList();

        var missing = new HashSet<string>(StringComparer.Ordinal);
        var found = new HashSet<string>(StringComparer.Ordinal);
        foreach (var chunk in keys.Chunk(MaxReceiptsPerCall))
        {
            var read2 = await _verifier.VerifyReceiptsAsync(chunk, session, cancellationToken).ConfigureAwait(false);
            // Any call that is not answered stops the whole check before anything is written.
            // Items already put back stay waiting, and the next check asks again.
            if (read2.Status != VerifyReceiptsStatus.Answered)
                return EpochWatchResult.NotNow;
            foreach (var (key, verdict) in read2.Statuses)
                (string.Equals(verdict.State, "Found", StringComparison.Ordinal) ? found : missing).Add(key);
        }

        // A held item under a request the API does not have goes back to waiting, and
        // its journal entry is dropped; a missing request with no held item left is
        // marked for the person instead.
        var back = new HashSet<string>(StringComparer.Ordinal);
        foreach (var key in missing)
        {
            var entry = items.FirstOrDefault(e => string.Equals(e.Record.IdempotencyKey, key, StringComparison.Ordinal));
            // A missing key with no held item in the list is not put back to waiting; it is marked
            // for the person below.
            if (entry is null)
                continue;
            var record = await _store.UpdateAsync(account, entry, r => r with
            {
                State = HeldItemState.Waiting, Attempts = 0, LastServerSaid = null
            }, cancellationToken).ConfigureAwait(false);
            // A failed store update stops the check before the journal changes, so that entry
            // stays Sent and is asked about again next time.
            if (record is null)
                return EpochWatchResult.NotNow;
            back.Add(key);
        }

        // This counts missing keys that had no held item to put back. Entries that are no longer
        // Sent when the journal is rewritten are not re-marked, so this number can exceed the
        // entries actually marked.
        var toNeedsYou = missing.Count - back.Count;
        var settled = await _journal.ChangeAsync(account, current => current.Hearing(said) with
        {
            Epoch = said.EpochId, Start = said.StartId ?? current.Start,
            Entries = current.Entries.Where(e => !back.Contains(e.RequestKey)).Select(e =>
                missing.Contains(e.RequestKey) && e.State == SentJournalState.Sent
                    ? e with { State = SentJournalState.NeedsYou, Code = "RECEIPT_MISSING" }
                    : found.Contains(e.RequestKey) ? e with { Epoch = said.EpochId, Start = said.StartId ?? e.Start } : e).ToList()
        }, cancellationToken).ConfigureAwait(false);
        if (!settled)
            return EpochWatchResult.NotNow;

        if (keys.Count > 0)
            _logger?.LogInformation("The data set's epoch or the API's start changed: {Found} sent still there, {Back} to send again, {NeedsYou} to the person", found.Count, back.Count, toNeedsYou);
        return new EpochWatchResult(Settled: true, BackToWaiting: back.Count, ToNeedsYou: toNeedsYou, StillThere: found.Count);
    }

    /// <summary>Whether the entry was last confirmed under the epoch, and the start when
    /// one is named, that the API now reports.</summary>
    private static bool UnderThis(SentJournalEntry entry, EpochSaid said) =>
        string.Equals(entry.Epoch, said.EpochId, StringComparison.OrdinalIgnoreCase)
        && (said.StartId is null || string.Equals(entry.Start, said.StartId, StringComparison.OrdinalIgnoreCase));
}

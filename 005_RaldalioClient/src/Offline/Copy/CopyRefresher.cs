using System.Security.Cryptography;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Raldalio.Core.Replay;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// One offline-copy refresh: the device checks in, writes the pages the server sent,
/// commits the manifest that names them, acknowledges and tidies. The server is the
/// authority; every answer is checked before anything it carries is written.
/// <para>
/// A refresh runs either for the signed-in session (<see cref="RunAsync"/>) or signed by
/// the enrolled device key alone while no session is present (<see cref="RunSignedAsync"/>).
/// </para>
/// </summary>
public sealed partial class CopyRefresher : ICopyRefresh, ICopySignedRefresh
{
    /// <summary>
    /// The most pages one refresh asks for, and the most pages one answer may carry.
    /// </summary>
    public const int MaxPages = 64;

    /// <summary>The most pages one answer may carry.</summary>
    public const int MaxPagesPerAnswer = 64;

    /// <summary>
    /// The most times a later page is asked again because the server answered busy (429).
    /// </summary>
    public const int MaxBusyWaits = 8;

    /// <summary>The outcome code for a key ring in a format this build does not read.</summary>
    public const string RingFormatCode = "RING_FORMAT";

    /// <summary>
    /// The outcome code when another process committed the copy while this refresh ran;
    /// the refresh then commits nothing.
    /// </summary>
    public const string MovedOnCode = "COPY_MOVED_ON";

    /// <summary>The call code when a request could not be signed.</summary>
    public const string NotSignedCode = "NOT_SIGNED";

    private readonly ISessionStorage _session;
    private readonly IViewingAs _viewingAs;
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly IOfflineFiles _files;
    private readonly IOfflineLocalKeys _keys;
    private readonly ICopyMetaStore _meta;
    private readonly OfflineCopyStore _store;
    private readonly IPinKeySource _pinKeys;
    private readonly IDeviceSignerSource _signers;
    private readonly ICopySyncClient _client;
    private readonly ICopyCapabilities _capabilities;
    private readonly ICopySyncLists _lists;
    private readonly ICopyRefreshPacer _pacer;
    private readonly CopyEpochs _epochs;
    private readonly CopyStoreOptions _options;
    private readonly TimeProvider _clock;
    private readonly ILogger<CopyRefresher> _logger;
    // At most one refresh per process: a second call while one is under way is skipped.
    private readonly SemaphoreSlim _running = new(1, 1);

    public CopyRefresher(
        ISessionStorage session,
        IViewingAs viewingAs,
        IOfflineEnrolmentStore enrolments,
        IOfflineFiles files,
        IOfflineLocalKeys keys,
        ICopyMetaStore meta,
        OfflineCopyStore store,
        IPinKeySource pinKeys,
        IDeviceSignerSource signers,
        ICopySyncClient client,
        ICopyCapabilities capabilities,
        ICopySyncLists lists,
        ICopyRefreshPacer pacer,
        CopyEpochs epochs,
        CopyStoreOptions options,
        TimeProvider? clock = null,
        ILogger<CopyRefresher>? logger = null)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _viewingAs = viewingAs ?? throw new ArgumentNullException(nameof(viewingAs));
        _enrolments = enrolments ?? throw new ArgumentNullException(nameof(enrolments));
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _keys = keys ?? throw new ArgumentNullException(nameof(keys));
        _meta = meta ?? throw new ArgumentNullException(nameof(meta));
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _pinKeys = pinKeys ?? throw new ArgumentNullException(nameof(pinKeys));
        _signers = signers ?? throw new ArgumentNullException(nameof(signers));
        _client = client ?? throw new ArgumentNullException(nameof(client));
        _capabilities = capabilities ?? throw new ArgumentNullException(nameof(capabilities));
        _lists = lists ?? throw new ArgumentNullException(nameof(lists));
        _pacer = pacer ?? throw new ArgumentNullException(nameof(pacer));
        _epochs = epochs ?? throw new ArgumentNullException(nameof(epochs));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _clock = clock ?? TimeProvider.System;
        _logger = logger!;
    }

    /// <summary>
    /// The device's stop orders, when this process has them wired —
    /// <see langword="null"/> leaves them to the next refresh.
    /// </summary>
    public ICopyRefreshStop? Stop { get; init; }

    public Task<CopyRefreshOutcome> RunAsync(OfflineAccount account, string mode,
        CancellationToken cancellationToken = default) =>
        RunCoreAsync(account, mode, signedAlone: false, standAside: null, cancellationToken);

    public Task<CopyRefreshOutcome> RunSignedAsync(OfflineAccount account, string mode,
        CancellationToken cancellationToken = default, Func<bool>? standAside = null) =>
        RunCoreAsync(account, mode, signedAlone: true, standAside, cancellationToken);

    /// <summary>
    /// The two openings' shared run: the single-flight semaphore, the refresh lock, the
    /// refresh and its log line.
    /// </summary>
    private async Task<CopyRefreshOutcome> RunCoreAsync(OfflineAccount account, string mode,
        bool signedAlone, Func<bool>? standAside, CancellationToken cancellationToken)
    {
        if (!CopySyncModes.IsMode(mode))
        {
            throw new ArgumentException("A refresh is narrow or full.", nameof(mode));
        }

        // WaitAsync with a zero timeout never queues: a second refresh in this process returns at
        // once as skipped, and Release in the finally runs only for the call that won.
        if (!await _running.WaitAsync(0, cancellationToken).ConfigureAwait(false))
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.AlreadyRunning);
        }

        try
        {
            // Taken around the whole run where the account is complete, so a second process
            // can't be refreshing the same copy at the same time.
            using var whole = account.IsComplete
                ? await _files.TryLockAsync(
                    account, OfflineLock.Refresh, OfflineLocks.RefreshWait, cancellationToken).ConfigureAwait(false)
                : null;
            // An incomplete account takes no cross-process lock and goes ahead; only a complete
            // account whose lock was not won within the wait is skipped.
            if (account.IsComplete && whole is null)
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.AlreadyRunning);
            }

            var outcome = await RefreshAsync(account, mode, signedAlone, standAside, cancellationToken).ConfigureAwait(false);
            // Routine skips are not worth a line; anything that happened is.
            if (outcome.Ending is not CopyRefreshEnding.Skipped)
            {
                _logger?.LogInformation(
                    "Offline copy refresh ({Mode}{Alone}) ended {Ending} {Code} at generation {Generation}, {People} people, acknowledged {Acknowledged}",
                    mode,
                    signedAlone ? ", signed alone" : string.Empty,
                    outcome.Ending,
                    outcome.Code,
                    outcome.Generation,
                    outcome.People,
                    outcome.Acknowledged);
            }

            return outcome;
        }
        finally
        {
            _running.Release();
        }
    }

    /// <summary>
    /// Local UTC from the injected clock, so tests can move time; nonce leases and quiet-band
    /// checks both read it.
    /// </summary>
    private DateTime Now => _clock.GetUtcNow().UtcDateTime;

    /// <summary>How long before a nonce's term runs out it is no longer used.</summary>
    public static readonly TimeSpan NonceMargin = TimeSpan.FromSeconds(30);

    /// <summary>However far out a nonce runs, it is kept no longer than this.</summary>
    public static readonly TimeSpan MaxNonceLife = TimeSpan.FromMinutes(10);

    /// <summary>
    /// A page the server answered, and its sealed bytes — kept together so the bytes
    /// written are the bytes that were checked.
    /// </summary>
    private sealed record CheckedPage(CopyPageDto Page, byte[] Sealed);

    /// <summary>
    /// The nonce an answer carried for the next call, and the local time until which it may
    /// still be used.
    /// </summary>
    private sealed record NonceLease(string Nonce, DateTime UsableUntilUtc)
    {
        /// <summary>
        /// The lease the answer's fields earn, if any: the nonce's term (capped at
        /// <see cref="MaxNonceLife"/>) counted from when the call was sent, less
        /// <see cref="NonceMargin"/>. A term no longer than the margin earns none.
        /// </summary>
        public static NonceLease? Of(string? nonce, DateTime? expiresUtc, DateTime serverUtc,
            DateTime sentAtUtc)
        {
            // A lease needs both a nonce and an expiry; either one missing makes the next call ask
            // for a fresh challenge.
            if (string.IsNullOrEmpty(nonce) || expiresUtc is not { } expires)
            {
                return null;
            }

            // The term is measured on the server's clock and then laid onto the local send time,
            // so a skew between the clocks does not stretch or shrink it.
            var term = expires - serverUtc;
            if (term > MaxNonceLife)
            {
                term = MaxNonceLife;
            }

            // Example: a term of 5 minutes sent at 12:00:00 local gives a lease usable until
            // 12:04:30; a term of 20 minutes is capped to 10 and gives 12:09:30; a term of 30
            // seconds or less gives no lease.
            return term <= NonceMargin
                ? null
                : new NonceLease(nonce, sentAtUtc + term - NonceMargin);
        }
    }

    /// <summary>What one run is working from — fixed at its start, checked on every move.</summary>
    private sealed class Run(
        OfflineAccount account,
        OfflineEnrolmentRecord enrolment,
        RsaPublicKey pinKey,
        ISigner signer,
        string namingKeyId,
        CommittedCopy committed,
        CopyManifestRecord held,
        int pendingWraps,
        string mode,
        IReadOnlyList<string> picks,
        IReadOnlyList<CopyRecentOpen> recent,
        int epoch,
        bool signedAlone,
        Func<bool>? standAside)
    {
        /// <summary>
        /// Asked on each move of a signed refresh; when it answers true the refresh steps aside.
        /// </summary>
        public Func<bool>? StandAside { get; } = standAside;

        /// <summary>
        /// Whether this refresh is signed by the device key alone (<see cref="RunSignedAsync"/>)
        /// rather than run for the session (<see cref="RunAsync"/>).
        /// </summary>
        public bool SignedAlone { get; } = signedAlone;

        public OfflineAccount Account { get; } = account;
        public OfflineEnrolmentRecord Enrolment { get; } = enrolment;
        public RsaPublicKey PinKey { get; } = pinKey;
        public ISigner Signer { get; } = signer;
        public string NamingKeyId { get; } = namingKeyId;
        public CommittedCopy Committed { get; } = committed;
        public CopyManifestRecord Held { get; } = held;
        public int PendingWraps { get; } = pendingWraps;
        public string Mode { get; } = mode;
        public IReadOnlyList<string> Picks { get; } = picks;
        public IReadOnlyList<CopyRecentOpen> Recent { get; } = recent;
        public int Epoch { get; } = epoch;

        /// <summary>
        /// The fields below are filled from checked answers as the pages arrive; Restart clears
        /// them all except Removed and ServerHighWater.
        /// </summary>
        public int? Generation { get; set; }
        public bool? ReplaceWhole { get; set; }
        public CopyGrant? Grant { get; set; }
        public CopyGrant? LastGrant { get; set; }
        public DateTime? ServerHighWater { get; set; }
        public WrappedKey? CopyKey { get; set; }
        public bool KeyAdded { get; set; }

        /// <summary>The pages of a checked answer, with their sealed bytes, and its removals.</summary>
        public (IReadOnlyList<CheckedPage> Pages, IReadOnlyList<string> Removals) Answer { get; set; }
            = ([], []);

        /// <summary>Pages this run wrote but has not committed yet.</summary>
        public Dictionary<(string, string), CopyManifestRecordEntry> Written { get; } = new();

        /// <summary>
        /// Keys removed by answers in this run; Manifest drops them from the held entries unless a
        /// later page wrote them again.
        /// </summary>
        public HashSet<(string, string)> Removed { get; } = [];
        public string? AckToken { get; set; }

        /// <summary>
        /// The nonce the last answer carried for the next call, while it may still be used;
        /// <c>null</c> makes the next call ask the server for a fresh one first.
        /// </summary>
        public NonceLease? Lease { get; set; }

        /// <summary>
        /// Back to the start of the pages, for a refresh asked again from the top.
        /// </summary>
        public void Restart()
        {
            Generation = null;
            ReplaceWhole = null;
            Grant = null;
            LastGrant = null;
            CopyKey = null;       // read again from the fresh grant
            KeyAdded = false;     // the retry adds the key again, once
            Answer = ([], []);
            Written.Clear();
            AckToken = null;
            Lease = null;
        }

        /// <summary>
        /// Order matters: held entries (skipped when the copy is replaced whole), then removals,
        /// then written pages, so a page written in this run wins over a removal of the same key.
        /// </summary>
        public CopyManifestRecord Manifest(bool replaceWhole)
        {
            var entries = new Dictionary<(string, string), CopyManifestRecordEntry>();
            if (!replaceWhole)
            {
                foreach (var e in Held.Entries)
                {
                    entries[(e.Kind, e.Name)] = e;
                }
            }

            foreach (var gone in Removed)
            {
                entries.Remove(gone);
            }

            foreach (var (_, e) in Written)
            {
                entries[(e.Kind, e.Name)] = e;
            }

            // Generation is set by the first checked answer; PagesAsync returns null only after an
            // answer passed Check, so it is never null here.
            return new CopyManifestRecord { Generation = Generation!.Value, Entries = CopyManifestRecord.Ordered(entries.Values) };
        }
    }

    private async Task<CopyRefreshOutcome> RefreshAsync(
        OfflineAccount account,
        string mode,
        bool signedAlone,
        Func<bool>? standAside,
        CancellationToken cancellationToken)
    {
        // Whatever the last erasure left in the recent lists is gone before anything reads it.
        await _lists.PruneRecentEverywhereAsync(account, cancellationToken).ConfigureAwait(false);

        if (signedAlone)
        {
            // A signed refresh runs only while no session is present.
            if (_session.SessionId is not null)
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.NotThisSession);
            }

            if (standAside?.Invoke() is true)
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.StoodAside);
            }
        }
        else
        {
            // Nothing is refreshed while an administrator is viewing as this user.
            if (_viewingAs.IsViewingAs)
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.ViewingAs);
            }

            // Someone else may have taken this device and its copy.
            if (!IsThisSession(account))
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.NotThisSession);
            }
        }

        // A full refresh is held during the quiet band.
        if (mode == "full" && CopyTiming.InQuietBand(Now))
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.QuietBand);
        }

        var enrolled = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (!enrolled.Found || enrolled.Value.Account != account || enrolled.Value.DeviceId == Guid.Empty)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.NotEnrolled);
        }

        var enrolment = enrolled.Value;
        if (enrolment.Status != OfflineDeviceStatus.Active)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.NotActive);
        }

        // The device's stop orders act before anything else the file holds is considered.
        if (Stopped(enrolment))
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.Revoked);
        }

        if (enrolment.PinKeyReplacePending)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.PinKeyReplacePending);
        }

        var free = await _files.FreeBytesAsync(cancellationToken).ConfigureAwait(false);
        // Below 200 MiB free (209,715,200 bytes) no refresh starts; a null free-space reading does
        // not block it.
        if (free is { } freeBytes && freeBytes < 209_715_200L)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.LowDisk);
        }

        // The id of the naming key in hand must match the one the enrolment recorded.
        var namingKeyId = await NamingKeyIdAsync(account, cancellationToken).ConfigureAwait(false);
        if (namingKeyId is null || !string.Equals(namingKeyId, enrolment.NamingKeyId, StringComparison.Ordinal))
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.NamingKeyChanged);
        }

        var pinKey = await _pinKeys.CurrentAsync(account, cancellationToken).ConfigureAwait(false);
        if (pinKey is null)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.NoPinKey);
        }

        var signer = await _signers.CurrentAsync(cancellationToken).ConfigureAwait(false);
        // The key id is compared as a string, ordinally, with the one the enrolment stored.
        if (signer is null || !string.Equals(signer.PublicKeyId.ToString(), enrolment.DeviceKeyId, StringComparison.Ordinal))
        {
            // No device key here, or a key other than the one the enrolment recorded.
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.NoDeviceKey);
        }

        var epoch = _epochs.Of(account);
        var committed = await _store.ReadCommittedAsync(account, cancellationToken).ConfigureAwait(false);
        if (committed.Failure is not null)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.ReadFailed);
        }

        // A copy made under another PIN key can't be opened any more; it is reset and
        // replaced whole.
        if (committed.Held
            && !string.Equals(committed.Meta.PinKeyId, pinKey.Id.ToString(), StringComparison.Ordinal))
        {
            var reset = await _store.ResetForNewPinKeyAsync(account, cancellationToken).ConfigureAwait(false);
            if (!reset.Kept)
            {
                return new CopyRefreshOutcome(CopyRefreshEnding.NotKept);
            }

            // The reset moves the account's epoch on, so it is read again here; otherwise
            // StillOurs would at once treat this run as erased.
            epoch = _epochs.Of(account);
            committed = CommittedCopy.None(null);
        }

        var ringRead = await _files.ReadAsync(account, "offline/keyring.bin", cancellationToken).ConfigureAwait(false);
        if (ringRead.Outcome is OfflineReadOutcome.Failed)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.ReadFailed);
        }

        // Layout, not decryption: the PIN isn't available at refresh time, so this reads no
        // key's value.
        KeyRingFile.Layout? layout = null;
        // A missing ring leaves the state null, which a held copy treats as a ring that no longer
        // opens it.
        KeyRingFileState? ringState = ringRead.Found
            ? KeyRingFile.StateOf(ringRead.Bytes, pinKey.Id, out layout)
            : null;
        if (ringState == KeyRingFileState.NewerFormat)
        {
            return new CopyRefreshOutcome(CopyRefreshEnding.FormatMismatch, Code: RingFormatCode);
        }

        // A committed copy the ring no longer opens is reset and replaced whole.
        if (committed.Held && ringState != KeyRingFileState.ThisPinKey)
        {
            var reset = await _store.ResetForLostRingAsync(account, cancellationToken).ConfigureAwait(false);
            if (!reset.Kept)
            {
                return new CopyRefreshOutcome(CopyRefreshEnding.NotKept, Code: "RING_NOT_KEPT");
            }

            _logger?.LogWarning("The offline copy's key ring no longer opened it; the copy was reset and is replaced whole");
            epoch = _epochs.Of(account);
            committed = CommittedCopy.None(null);
            layout = null;
        }

        // Pending wraps are reported only when the ring is wrapped to the current PIN key; after a
        // reset the layout is cleared and the count is zero.
        var pendingWraps = layout is not null && layout.RingKeyWrappedTo == pinKey.Id
            ? layout.Pending.Count
            : 0;

        var held = await OnDiskAsync(account, committed, cancellationToken).ConfigureAwait(false);
        if (held is null)
        {
            return CopyRefreshOutcome.Skipped(CopyRefreshSkip.ReadFailed);
        }

        // A signed refresh sends both lists; the session's refresh sends those the
        // capabilities honour.
        var honoured = signedAlone
            ? new CopyListsHonoured(CopyListState.On, CopyListState.On)
            : await _capabilities.ReadAsync(account, TimeSpan.Zero, cancellationToken).ConfigureAwait(false);
        // An honoured list that cannot be read skips the whole refresh rather than sending an
        // empty list the server would take as cleared.
        var picks = Array.Empty<string>() as IReadOnlyList<string>;
        if (honoured.Picks is CopyListState.On)
        {
            var ownPicks = await _lists.PicksForSyncAsync(account, cancellationToken).ConfigureAwait(false);
            if (ownPicks is null)
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.ReadFailed);
            }

            picks = ownPicks;
        }

        var recent = Array.Empty<CopyRecentOpen>() as IReadOnlyList<CopyRecentOpen>;
        if (honoured.Recent is CopyListState.On)
        {
            var own = await _lists.RecentForSyncAsync(account, cancellationToken).ConfigureAwait(false);
            if (own is null)
            {
                return CopyRefreshOutcome.Skipped(CopyRefreshSkip.ReadFailed);
            }

            recent = own;
        }

        var run = new Run(
            account, enrolment, pinKey, signer, namingKeyId, committed, held,
            pendingWraps, mode, picks, recent, epoch, signedAlone, standAside);

        // RESUME_EXPIRED earns one restart from the top; a second one ends the refresh with that
        // outcome.
        var attempt = 0;
        while (true)
        {
            var step = await PagesAsync(run, cancellationToken).ConfigureAwait(false);
            if (step is null)
            {
                break; // done — the last page carried the acknowledgment token
            }

            if (step.Code == "RESUME_EXPIRED" && attempt == 0)
            {
                // Asked again once from the top; every answer is checked again.
                run.Restart();
                attempt++;
                continue;
            }

            return step; // the outcome of the move that could go no further
        }

        return await CommitAsync(run, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// The refresh's pages: each one is a signed request, and each answer is checked before
    /// anything is written. A busy server on a later page is waited for and asked again,
    /// a bounded number of times.
    /// </summary>
    /// <returns><see langword="null"/> when the pages are finished; otherwise the move that could go no further.</returns>
    private async Task<CopyRefreshOutcome?> PagesAsync(Run run, CancellationToken cancellationToken)
    {
        // Each pass of PagesAsync, including a restart, starts with no resume token, so the first
        // request always asks from the top.
        string? resume = null;
        var busyWaits = 0;
        var page = 0;

        // The page counter rises only on answered pages; busy waits are counted apart, so a
        // refresh makes at most 64 answered calls plus 8 busy retries.
        while (page < MaxPages)
        {
            // The refresh's owner may have gone away while it was reading.
            if (StillOurs(run) is { } gone)
            {
                return gone;
            }

            var request = new CopySyncRequest(
                CopyFormat: 1,
                CopySchema: 1,
                CommittedGeneration: run.Committed.Generation,
                PinKeyId: run.PinKey.Id.ToString(),
                NamingKeyId: run.NamingKeyId,
                PendingWraps: run.PendingWraps,
                Mode: run.Mode,
                Manifest: run.Held.ToWire(),
                Picks: run.Picks,
                Recent: run.Recent,
                ResumeToken: resume);

            var posted = await SendSignedAsync(
                run,
                _client.Routes.Sync(run.Enrolment.DeviceId),
                OfflineCopyJson.Serialize(request),
                (deviceId, body, ct) => _client.SyncAsync(deviceId, body, ct),
                cancellationToken).ConfigureAwait(false);
            var (call, sentAt) = posted;
            if (!call.Answered)
            {
                // Busy on a later page: waited for and asked again from the resume token.
                // The first page ends the refresh on a busy answer like any other.
                if (call.Status is 429 && resume is not null && busyWaits < MaxBusyWaits)
                {
                    busyWaits++;
                    await Task.Delay(CopyCodes.BusyWait(call.RetryAfter), _clock, cancellationToken).ConfigureAwait(false);
                    await _pacer.WaitForTurnAsync(cancellationToken).ConfigureAwait(false);
                    continue;
                }

                return await EndedAsync(run, call, cancellationToken).ConfigureAwait(false);
            }

            var answer = call.Value!;
            if (Check(run, answer) is { } refused)
            {
                return refused;
            }

            if (await WriteAnswerAsync(run, answer, cancellationToken).ConfigureAwait(false) is { } kept)
            {
                return kept;
            }

            // Leases come only from answers that passed both Check and the write; a refused or
            // unwritten answer leaves the lease null from SendSignedAsync.
            run.Lease = NonceLease.Of(answer.NextNonce, answer.NextNonceExpiresUtc,
                answer.Grant!.ServerUtc, sentAt);
            if (answer.Done)
            {
                run.AckToken = answer.AckToken;
                return null;
            }

            resume = answer.ResumeToken;
            page++;
            await _pacer.WaitForTurnAsync(cancellationToken).ConfigureAwait(false);
        }

        return new CopyRefreshOutcome(CopyRefreshEnding.Failed, Code: "TOO_MANY_PAGES");
    }

    /// <summary>
    /// One signed request: bound to a nonce — the one the last answer carried while it may
    /// still be used, else a fresh one from a challenge — and signed with the device key.
    /// A first refusal as DEVICE_NOT_CONFIRMED is asked again once.
    /// </summary>
    private async Task<(CopyCall<T> Call, DateTime SentAt)> SendSignedAsync<T>(
        Run run,
        string path,
        byte[] body,
        Func<Guid, SignedCopyBody, CancellationToken, Task<CopyCall<T>>> send,
        CancellationToken cancellationToken)
    {
        for (var attempt = 0; ; attempt++)
        {
            // A lease is used once; only an answered call earns the next.
            NonceLease? lease;
            // The lease is taken and cleared before any await, so a nonce is never offered twice
            // even when this call fails.
            var nonce = (lease = run.Lease) is not null && Now < lease.UsableUntilUtc
                ? lease.Nonce
                : null;
            run.Lease = null;
            if (nonce is null)
            {
                var challenge = await _client.ChallengeAsync(run.Enrolment.DeviceId, cancellationToken).ConfigureAwait(false);
                if (!challenge.Answered)
                {
                    // A failed challenge is passed on as the call's own ending, so EndedAsync maps
                    // it the way it maps a failed sync.
                    return (new CopyCall<T>(
                        challenge.Ending, default, challenge.Status, challenge.Code, challenge.RetryAfter), Now);
                }

                nonce = challenge.Value!.Nonce;
            }

            var signed = await SignAsync(run, path, body, nonce, cancellationToken).ConfigureAwait(false);
            if (signed is null)
            {
                // The device key couldn't sign: the call is refused with its cause.
                return (new CopyCall<T>(CopyCallEnding.TransportFailed, default, null, NotSignedCode, null), Now);
            }

            var sentAt = Now;
            var call = await send(run.Enrolment.DeviceId, signed, cancellationToken).ConfigureAwait(false);

            // Only the first attempt retries; the retry skips any lease, since the lease was
            // cleared above, and asks for a fresh challenge.
            if (attempt == 0 && call is { Ending: CopyCallEnding.Refused, Code: "DEVICE_NOT_CONFIRMED" })
            {
                continue;
            }

            return (call, sentAt);
        }
    }

    private CopyRefreshOutcome? Check(Run run, CopySyncResponse answer)
    {
        static CopyRefreshOutcome Fault(string code) => new(CopyRefreshEnding.Failed, Code: code);

        var grant = answer.Grant;
        if (grant is null)
        {
            return Fault("NO_GRANT");
        }

        // A device the server no longer holds active is refused, not committed.
        if (!string.Equals(grant.Status, "Active", StringComparison.Ordinal))
        {
            return new CopyRefreshOutcome(CopyRefreshEnding.Refused, Code: "DEVICE_NOT_ACTIVE");
        }

        // Only the copy format this build reads, and only while this build is new enough.
        if (grant.CopyFormat != 1)
        {
            return new CopyRefreshOutcome(CopyRefreshEnding.FormatMismatch, Code: "COPY_FORMAT");
        }

        if (ClientVersions.IsBelow(_options.ClientVersion, grant.CopyReaderFloor))
        {
            return new CopyRefreshOutcome(CopyRefreshEnding.ReaderTooOld, Code: "READER_TOO_OLD");
        }

        // The generation must be above the held one; example: with generation 7 held, an answer of
        // 7 is refused and 8 is taken.
        if (answer.Generation < 1 || answer.Generation <= run.Committed.Generation)
        {
            return Fault("BAD_GENERATION"); // a copy that doesn't move forward is one this device won't adopt
        }

        // Every page of one run must report the same generation and the same replace-whole flag as
        // the first page did.
        if (run.Generation is { } generation && generation != answer.Generation)
        {
            return Fault("BAD_GENERATION");
        }

        if (run.ReplaceWhole is { } replace && replace != answer.ReplaceWhole)
        {
            return Fault("BAD_GENERATION");
        }

        // The copy key, if the answer carries one: wrapped to this PIN key, and the same key
        // as any earlier page of this run carried.
        WrappedKey? grantKey = null;
        if (answer.CopyKey is { } encodedKey)
        {
            byte[] keyBytes;
            try
            {
                keyBytes = Convert.FromBase64String(encodedKey);
            }
            catch (FormatException)
            {
                return Fault("BAD_COPY_KEY");
            }

            if (WrappedKey.FromBytes(keyBytes) is not { Succeeded: true, Value: var wrapped })
            {
                return Fault("BAD_COPY_KEY");
            }

            if (wrapped.WrappedTo != run.PinKey.Id)
            {
                return Fault("COPY_KEY_NOT_THIS_PIN_KEY");
            }

            // A later page may repeat the copy key but never change it; a page that leaves it out
            // falls back to the key already held.
            if (run.CopyKey is not null && run.CopyKey.KeyId != wrapped.KeyId)
            {
                return Fault("BAD_COPY_KEY");
            }

            grantKey = wrapped;
        }

        var key = grantKey ?? run.CopyKey;
        var pages = answer.Pages ?? [];
        if (pages.Count > MaxPages)
        {
            return Fault("BAD_PAGE");
        }

        // Pages with no key in this answer or in any earlier one cannot be checked and are
        // refused.
        if (pages.Count > 0 && key is null)
        {
            return Fault("BAD_COPY_KEY");
        }

        var seen = new HashSet<(string, string)>();
        var checkedPages = new List<CheckedPage>(pages.Count);
        foreach (var page in pages)
        {
            if (page is null)
            {
                return Fault("BAD_PAGE");
            }

            // The path must say what the answer calls the page.
            if (!CopyPaths.IsServerPagePath(page.Path, answer.Generation, page.Kind, page.Name))
            {
                return Fault("BAD_PAGE_PATH");
            }

            // Hashes are checked only for form here; the sealed bytes are not opened, since the
            // PIN is not available.
            if (!CopyHashes.IsHash(page.ContentHash) || !CopyHashes.IsHash(page.AccessHash))
            {
                return Fault("BAD_PAGE");
            }

            // The page must name the copy key the answer holds.
            if (!string.Equals(page.KeyId, key!.KeyId.ToString(), StringComparison.Ordinal))
            {
                return Fault("BAD_PAGE");
            }

            // Uniqueness is checked within one answer; a later answer may ship the same page
            // again, and WriteAnswerAsync overwrites the earlier write.
            if (!seen.Add((page.Kind, page.Name)))
            {
                return Fault("BAD_PAGE"); // the same page named twice is ambiguous — refused
            }

            byte[] sealedBytes;
            try
            {
                sealedBytes = Convert.FromBase64String(page.Sealed ?? string.Empty);
            }
            catch (FormatException)
            {
                return Fault("BAD_PAGE");
            }

            // The sealed page's own header must read, and name the same copy key.
            if (CopyPage.FromSealed(page.Path, sealedBytes) is not { Succeeded: true, Value: var opened }
                || opened.KeyId != key.KeyId)
            {
                return Fault("BAD_PAGE");
            }

            checkedPages.Add(new CheckedPage(page, sealedBytes));
        }

        // Each removal is a person's name or a singleton page kind.
        var removals = answer.Removals ?? [];
        foreach (var name in removals)
        {
            if (!CopyPaths.IsName(name) && !CopyPageKinds.IsSingleton(name))
            {
                return Fault("BAD_REMOVAL");
            }
        }

        var done = answer.Done;
        if (done)
        {
            // The last page carries the acknowledgment token, within its cap.
            if (string.IsNullOrEmpty(answer.AckToken) || answer.AckToken.Length > 8192)
            {
                return Fault("BAD_TOKEN");
            }
        }

        if (!done)
        {
            // Any other page carries the resume token, within its cap.
            if (string.IsNullOrEmpty(answer.ResumeToken) || answer.ResumeToken.Length > 8192)
            {
                return Fault("BAD_TOKEN");
            }
        }

        run.Generation = answer.Generation;
        run.ReplaceWhole = answer.ReplaceWhole;
        // The first grant fixes the build time of a full refresh; LastGrant supplies the format
        // and usable-until at commit.
        run.Grant ??= grant;
        run.LastGrant = grant;
        // Keeps the latest server time seen across all pages, so an answer stamped earlier cannot
        // wind it back.
        run.ServerHighWater = run.ServerHighWater is { } known && known >= grant.ServerUtc ? known : grant.ServerUtc;
        run.CopyKey ??= grantKey;
        run.Answer = (checkedPages, removals);
        return null;
    }

    /// <summary>
    /// Everything a checked answer changes on disk — the pages it removes, then the copy key
    /// and the pages it ships — under the copy lock.
    /// </summary>
    private async Task<CopyRefreshOutcome?> WriteAnswerAsync(Run run, CopySyncResponse answer, CancellationToken cancellationToken)
    {
        var (pages, removals) = run.Answer;
        if (pages.Count == 0 && removals.Count == 0)
        {
            return null;
        }

        using var held = await _files.TryLockAsync(run.Account, OfflineLock.Copy, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);
        if (held is null)
        {
            return new CopyRefreshOutcome(CopyRefreshEnding.NotKept, Code: "COPY_BUSY_HERE");
        }

        // Checked again once the lock is held, since erasure or a stop order may have landed while
        // waiting for it.
        if (StillOurs(run) is { } gone)
        {
            return gone;
        }

        foreach (var name in removals)
        {
            // A removal that reads as a name is a person page; any other value is a singleton kind
            // named by itself.
            var (kind, entryName) = CopyPaths.IsName(name)
                ? ("person", name)
                : (name, name);
            // The held file is deleted now, before commit; the old manifest still names it until
            // the new one lands.
            if (run.Held.Find(kind, entryName) is { } entry)
            {
                await _files.DeleteAsync(run.Account, entry.Path, cancellationToken).ConfigureAwait(false);
            }

            // A page this run wrote and the answer removes is gone, not committed.
            if (run.Written.Remove((kind, entryName), out var shipped))
            {
                await _files.DeleteAsync(run.Account, shipped.Path, cancellationToken).ConfigureAwait(false);
            }

            run.Removed.Add((kind, entryName));
        }

        // The key that opens the new pages is in the ring before any page is written.
        if (pages.Count > 0 && !run.KeyAdded)
        {
            // The key is added once per run: it is added on the first answer that carries pages
            // and kept for the ones after it.
            if (!(await AddPendingAsync(run, run.CopyKey!, cancellationToken).ConfigureAwait(false)).Kept)
            {
                return new CopyRefreshOutcome(CopyRefreshEnding.NotKept, Code: "RING_NOT_KEPT");
            }

            run.KeyAdded = true;
        }

        foreach (var placed in pages)
        {
            var page = placed.Page;
            if (!(await _files.WriteAsync(run.Account, page.Path, placed.Sealed, cancellationToken).ConfigureAwait(false)).Kept)
            {
                return new CopyRefreshOutcome(CopyRefreshEnding.NotKept, Code: "PAGE_NOT_KEPT");
            }

            run.Written[(page.Kind, page.Name)] = new CopyManifestRecordEntry(
                page.Kind, page.Name, page.ContentHash, page.AccessHash, page.KeyId,
                answer.Generation, placed.Sealed.LongLength);
            // A removal shipped the other way round in the same answer: the page stays.
            run.Removed.Remove((page.Kind, page.Name));
        }

        return null;
    }

    /// <summary>
    /// Adds the copy key to the key ring's pending keys. A ring that can't take it (missing,
    /// damaged, under another PIN key or full) is started afresh, unless the committed copy
    /// still depends on it.
    /// </summary>
    private async Task<OfflineWrite> AddPendingAsync(Run run, WrappedKey key, CancellationToken cancellationToken)
    {
        var context = OfflineScopes.Copy(run.Account.TenantId, run.Account.AccountId, run.Enrolment.DeviceId)
            .At("offline/keyring.bin");
        var read = await _files.ReadAsync(run.Account, "offline/keyring.bin", cancellationToken).ConfigureAwait(false);
        if (read.Outcome == OfflineReadOutcome.Failed)
        {
            return OfflineWrite.NotKept(read.Why ?? "The file could not be read.");
        }

        byte[]? ring = null;
        if (read.Found)
        {
            var state = KeyRingFile.StateOf(read.Bytes, run.PinKey.Id, out var layout);
            if (state == KeyRingFileState.NewerFormat)
            {
                return OfflineWrite.NotKept("The offline key ring is in a format this build does not read.");
            }

            // A ring holding 256 or more pending keys is treated as full and started afresh, under
            // the same rule as a damaged one.
            if (state == KeyRingFileState.ThisPinKey && layout.Pending.Count < 256)
            {
                ring = read.Bytes;
            }
        }

        if (ring is null)
        {
            // A fresh ring would drop the keys that open the held copy, so it is refused unless
            // this run replaces the copy whole.
            if (!(run.ReplaceWhole ?? false) && run.Committed.Held)
            {
                return OfflineWrite.NotKept("The offline key ring no longer opens the copy kept.");
            }

            // Only a damaged ring is set aside; a ring that opens under another PIN key, or that
            // is full, is simply overwritten.
            if (read.Found && KeyRingFile.StateOf(read.Bytes, run.PinKey.Id, out _) == KeyRingFileState.Damaged)
            {
                await _files.SetAsideAsync(run.Account, "offline/keyring.bin", "The offline key ring did not open.", cancellationToken).ConfigureAwait(false);
            }

            ring = EmptyRing(run, context);
        }

        var added = KeyRing.AddPending(ring, key);
        return added.Succeeded
            ? await _files.WriteAsync(run.Account, "offline/keyring.bin", added.Value, cancellationToken).ConfigureAwait(false)
            : OfflineWrite.NotKept("The offline key ring could not take the copy's key.");
    }

    private byte[] EmptyRing(Run run, SealingContext context)
    {
        using var ring = new KeyRing();
        return ring.Seal(context, run.PinKey, _options.WriterVersion);
    }
}

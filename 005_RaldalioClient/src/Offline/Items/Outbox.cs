using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Replay;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Sealing;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Items;

/// <summary>Sends work held offline, but only while the same person is still signed in, is not
/// viewing as someone else, and the server accepts that kind of work.</summary>
public sealed class Outbox : IDisposable
{
    /// <summary>The longest random wait before a pass after connectivity returns.</summary>
    public static readonly TimeSpan MaxRecoveryWait = TimeSpan.FromSeconds(20);

    /// <summary>How long the outbox waits before trying again, starting at a minute. The waits grow to
    /// fifteen minutes and then stay there; a pass that ends with nothing wrong puts them back to the start.</summary>
    public static readonly IReadOnlyList<TimeSpan> RetryWaits =
    [
        TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(4),
        TimeSpan.FromMinutes(8), TimeSpan.FromMinutes(15)
    ];

    /// <summary>The wait after a "come back later" answer that named no usable wait of its own.</summary>
    public static readonly TimeSpan LaterWait = TimeSpan.FromSeconds(30);

    /// <summary>The longest the outbox waits on an answer's Retry-After.</summary>
    public static readonly TimeSpan MaxLaterWait = TimeSpan.FromMinutes(10);

    /// <summary>Attempts after which an item that keeps failing is handed to the person. It stays
    /// an item for the person to send unchanged or correct; nothing is discarded here.</summary>
    public const int AttemptsBeforeNeedsYou = 3;

    /// <summary>How much a wait can grow at random; 0.2 means up to a fifth longer.</summary>
    public const double WaitSpread = 0.2;

    /// <summary>The kinds of work this outbox can send.</summary>
    public IReadOnlyList<string> Families { get; }

    private readonly HeldItemStore _store;
    private readonly IHeldNoteSender _sender;
    private readonly IHeldJournalSender? _journalSender;
    private readonly IOfflineFiles _files;
    private readonly IOfflineEnrolmentStore _enrolments;
    private readonly IViewingAs _viewingAs;
    private readonly ISessionStorage _session;
    private readonly IOutboxConnection _connection;
    private readonly HeldServerTime _serverTime;
    private readonly TimeProvider _clock;
    private readonly Func<TimeSpan> _recoveryWait;
    private readonly Func<double> _random;
    private readonly ILogger<Outbox>? _logger;
    private readonly SentJournal? _journal;
    private readonly SentJournalEpochWatch? _epochWatch;
    private readonly IReadOnlyList<string> _carriedEpochs;
    private readonly IHeldDeviceBars? _deviceBars;
    private EpochSaid? _passEpoch;
    private readonly object _gate = new();
    private readonly HashSet<(OfflineAccount Account, string Family)> _serverTakesNone = [];
    private ITimer? _timer;
    private DateTimeOffset? _due;
    private bool _running;
    private bool _again;
    private bool _disposed;
    private Guid? _sending;
    private int _retries;
    // True for a pass that already scheduled its own next attempt, so it is not repeated at once.
    private bool _passWaits;

    /// <summary>Creates the outbox.</summary>
    /// <param name="carriedEpochs">The epochs whose items are carried across; <see cref="HeldEpochRules.CarriedAcross" />
    /// when absent.</param>
    /// <param name="journalSender">The journal sending path; when it is absent only notes are sent.</param>
    /// <param name="deviceBars">Where this device keeps barred phones; when it is absent the barred phone
    /// is recognised only at the server's answer.</param>
    public Outbox(HeldItemStore store, IHeldNoteSender sender, IOfflineFiles files,
                  IOfflineEnrolmentStore enrolments, IViewingAs viewingAs, ISessionStorage session,
                  IOutboxConnection? connection = null, HeldServerTime? serverTime = null,
                  TimeProvider? clock = null, Func<TimeSpan>? recoveryWait = null,
                  ILogger<Outbox>? logger = null, Func<double>? random = null,
                  SentJournal? journal = null, SentJournalEpochWatch? epochWatch = null,
                  IReadOnlyList<string>? carriedEpochs = null, IHeldJournalSender? journalSender = null,
                  IHeldDeviceBars? deviceBars = null)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _sender = sender ?? throw new ArgumentNullException(nameof(sender));
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _enrolments = enrolments ?? throw new ArgumentNullException(nameof(enrolments));
        _viewingAs = viewingAs ?? throw new ArgumentNullException(nameof(viewingAs));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _connection = connection ?? new AlwaysOnline();
        _serverTime = serverTime ?? new HeldServerTime();
        _clock = clock ?? TimeProvider.System;
        _recoveryWait = recoveryWait ?? (() =>
            TimeSpan.FromMilliseconds(Random.Shared.NextDouble() * MaxRecoveryWait.TotalMilliseconds));
        _random = random ?? Random.Shared.NextDouble;
        _logger = logger;
        _journal = journal;
        _epochWatch = epochWatch;
        _carriedEpochs = carriedEpochs ?? HeldEpochRules.CarriedAcross;
        _journalSender = journalSender;
        _deviceBars = deviceBars;
        Families = journalSender is null ? ["notes"] : ["notes", "journals"];
    }

    /// <summary>Raised when held work may have changed for the page showing it.</summary>
    public event Action? Changed;

    /// <summary>The item being sent now, if there is one.</summary>
    public Guid? Sending
    {
        get { lock (_gate) return _sending; }
    }

    /// <summary>The pass the timer last started, if any.</summary>
    public Task? Scheduled { get; private set; }

    /// <summary>When the next scheduled pass is due, if one is waiting.</summary>
    public DateTimeOffset? Due { get { lock (_gate) return _due; } }

    /// <summary>Whether the server said it takes no notes from this person.</summary>
    public bool ServerTakesNone(OfflineAccount account)
        => ServerTakesNone(account, "notes");

    /// <summary>Whether the server said it does not accept this kind of work from this person.
    /// Nothing records this across a restart: a fresh answer does.</summary>
    public bool ServerTakesNone(OfflineAccount account, string family)
    {
        lock (_gate)
            return _serverTakesNone.Contains((account, family));
    }

    /// <summary>The kinds a fresh answer has ruled out for this person right now.</summary>
    private List<string> RememberedNone(OfflineAccount account)
    {
        lock (_gate)
            return _serverTakesNone.Where(said => said.Account == account).Select(said => said.Family).ToList();
    }

    /// <summary>Whether held notes for this person cannot be sent from this device at all.</summary>
    public Task<bool> SendsNoneAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => SendsNoneAsync(account, "notes", cancellationToken);

    /// <summary>Whether held work of this kind cannot be sent from this device: it is not a kind this
    /// outbox sends, the server refused it, or the device is barred.</summary>
    public async Task<bool> SendsNoneAsync(OfflineAccount account, string family,
                                           CancellationToken cancellationToken = default)
    {
        // A family this outbox does not send, or one the server refused, counts as unsendable
        // without a device read.
        if (!Families.Contains(family, StringComparer.Ordinal) || ServerTakesNone(account, family))
            return true;
        try
        {
            OfflineRecordRead<OfflineEnrolmentRecord> read = await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
            return read.Found && read.Value.Status == OfflineDeviceStatus.Barred;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("The enrolment could not be read for the held work counts ({Exception})",
                ex.GetType().Name);
            // An unreadable enrolment counts as "may send" for the counts line. The pass itself
            // treats the same failure as CannotTell.
            return false;
        }
    }

    /// <summary>The held items whose recorded phone is one this device holds as barred, for the
    /// counts line. When the list of barred phones cannot be read, no item is claimed barred.</summary>
    public async Task<Func<HeldItemRecord, bool>> KeptOnBarredAsync(
        OfflineAccount account, CancellationToken cancellationToken = default)
    {
        if (_deviceBars is null) return _ => false;
        try
        {
            HeldBarsRead barred = await _deviceBars.ReadAsync(account, cancellationToken).ConfigureAwait(false);
            return barred.KnownBarred;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("The list of barred phones could not be read for the held work counts ({Exception})",
                ex.GetType().Name);
            return _ => false;
        }
    }

    /// <summary>Held work may have changed without a pass running; the page that shows it refreshes.</summary>
    public void SendsMayHaveChanged()
    {
        // Only the disposed check is under the lock; handlers run outside it, so they can call
        // back into the outbox.
        lock (_gate)
            if (_disposed) return;
        Changed?.Invoke();
    }

    /// <summary>Schedules a pass after connectivity returns, after a random wait of at most
    /// <see cref="MaxRecoveryWait" />.</summary>
    public void SendAfterRecovery()
    {
        TimeSpan wait = _recoveryWait();
        // The injected wait is clamped to the range from zero to MaxRecoveryWait.
        Schedule(wait < TimeSpan.Zero ? TimeSpan.Zero :
                 wait > MaxRecoveryWait ? MaxRecoveryWait : wait);
    }

    /// <summary>The connection has returned. Sending is scheduled only when the connection says the
    /// device is online; returns <c>true</c> when it was.</summary>
    public bool SendAfterRecoveryWhileOnline()
    {
        if (!_connection.IsOnline) return false;
        SendAfterRecovery();
        return true;
    }

    /// <summary>Schedules a pass after the given wait; a negative wait counts as none.</summary>
    public void SendAfter(TimeSpan wait)
        => Schedule(wait < TimeSpan.Zero ? TimeSpan.Zero : wait);

    /// <summary>Sends work held for <paramref name="account" />. A pass already running makes this one
    /// return <see cref="OutboxPassOutcome.AlreadyRunning" />.</summary>
    public async Task<OutboxPass> SendAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        lock (_gate)
        {
            if (_disposed) return new OutboxPass(OutboxPassOutcome.Nothing, 0, 0);
            if (_running)
            {
                _again = true;
                return new OutboxPass(OutboxPassOutcome.AlreadyRunning, 0, 0);
            }
            _running = true;
            _again = false;
        }
        bool ended = false;
        try
        {
            OutboxPass pass;
            bool repeat, again, other;
            while (true)
            {
                // This is cleared before each pass, so a wait scheduled by an earlier loop turn
                // does not suppress the repeat check for this one.
                _passWaits = false;
                pass = await PassAsync(account, cancellationToken).ConfigureAwait(false);
                _logger?.LogInformation("Held work pass: {Outcome}, {Sent} sent, {NeedsYou} to the person",
                    pass.Outcome, pass.Sent, pass.NeedsYou);
                Changed?.Invoke();
                OfflineAccount? now = OfflineAccount.Of(_session);
                // The pattern "is Later or Unreachable" binds before the "&&". An immediate repeat
                // therefore needs a Later or Unreachable outcome, no next attempt already
                // scheduled by the pass itself, and the same person still signed in.
                repeat = pass.Outcome is OutboxPassOutcome.Later or OutboxPassOutcome.Unreachable
                         && !_passWaits
                         && now == account;
                lock (_gate)
                {
                    // Only a pass asked for meanwhile for the same person runs again right away; one
                    // asked for another person, or for the same person after a Done or Nothing pass,
                    // is scheduled once this one is done.
                    again = _again && repeat;
                    if (!again)
                    {
                        // This is worked out inside the lock, before _running is cleared, so a
                        // request that came in during the pass is not lost between the check and
                        // the release.
                        other = _again && now.HasValue
                                && (now.Value != account || pass.Outcome is OutboxPassOutcome.Done or OutboxPassOutcome.Nothing);
                        _again = false;
                        _running = false;
                        ended = true;
                        break;
                    }
                    _again = false;
                }
            }
            // This is scheduled outside the lock, because Schedule takes the same lock.
            if (other) SendAfter(TimeSpan.Zero);
            return pass;
        }
        finally
        {
            // When PassAsync or the logging throws, the loop never reaches its own release.
            // Without this, _running would stay true and every later call would answer
            // AlreadyRunning.
            if (!ended) lock (_gate) _running = false;
        }
    }

    /// <inheritdoc />
    public void Dispose()
    {
        lock (_gate)
        {
            _disposed = true;
            _timer?.Dispose();
            _timer = null;
            _due = null;
        }
    }

    /// <summary>One pass over the held work of one person.</summary>
    private async Task<OutboxPass> PassAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        if (!account.IsComplete) return new OutboxPass(OutboxPassOutcome.Nothing, 0, 0);
        if (_viewingAs.IsViewingAs) return new OutboxPass(OutboxPassOutcome.ViewingAs, 0, 0);
        Guid session;
        {
            Guid? current = _session.SessionId;
            // The assignment inside the condition captures the session id, and it happens only
            // once the first two checks pass. Reading SessionId a second time makes the pass give
            // up if the session changed between the two reads.
            if (current is null || OfflineAccount.Of(_session) != account || _session.SessionId != (session = current.Value))
                return new OutboxPass(OutboxPassOutcome.NotSignedIn, 0, 0);
        }
        using var held = await _files.TryLockAsync(account, OfflineLock.Outbox, OfflineLocks.OutboxWait,
            cancellationToken).ConfigureAwait(false);
        if (held is null) return new OutboxPass(OutboxPassOutcome.AlreadyRunning, 0, 0);
        // The device is checked after the lock is taken and before the store is tidied, so a
        // barred or unreadable enrolment leaves the held files untouched.
        if (await DeviceRefusesAsync(account, cancellationToken).ConfigureAwait(false) is { } refused) return new OutboxPass(refused, 0, 0);
        // The epoch this pass belongs to, set by the server's answer in GateAsync.
        _passEpoch = null;
        HeldItemsRead read = await _store.TidyAsync(account, cancellationToken).ConfigureAwait(false);
        if (!read.Read)
        {
            RetryLater();
            return new OutboxPass(OutboxPassOutcome.NotReadNow, 0, 0);
        }
        if (_journal is not null) await _journal.PruneAsync(account, cancellationToken).ConfigureAwait(false);
        DateTimeOffset now = _clock.GetUtcNow();
        List<HeldItemEntry> queue = Queue(read, now.UtcDateTime);
        // With nothing to send, a sent item still in the journal is checked against the epoch below.
        bool journalHolds = queue.Count is 0 && read.NotReadNow == 0 && await JournalHoldsSentAsync(account, cancellationToken).ConfigureAwait(false);
        if (queue.Count is 0 && !journalHolds)
        {
            if (read.NotReadNow > 0)
            {
                RetryLater();
                return new OutboxPass(OutboxPassOutcome.NotReadNow, 0, 0);
            }
            // A remembered refusal is asked again, so it can be lifted.
            List<string> remembered = RememberedNone(account);
            if (remembered is { Count: > 0 }
                && await GateAsync(account, session, remembered, cancellationToken).ConfigureAwait(false) is { Closed: { } closed })
                return new OutboxPass(closed, 0, 0);
            Settled();
            return new OutboxPass(OutboxPassOutcome.Nothing, 0, 0);
        }
        // When only journal entries need checking, the gate is still asked about notes, so the
        // server's epoch is heard.
        List<string> asked = queue.Count is 0
            ? ["notes"]
            : queue.Select(entry => entry.Record.Family).Distinct(StringComparer.Ordinal).ToList();
        GateRead gate = await GateAsync(account, session, asked, cancellationToken).ConfigureAwait(false);
        if (gate.Closed is { } outcome) return new OutboxPass(outcome, 0, 0);
        IReadOnlySet<string> open = gate.Open;
        if (_journal is not null && _passEpoch is { } heard)
            await HeardAsync(account, heard, cancellationToken).ConfigureAwait(false);
        bool watchPending = false;
        if (_epochWatch is not null && _passEpoch is not null)
        {
            EpochWatchResult ch = await _epochWatch.CheckAsync(account, session, _passEpoch, read.Items, cancellationToken).ConfigureAwait(false);
            watchPending = !ch.Settled;
            // An unsettled watch keeps Settled from resetting the retry ladder at the end of the
            // pass.
            if (!ch.Settled) RetryLater();   // a transient probe failure waits
            if (ch.BackToWaiting > 0 || ch.ToNeedsYou > 0) Changed?.Invoke();
            if (ch.BackToWaiting > 0)
            {
                // Items the watch moved back to waiting are only seen after a fresh read, so the
                // queue is rebuilt from it. The same "now" is kept for the age check.
                read = await _store.TidyAsync(account, cancellationToken).ConfigureAwait(false);
                if (!read.Read) { RetryLater(); return new OutboxPass(OutboxPassOutcome.NotReadNow, 0, 0); }
                queue = Queue(read, now.UtcDateTime);
            }
        }
        if (queue.Count is 0)
        {
            if (!watchPending) Settled();
            return new OutboxPass(OutboxPassOutcome.Nothing, 0, 0);
        }
        // The epoch items are sent against: this pass's answer, or else the one the journal heard last.
        EpochSaid? hold = _passEpoch;
        if (hold is null && _journal is not null)
        {
            SentJournalRead belonging = await _journal.ReadAsync(account, cancellationToken).ConfigureAwait(false);
            // A journal that can never be opened, or one written by another build, does not stop
            // the pass; hold simply stays null. Any other failed read waits for a retry.
            if (belonging.Read) hold = EpochSaid.Of(belonging.File.Heard, belonging.File.HeardReason, null);
            else if (!belonging.NeverOpens && !belonging.NotThisBuilds)
            {
                RetryLater();
                return new OutboxPass(OutboxPassOutcome.NotReadNow, 0, 0);
            }
        }
        long? firstNotRead = read.FirstNotReadNow;
        HashSet<int> blocked = [];
        bool retry = false;
        int sent = 0, needsYou = 0;
        foreach (HeldItemEntry entry in queue)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Once an item could not be read back, every item that came after it waits.
            if (firstNotRead is { } first && entry.Sequence > first)
            {
                RetryLater();
                return new OutboxPass(OutboxPassOutcome.NotReadNow, sent, needsYou);
            }
            // Leaving the person stops the pass; checked again for every item.
            if (_viewingAs.IsViewingAs) return new OutboxPass(OutboxPassOutcome.ViewingAs, sent, needsYou);
            {
                Guid? current = _session.SessionId;
                if (current is null || OfflineAccount.Of(_session) != account || current != session)
                    return new OutboxPass(OutboxPassOutcome.NotSignedIn, sent, needsYou);
            }
            if (await DeviceRefusesAsync(account, cancellationToken).ConfigureAwait(false) is { } refusedNow)
                return new OutboxPass(refusedNow, sent, needsYou);
            // Only a kind the gate opened in this pass is read, and an item kept on a barred phone waits.
            if (!open.Contains(entry.Record.Family)) continue;
            if (await HeldByBarAsync(account, entry.Record, cancellationToken).ConfigureAwait(false)) continue;
            Raldalio.Core.Offline.Sealing.SealResult<OpenedItem> opened = await OpenAsync(account, entry, session, cancellationToken).ConfigureAwait(false);
            if (!opened.Succeeded)
            {
                switch (opened.Failure)
                {
                    case Raldalio.Core.Offline.Sealing.SealFailure.ProtectedDataNotAvailable:
                        RetryLater();
                        return new OutboxPass(OutboxPassOutcome.NotReadNow, sent, needsYou);
                    case Raldalio.Core.Offline.Sealing.SealFailure.PersonNotRestorable:
                        // Held for the person it was written for; it does not stop the pass.
                        continue;
                    case Raldalio.Core.Offline.Sealing.SealFailure.FileMissing:
                    case Raldalio.Core.Offline.Sealing.SealFailure.IdentifierMismatch:
                    case Raldalio.Core.Offline.Sealing.SealFailure.WrongPerson:
                    case Raldalio.Core.Offline.Sealing.SealFailure.Corrupt:
                        await _store.SetAsideAsync(account, entry.Path,
                            $"Its parts did not open ({opened.Failure}).", cancellationToken).ConfigureAwait(false);
                        continue;
                    default:
                        continue;
                }
            }
            int subject = opened.Value.Subject;
            // Read this as Waits(...) || (_passEpoch is null && IsHeldForMove(...)). An item
            // already held for a move keeps waiting until this pass has heard an epoch from the
            // server.
            if (HeldEpochRules.Waits(hold?.EpochId, hold?.Reason, _carriedEpochs) ||
                _passEpoch is null && HeldEpochRules.IsHeldForMove(entry.Record))
            {
                // The item is not sent against an epoch that may have moved; it waits, and so does
                // everything else of the same subject.
                HeldItemRecord? parked = await _store.UpdateAsync(account, entry, record =>
                    HeldEpochRules.IsHeldForMove(record)
                        ? record
                        : record with
                        {
                            State = HeldItemState.UpdateToSend,
                            LastServerSaid = new HeldServerSaid(null, "EPOCH_MOVED", null, null)
                        }, cancellationToken).ConfigureAwait(false);
                // The subject is blocked even when the update found nothing, so later items for
                // the same subject are not sent ahead of this one.
                blocked.Add(subject);
                if (parked is not null && parked != entry.Record) Changed?.Invoke();
                continue;
            }
            // Items for a subject blocked earlier in this pass are skipped to keep each subject's
            // order. They are retried in a later pass.
            if (blocked.Contains(subject)) continue;
            int built = 0;
            // The send is assigned inside the try; it is only used when building succeeded.
            PreparedSend send = null!;
            try
            {
                send = opened.Value.Build();
                ReplayHeaderWriter.Replay(send.ItemId, send.WriterVersion, send.SchemaVersion);
                ReplayHeaderWriter.DeviceTime(send.WrittenAtUtc, send.SeenUtc);
            }
            catch (ArgumentException)
            {
                // A build that fails validation with an ArgumentException, such as a journal key
                // that is not a GUID, is set aside rather than retried. It would fail the same way
                // every time.
                built = 1;
            }
            if (built is 1)
            {
                await _store.SetAsideAsync(account, entry.Path, "It cannot be sent as it was kept.", cancellationToken).ConfigureAwait(false);
                continue;
            }
            Guid item = entry.Record.ItemId;
            // The callback marks the item as sending under the gate while the claim is taken, so
            // Sending never names an item the store has not claimed.
            HeldClaim claim = await _store.ClaimAsync(account, entry, () =>
            {
                lock (_gate) _sending = item;
            }, cancellationToken).ConfigureAwait(false);
            // Gone means another path already removed or moved the item. NotNow means the store
            // could not be changed, so the pass stops and retries.
            if (claim is HeldClaim.Gone) continue;
            if (claim is HeldClaim.NotNow)
            {
                RetryLater();
                return new OutboxPass(OutboxPassOutcome.NotReadNow, sent, needsYou);
            }
            try
            {
                Changed?.Invoke();
                // This is checked one last time after the claim and just before the network call.
                // The finally below still clears Sending.
                if (_viewingAs.IsViewingAs) return new OutboxPass(OutboxPassOutcome.ViewingAs, sent, needsYou);
                {
                    Guid? current = _session.SessionId;
                    if (current is null || OfflineAccount.Of(_session) != account || current != session)
                        return new OutboxPass(OutboxPassOutcome.NotSignedIn, sent, needsYou);
                }
                HeldSendAnswer answer = await send.SendAsync(cancellationToken).ConfigureAwait(false);
                // Every answer's server time is noted, even a failing one.
                _serverTime.Saw(answer.ServerUtc);
                HeldSendVerdict verdict = HeldSendClassifier.Classify(answer, _connection.IsOnline);
                switch (verdict.Kind)
                {
                    case HeldSendVerdictKind.Sent:
                        // The sent marker is written before the held copy is removed.
                        if (entry.Record.Family == "notes")
                            await RecordSentAsync(account, entry, subject, verdict, cancellationToken).ConfigureAwait(false);
                        await _store.RemoveAsync(account, entry.Path, entry.Record.ItemId, cancellationToken).ConfigureAwait(false);
                        sent++;
                        break;
                    case HeldSendVerdictKind.NeedsYou:
                        await _store.UpdateAsync(account, entry, record =>
                            record with { State = HeldItemState.NeedsYou, LastServerSaid = verdict.Said }, cancellationToken).ConfigureAwait(false);
                        needsYou++;
                        break;
                    case HeldSendVerdictKind.SpendAttempt:
                        HeldItemRecord? after = await _store.UpdateAsync(account, entry, record =>
                        {
                            // This counts the send that just failed. With AttemptsBeforeNeedsYou
                            // at 3, a record at 0 goes to 1 and 2 as ReadyToSend, and the third
                            // failure gives 3, which is NeedsYou.
                            int n = record.Attempts + 1;
                            return record with
                            {
                                Attempts = n,
                                State = n >= AttemptsBeforeNeedsYou ? HeldItemState.NeedsYou : HeldItemState.ReadyToSend,
                                LastServerSaid = verdict.Said
                            };
                        }, cancellationToken).ConfigureAwait(false);
                        // A null result, meaning the record is gone, falls through to the retry
                        // path.
                        if (after?.State == HeldItemState.NeedsYou)
                        {
                            needsYou++;
                            break;
                        }
                        // Tried again at a later pass (<see cref="RetryWaits" />).
                        blocked.Add(subject);
                        retry = true;
                        break;
                    case HeldSendVerdictKind.WaitForRaldalio:
                        await _store.UpdateAsync(account, entry, record =>
                            record with { State = HeldItemState.WaitingForRaldalio, LastServerSaid = verdict.Said },
                            cancellationToken).ConfigureAwait(false);
                        blocked.Add(subject);
                        break;
                    case HeldSendVerdictKind.KeptOnBarred:
                        // The phone the item was kept on is remembered as barred on this device.
                        if (entry.Record.KeptOnDevice is { } keptBarred && _deviceBars is not null)
                            await _deviceBars.BarAsync(account, keptBarred, answer.ServerUtc, cancellationToken).ConfigureAwait(false);
                        // The item itself is left as it is and its subject is not blocked;
                        // HeldByBarAsync skips it in later passes.
                        break;
                    case HeldSendVerdictKind.UpdateToSend:
                        // The rest of this pass waits for the item to be sent again.
                        await _store.UpdateAsync(account, entry, record =>
                            record with { State = HeldItemState.UpdateToSend, LastServerSaid = verdict.Said },
                            cancellationToken).ConfigureAwait(false);
                        // Only records that could still send themselves are marked. The lambda
                        // checks the state again against the stored record, which may have changed
                        // since the queue was read.
                        foreach (HeldItemEntry queued in queue.Where(other => !ReferenceEquals(other, entry)
                                     && HeldItemStates.CanSendItself(other.Record.State)))
                            await _store.UpdateAsync(account, queued, record =>
                                HeldItemStates.CanSendItself(record.State)
                                    ? record with { State = HeldItemState.UpdateToSend }
                                    : record, cancellationToken).ConfigureAwait(false);
                        return new OutboxPass(OutboxPassOutcome.UpdateToSend, sent, needsYou);
                    default:
                        // The stop reasons that pass the connection on schedule a retry
                        // themselves. Signed out, viewing as, session changed and barred schedule
                        // nothing; a later sign-in or recovery starts a pass.
                        if (verdict.Reason is HeldStopReason.NotOnline or HeldStopReason.Unreachable)
                            RetryLater();
                        else if (verdict.Reason is HeldStopReason.Later) Later(answer.RetryAfter);
                        return new OutboxPass(verdict.Reason switch
                        {
                            HeldStopReason.SignedOut => OutboxPassOutcome.SignedOut,
                            HeldStopReason.ViewingAs => OutboxPassOutcome.ViewingAs,
                            HeldStopReason.SessionChanged => OutboxPassOutcome.NotSignedIn,
                            HeldStopReason.Barred => OutboxPassOutcome.Barred,
                            HeldStopReason.Later or HeldStopReason.NotOnline => OutboxPassOutcome.Later,
                            _ => OutboxPassOutcome.Unreachable
                        }, sent, needsYou);
                }
            }
            finally
            {
                // This runs on every exit after a successful claim, including returns and
                // exceptions, so Sending never stays set to a finished item.
                SetSending(null);
            }
            // This is raised after the item's state changed, for the cases that continue the loop.
            Changed?.Invoke();
            send = null!;
        }
        // A pass that needed a retry keeps climbing the ladder. A clean pass resets it, unless the
        // epoch watch is still pending.
        if (retry) RetryLater();
        else if (!watchPending) Settled();
        return new OutboxPass(OutboxPassOutcome.Done, sent, needsYou);
    }

    /// <summary>The held items that may be sent now.</summary>
    private List<HeldItemEntry> Queue(HeldItemsRead read, DateTime now)
        => read.Items.Where(entry => HeldItemStates.IsToSend(entry.Record.State)
                                     && Sends(entry.Record)
                                     && !HeldItemAges.HasEnded(entry.Record, now)).ToList();

    /// <summary>Whether this device can send this kind of item at all.</summary>
    private bool Sends(HeldItemRecord record)
        => record.Kind == "note-add" && record.Family == "notes"
           || _journalSender is not null && record.Kind == "journal-add"
               && record.Family == "journals";

    /// <summary>The item opened and ready to be built into a send, or why it could not be opened.</summary>
    private async Task<Raldalio.Core.Offline.Sealing.SealResult<OpenedItem>> OpenAsync(
        OfflineAccount account, HeldItemEntry entry, Guid session, CancellationToken cancellationToken)
    {
        if (entry.Record.Kind == "journal-add")
        {
            Raldalio.Core.Offline.Sealing.SealResult<HeldJournalParts> journalRead = await _store.OpenJournalAsync(account, entry, cancellationToken).ConfigureAwait(false);
            if (!journalRead.Succeeded) return journalRead.FailAs<OpenedItem>();
            HeldJournalParts opened = journalRead.Value;
            return Raldalio.Core.Offline.Sealing.SealResult<OpenedItem>.Ok(new OpenedItem(opened.Context.ClientId, () =>
            {
                HeldJournalSend send = JournalSend(entry, opened, session);
                return new PreparedSend(send.ItemId, send.WriterVersion, send.SchemaVersion, send.WrittenAtUtc, send.SeenUtc,
                    token => _journalSender!.SendHeldJournalAddAsync(send, token));
            }));
        }
        Raldalio.Core.Offline.Sealing.SealResult<HeldNoteParts> read = await _store.OpenNoteAsync(account, entry, cancellationToken).ConfigureAwait(false);
        if (!read.Succeeded) return read.FailAs<OpenedItem>();
        HeldNoteParts note = read.Value;
        return Raldalio.Core.Offline.Sealing.SealResult<OpenedItem>.Ok(new OpenedItem(note.Context.SubjectId, () =>
        {
            HeldNoteSend send = Send(entry, note, session);
            return new PreparedSend(send.ItemId, send.WriterVersion, send.SchemaVersion, send.WrittenAtUtc, send.SeenUtc,
                token => _sender.SendHeldNoteAddAsync(send, token));
        }));
    }

    /// <summary>Records the epoch the server named in the Sent journal. Failures do not hold the pass;
    /// they are only logged.</summary>
    private async Task HeardAsync(OfflineAccount account, EpochSaid said, CancellationToken cancellationToken)
    {
        try
        {
            SentJournalRead read = await _journal!.ReadAsync(account, cancellationToken).ConfigureAwait(false);
            // The journal is left alone when another build wrote it, or when it already holds this
            // epoch, so the same answer is not written again on every pass.
            if (read.NotThisBuilds || (read.Read && read.File.HasHeard(said))) return;
            if (!await _journal.ChangeAsync(account, file => file.Hearing(said), cancellationToken).ConfigureAwait(false))
                _logger?.LogWarning("The epoch the server named was not recorded in the Sent journal");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("The epoch the server named was not recorded in the Sent journal ({Exception})",
                ex.GetType().Name);
        }
    }

    /// <summary>Whether the journal still holds a sent entry to be checked.</summary>
    private async Task<bool> JournalHoldsSentAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        if (_journal is null || _epochWatch is null) return false;
        SentJournalRead read = await _journal.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        return read.Read && read.File.Entries.Any(entry => entry.State is SentJournalState.Sent);
    }

    /// <summary>Writes a sent marker carrying this pass's epoch, before the held copy is removed.</summary>
    private async Task RecordSentAsync(OfflineAccount account, HeldItemEntry entry, int subject,
                                       HeldSendVerdict verdict, CancellationToken cancellationToken)
    {
        if (_journal is null) return;
        try
        {
            bool recorded = await _journal.RecordSentAsync(account, new SentJournalEntry
            {
                ItemId = entry.Record.ItemId,
                Family = entry.Record.Family,
                Kind = entry.Record.Kind,
                SubjectId = subject,
                RequestKey = entry.Record.IdempotencyKey,
                SentAtUtc = _clock.GetUtcNow().UtcDateTime,
                Outcome = verdict.Said?.Code ?? "Sent",
                Epoch = _passEpoch?.EpochId,
                Start = _passEpoch?.StartId
            }, cancellationToken).ConfigureAwait(false);
            if (!recorded)
                _logger?.LogWarning("A sent item was not recorded in the Sent journal");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("A sent item was not recorded in the Sent journal ({Exception})",
                ex.GetType().Name);
        }
    }

    /// <summary>Why this device may not send now: its enrolment could not be read, or it is barred.</summary>
    private async Task<OutboxPassOutcome?> DeviceRefusesAsync(
        OfflineAccount account, CancellationToken cancellationToken)
    {
        OfflineRecordRead<OfflineEnrolmentRecord> enrolment =
            await _enrolments.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (enrolment.Outcome is OfflineReadOutcome.Failed) return OutboxPassOutcome.CannotTell;
        if (enrolment.Found && enrolment.Value.Status is OfflineDeviceStatus.Barred)
            return OutboxPassOutcome.Barred;
        return null;
    }

    /// <summary>Whether the phone a held item was kept on is one this device holds as barred; such an
    /// item is not sent. When the list cannot be read, a retry is scheduled.</summary>
    private async Task<bool> HeldByBarAsync(OfflineAccount account, HeldItemRecord record,
                                            CancellationToken cancellationToken)
    {
        if (_deviceBars is null || record.KeptOnDevice is not { } phone) return false;
        HeldBarsRead barred;
        try { barred = await _deviceBars.ReadAsync(account, cancellationToken).ConfigureAwait(false); }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("The list of barred phones could not be read ({Exception})", ex.GetType().Name);
            barred = HeldBarsRead.CannotTell;
        }
        // When the list cannot be read, a retry is scheduled, but the answer still comes from
        // Holds on the CannotTell result.
        if (!barred.Read) RetryLater();
        return barred.Holds(record);
    }

    /// <summary>Whether the server takes held work now, and the kinds it accepts.</summary>
    private async Task<GateRead> GateAsync(OfflineAccount account, Guid session,
                       IReadOnlyList<string> families, CancellationToken cancellationToken)
    {
        HashSet<string> none = new(StringComparer.Ordinal);
        if (!StillSignedIn(account, session)) return new GateRead(OutboxPassOutcome.NotSignedIn, none);
        // Sign-in is checked on both sides of the server call. An answer that arrives after the
        // person changed is neither recorded nor acted on.
        var capabilities = await _sender.ReadHeldWorkCapabilitiesAsync(cancellationToken).ConfigureAwait(false);
        if (!StillSignedIn(account, session)) return new GateRead(OutboxPassOutcome.NotSignedIn, none);
        _serverTime.Saw(capabilities.ServerUtc);
        // A missing answer body clears the epoch for this pass, so items are then held against the
        // journal's last epoch, or wait.
        _passEpoch = capabilities.Value is { } dto
            ? EpochSaid.Of(dto.EpochId, dto.EpochReason, dto.ServerStartId)
            : null;
        HashSet<string> open = new(StringComparer.Ordinal);
        bool starting = false;
        foreach (string family in families)
            switch (OutboxGate.Decide(capabilities, family))
            {
                case OutboxGateState.Open:
                    TakesNone(account, family, false);
                    open.Add(family);
                    break;
                case OutboxGateState.Starting:
                    TakesNone(account, family, false);
                    starting = true;
                    break;
                case OutboxGateState.Off:
                    TakesNone(account, family, true);
                    break;
                case OutboxGateState.Unreachable:
                    RetryLater();
                    return new GateRead(OutboxPassOutcome.Unreachable, none);
                case OutboxGateState.SignedOut:
                    return new GateRead(OutboxPassOutcome.SignedOut, none);
                default:
                    RetryLater();
                    return new GateRead(OutboxPassOutcome.Unanswered, none);
            }
        if (starting)
        {
            // Starting schedules its own later pass, so the caller is told not to repeat at once.
            _passWaits = true;
            SendAfter(OutboxGate.StartingWait);
        }
        // When at least one family is open, the pass goes ahead even if others are Starting or
        // Off.
        return open.Count > 0
            ? new GateRead(null, open)
            : new GateRead(starting ? OutboxPassOutcome.Starting : OutboxPassOutcome.ServerDoesNotTakeNotes, open);
    }

    /// <summary>Whether the same person is still signed in after a wait on something slow.</summary>
    private bool StillSignedIn(OfflineAccount account, Guid session)
    {
        Guid? current = _session.SessionId;
        return current is not null && current == session && OfflineAccount.Of(_session) == account;
    }

    /// <summary>Remembers, or forgets, an answer refusing this kind of work for one person.</summary>
    private void TakesNone(OfflineAccount account, string family, bool none)
    {
        lock (_gate)
            if (none) _serverTakesNone.Add((account, family));
            else _serverTakesNone.Remove((account, family));
    }

    /// <summary>Schedules the next attempt on the growing ladder of <see cref="RetryWaits" />, when online.</summary>
    private void RetryLater()
    {
        // Offline, nothing is scheduled and the counter does not rise.
        // SendAfterRecoveryWhileOnline restarts sending.
        if (!_connection.IsOnline) return;
        TimeSpan wait;
        lock (_gate)
        {
            // The index stops at the last rung. _retries 0 gives 1 minute, 3 gives 8 minutes, and
            // 4 or more gives 15 minutes; the counter keeps rising until Settled.
            wait = RetryWaits[Math.Min(_retries, RetryWaits.Count - 1)];
            _retries++;
        }
        _passWaits = true;
        SendAfter(Spread(wait));
    }

    /// <summary>Schedules the next attempt after the wait the server asked for, or
    /// <see cref="LaterWait" /> when it named none, never longer than <see cref="MaxLaterWait" />.</summary>
    private void Later(TimeSpan? asked)
    {
        // A null or non-positive Retry-After fails the comparison and falls back to LaterWait. For
        // example, 30 minutes asked becomes 10 minutes.
        TimeSpan wait = asked > TimeSpan.Zero ? asked.Value : LaterWait;
        if (wait > MaxLaterWait) wait = MaxLaterWait;
        _passWaits = true;
        SendAfter(Spread(wait));
    }

    /// <summary>The pass ended with nothing wrong: the next retry starts again at a minute.</summary>
    private void Settled()
    {
        lock (_gate) _retries = 0;
    }

    /// <summary>A wait plus a small random part of it (<see cref="WaitSpread" />).</summary>
    private TimeSpan Spread(TimeSpan wait)
    {
        double factor = _random();
        // A NaN or out-of-range random value is clamped to the range 0 to 1, so the wait never
        // shrinks and grows by at most a fifth.
        factor = double.IsNaN(factor) || factor < 0 ? 0 : factor > 1 ? 1 : factor;
        // For example, a 10-minute wait with a factor of 0.5 adds 10 × 0.2 × 0.5 = 1 minute,
        // giving 11 minutes.
        return wait + TimeSpan.FromTicks((long)(wait.Ticks * WaitSpread * factor));
    }

    /// <summary>The note's parts into the typed save request.</summary>
    private static HeldNoteSend Send(HeldItemEntry entry, HeldNoteParts parts, Guid session)
        => new(entry.Record.ItemId, parts.Context.SubjectId, new Raldalio.Application.DTOs.Notes.SavePersonNoteRequest
        {
            Title = parts.Typed.Title,
            Body = parts.Typed.Body,
            CategoryId = parts.Typed.CategoryId,
            NoteTierId = parts.Typed.NoteTierId,
            IdempotencyKey = entry.Record.IdempotencyKey
        }, entry.Record.WriterVersion, entry.Record.SchemaVersion, entry.Record.WrittenAtUtc, entry.Record.ClampLowUtc, session,
            entry.Record.KeptOnDevice);

    /// <summary>The journal entry's parts into the typed save request; its key is the request id.</summary>
    private static HeldJournalSend JournalSend(HeldItemEntry entry, HeldJournalParts parts, Guid session)
    {
        // The server uses this key as the request id, so a missing or empty GUID is refused. The
        // ArgumentException is caught where the send is built.
        if (!Guid.TryParse(entry.Record.IdempotencyKey, out Guid journalKey) || journalKey == Guid.Empty)
            throw new ArgumentException("A held journal entry's key is its request id.", nameof(entry));
        HeldJournalTyped typed = parts.Typed;
        return new HeldJournalSend(entry.Record.ItemId, parts.Context.ClientId, new CreateJournalRequest(
            journalKey, typed.ObjectiveId, typed.EntryType, typed.Content, typed.ProgressMarkerId, typed.MilestoneId,
            typed.WrittenAt, typed.AppointmentId,
            typed.Photos.Count is 0 ? null : typed.Photos.Select(photo =>
                new JournalPhotoUpload(photo.Base64Data, photo.FileName, photo.ContentType)).ToList()),
            entry.Record.WriterVersion, entry.Record.SchemaVersion, entry.Record.WrittenAtUtc, entry.Record.ClampLowUtc,
            session, entry.Record.KeptOnDevice);
    }

    /// <summary>Sets the item being sent and tells observers.</summary>
    private void SetSending(Guid? item)
    {
        lock (_gate) _sending = item;
        Changed?.Invoke();
    }

    /// <summary>Sets the timer for a pass, unless an earlier one is already due.</summary>
    private void Schedule(TimeSpan wait)
    {
        lock (_gate)
        {
            if (_disposed) return;
            DateTimeOffset due = _clock.GetUtcNow() + wait;
            // An earlier or equal due time already set is kept, so many requests collapse into the
            // soonest single pass.
            if (_timer is not null && _due is { } current && current <= due) return;
            _timer?.Dispose();
            _due = due;
            // The outbox is passed as the timer state, so the callback does not capture it in a
            // closure.
            _timer = _clock.CreateTimer(state => ((Outbox)state!).Fire(), this, wait, Timeout.InfiniteTimeSpan);
        }
    }

    /// <summary>The timer ran out: a pass starts for the person signed in now, if any.</summary>
    private void Fire()
    {
        lock (_gate)
        {
            // The fired timer is cleared before the pass starts, so a pass can schedule the next
            // one.
            _timer?.Dispose();
            _timer = null;
            _due = null;
            if (_disposed) return;
        }
        // The pass runs for whoever is signed in when the timer fires, not for the person who
        // scheduled it. Nothing runs while viewing as someone else.
        if (_viewingAs.IsViewingAs || OfflineAccount.Of(_session) is not { } account) return;
        Scheduled = RunAsync(account);
    }

    /// <summary>A scheduled pass; a failure is only logged.</summary>
    private async Task RunAsync(OfflineAccount account)
    {
        try
        {
            await SendAsync(account, CancellationToken.None).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // The exception type is logged, not its message.
            _logger?.LogWarning("A held work pass failed ({Exception})", ex.GetType().Name);
        }
    }

    /// <summary>An opened item: who it is for, and how to build its send.</summary>
    private sealed record OpenedItem(int Subject, Func<PreparedSend> Build);

    /// <summary>One item, ready to go: its integrity values and the call that sends it.</summary>
    private sealed record PreparedSend(Guid ItemId, string WriterVersion, int SchemaVersion, DateTime WrittenAtUtc,
                                       DateTime? SeenUtc, Func<CancellationToken, Task<HeldSendAnswer>> SendAsync);

    /// <summary>What the gate answered: the outcome when it answered no, and the kinds left open.</summary>
    private sealed record GateRead(OutboxPassOutcome? Closed, IReadOnlySet<string> Open);
}

using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Raldalio.Core.Offline.Copy;
using Raldalio.Core.Offline.Sealing;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Replay;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Items;

/// <summary>
/// Keeps the writes a hand kept for later on this computer, sealed, one
/// file each, and gives them back in arrival order when there is someone
/// to send them to.
/// </summary>
/// <remarks>
/// A record that is already kept under the same scope is recognised as
/// such instead of written a second time (<see cref="HoldCoreAsync"/>), so
/// two windows put through the same note keep one line between them.
/// </remarks>
public sealed partial class HeldItemStore
{
    /// <summary>
    /// Six for "items/", eight sequence digits, one dash, a 32-character scope name and ".bin": 6 +
    /// 8 + 1 + 32 + 4 = 51, the length TryItemPath insists on.
    /// </summary>
    private const int ItemPathLength = 51;

    /// <summary>The schema version a record's summary part is written with.</summary>
    public const int SummarySchema = 1;

    private readonly IOfflineFiles _files;
    private readonly IOfflineLocalKeys _keys;
    private readonly HeldWorkOptions _options;
    private readonly TimeProvider _clock;
    private readonly ILogger<HeldItemStore>? _logger;
    private readonly SentJournal? _journal;
    private readonly IReadOnlyList<string> _carriedEpochs;

    public HeldItemStore(
        IOfflineFiles files,
        IOfflineLocalKeys keys,
        HeldWorkOptions options,
        TimeProvider? clock = null,
        ILogger<HeldItemStore>? logger = null,
        SentJournal? journal = null,
        IReadOnlyList<string>? carriedEpochs = null)
    {
        _files = files ?? throw new ArgumentNullException(nameof(files));
        _keys = keys ?? throw new ArgumentNullException(nameof(keys));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
        _journal = journal;
        _carriedEpochs = carriedEpochs ?? HeldEpochRules.CarriedAcross;
    }

    /// <summary>The clock the store reads ages with.</summary>
    public TimeProvider Clock => _clock;

    // ------------------------------------------------------------------
    // Holding a note add for later
    // ------------------------------------------------------------------

    /// <summary>Keeps an Add whose answer has not come back, as is, until there is a way to say it was heard.</summary>
    /// <remarks>
    /// Idempotent against a hand holding the same note twice: the existing line is returned, and a
    /// different note under the same key is refused. The scan of the items folder and the write are
    /// kept under one lock, so two holdings of the same note cannot both find nothing and both write.
    /// </remarks>
    public Task<HoldResult> HoldNoteAddAsync(
        HeldNoteAdd note,
        CancellationToken cancellationToken = default)
        => HoldNoteAddAsync(note, refuseNew: null, cancellationToken);

    /// <summary>
    /// Keeps an Add whose answer has not come back, adding none when
    /// asking says to, under the same lock that makes it wait its turn.
    /// </summary>
    /// <remarks>
    /// When <paramref name="refuseNew"/> is given, an existing line is still recognised, but no new
    /// line is written and the keys are only read, never made: the refusal is given back instead.
    /// </remarks>
    public Task<HoldResult> HoldNoteAddAsync(
        HeldNoteAdd note,
        string? refuseNew,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(note);

        var refusal = Refusal(note);
        if (refusal is not null)
        {
            return Task.FromResult(HoldResult.NotKept(refusal));
        }

        var request = note.Request;
        var account = note.Account;
        var key = request.IdempotencyKey;
        var fields = new HeldNoteTyped(
            request.Title ?? string.Empty,
            request.Body ?? string.Empty,
            request.CategoryId,
            request.NoteTierId);

        return HoldCoreAsync(
            account,
            HeldItemScopes.NoteAdd(account.TenantId, note.SubjectId, key),
            refuseNew,
            (existing, local) =>
            {
                var opened = OpenNote(existing, local);
                if (!opened.Succeeded)
                {
                    return Words.Unreadable;
                }

                return opened.Value!.Typed == fields && opened.Value.Context.SubjectId == note.SubjectId
                    ? null
                    : Words.OtherWords;
            },
            make: (itemId, writer, local) => new HeldItemRecord
            {
                Family = "notes",
                Kind = "note-add",
                SchemaVersion = 1,
                AuthorUserId = note.AuthorUserId,
                IdempotencyKey = key,
                Typed = HeldItemFormat.SealPart(
                    itemId, "typed", CopyKinds.ItemTyped("note-add"), 1, writer,
                    fields, local.Key, local.Scope),
                Context = HeldItemFormat.SealPart(
                    itemId, "context", CopyKinds.ItemContext("note-add"), 1, writer,
                    new HeldNoteContext(note.SubjectId, note.SubjectKind), local.Key, local.Scope),
                Summary = HeldItemFormat.SealPart(
                    itemId, "summary", "item.summary", 1, writer,
                    new HeldItemSummary(note.Summary), local.Key, local.Scope),
            },
            note.WrittenAtUtc,
            note.LastServerSeenUtc,
            checkRoom: false,
            what: "note",
            cancellationToken);
    }

    // ------------------------------------------------------------------
    // Holding a journal entry for later
    // ------------------------------------------------------------------

    /// <summary>
    /// Keeps a journal entry whose answer has not come back, the sender's
    /// request id its key under the client it is kept under
    /// (<see cref="HeldItemScopes.JournalAdd"/>).
    /// </summary>
    /// <remarks>
    /// The contract is the note add's one. The line is recognised by
    /// <see cref="HeldJournalTyped.SameAs(HeldJournalTyped)"/>, which compares what the entry says;
    /// a <em>different</em> entry under the same request is refused. The room left is checked
    /// before a new entry is written.
    /// </remarks>
    public Task<HoldResult> HoldJournalAddAsync(
        HeldJournalAdd journal,
        string? refuseNew = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(journal);

        var refusal = Refusal(journal);
        if (refusal is not null)
        {
            return Task.FromResult(HoldResult.NotKept(refusal));
        }

        var request = journal.Request;
        var account = journal.Account;
        var key = request.RequestId.ToString("D");
        var fields = new HeldJournalTyped(
            request.ObjectiveId,
            request.EntryType,
            request.Content ?? string.Empty,
            request.ProgressMarkerId,
            request.MilestoneId,
            request.WrittenAt,
            request.AppointmentId,
            (request.Photos ?? new List<JournalPhotoUpload>())
                .Select(photo => new HeldJournalPhoto(photo.Base64Data, photo.FileName, photo.ContentType))
                .ToList());

        return HoldCoreAsync(
            account,
            HeldItemScopes.JournalAdd(account.TenantId, journal.ClientId, key),
            refuseNew,
            (existing, local) =>
            {
                var opened = OpenJournal(existing, local);
                if (!opened.Succeeded)
                {
                    return Words.Unreadable;
                }

                return opened.Value!.Typed.SameAs(fields) && opened.Value.Context.ClientId == journal.ClientId
                    ? null
                    : Words.OtherEntry;
            },
            make: (itemId, writer, local) => new HeldItemRecord
            {
                Family = "journals",
                Kind = "journal-add",
                SchemaVersion = 1,
                AuthorUserId = journal.AuthorUserId,
                IdempotencyKey = key,
                Typed = HeldItemFormat.SealPart(
                    itemId, "typed", CopyKinds.ItemTyped("journal-add"), 1, writer,
                    fields, local.Key, local.Scope),
                Context = HeldItemFormat.SealPart(
                    itemId, "context", CopyKinds.ItemContext("journal-add"), 1, writer,
                    new HeldJournalContext(journal.ClientId), local.Key, local.Scope),
                Summary = HeldItemFormat.SealPart(
                    itemId, "summary", "item.summary", 1, writer,
                    new HeldItemSummary(journal.Summary), local.Key, local.Scope),
            },
            journal.WrittenAtUtc,
            journal.LastServerSeenUtc,
            checkRoom: true,
            what: "journal entry",
            cancellationToken);
    }

    /// <summary>The one lock, scan, and write a holding of either family performs.</summary>
    private async Task<HoldResult> HoldCoreAsync(
        OfflineAccount account,
        string scope,
        string? refuseNew,
        Func<HeldItemEntry, LocalSeal, string?> differs,
        Func<Guid, string, LocalSeal, HeldItemRecord> make,
        DateTime writtenAtUtc,
        DateTime? lastServerSeenUtc,
        bool checkRoom,
        string what,
        CancellationToken cancellationToken)
    {
        // The scan and the write are one stroke: two holdings of the same
        // scope must not both find nothing and both write.
        using var held = await _files.TryLockAsync(
            account, OfflineLock.Items, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);

        if (held is null)
        {
            return HoldResult.NotKept(Words.Busy);
        }

        // Naming a held record needs the account's naming key, and that
        // needs the keys to exist: while they cannot be made, nothing
        // brings this write back, and the caller's way back has to say
        // what it means instead of asking that it be tried again.
        var use = refuseNew is null ? OfflineKeyUse.ReadOrMake : OfflineKeyUse.ReadOnly;
        var names = await ScopeNameAsync(account, scope, use, cancellationToken).ConfigureAwait(false);
        if (names is null)
        {
            // With refuseNew given, the caller's own refusal is returned in place of the key
            // reason, as in every other branch that would otherwise write.
            return HoldResult.NotKept(refuseNew ?? Words.NoNamingKey);
        }

        using var local = await LocalAsync(account, use, cancellationToken).ConfigureAwait(false);
        if (local is null)
        {
            return HoldResult.NotKept(refuseNew ?? Words.NoLocalKey);
        }

        var listed = await _files.ListAsync(account, "items/", cancellationToken).ConfigureAwait(false);
        if (!listed.Listed)
        {
            return HoldResult.NotKept(listed.Why ?? "The folder could not be listed.");
        }

        var paths = ItemPaths(listed.Paths);

        // What is already kept under this scope is recognised: the same record a
        // retried write wrote again is that line, and one that says something else
        // is refused instead of being written beside it.
        foreach (var (existingPath, _, _) in paths.Where(item => item.Scope == names))
        {
            var (existing, fault) = await OpenAtAsync(account, existingPath, local, cancellationToken).ConfigureAwait(false);
            if (existing is not null)
            {
                var refusal = differs(existing, local);
                if (refusal is not null)
                {
                    return HoldResult.NotKept(refusal);
                }

                // A line that does not need the hand is kept as it is; one that
                // does is set waiting again.
                if (existing.Record.State != HeldItemState.NeedsYou)
                {
                    return HoldResult.KeptAs(existing.Record.ItemId);
                }

                if (refuseNew is not null)
                {
                    return HoldResult.NotKept(refuseNew);
                }

                var rewritten = await UpdateLockedAsync(
                    account,
                    existing,
                    record => record with
                    {
                        State = HeldItemState.Waiting,
                        Attempts = 0,
                        LastServerSaid = null,
                    },
                    local,
                    cancellationToken).ConfigureAwait(false);

                return rewritten is not null
                    ? HoldResult.KeptAs(existing.Record.ItemId)
                    : HoldResult.NotKept("The disk refused the write.");
            }

            // One that will not open is set aside first, exactly as the sweep
            // would, and the scan goes on.
            if (fault is { NeverOpens: true })
            {
                if (await _files.SetAsideAsync(account, fault.Path, fault.Why, cancellationToken).ConfigureAwait(false))
                {
                    continue;
                }

                return HoldResult.NotKept("The disk refused the write.");
            }

            // One the disk would not give back could have been this one, and allowing
            // its way past it would keep a second line under the same key.
            if (fault is not null)
            {
                return HoldResult.NotKept(fault.Why);
            }
        }

        if (refuseNew is not null)
        {
            return HoldResult.NotKept(refuseNew);
        }

        // The next sequence is one past the highest listed, not one past the count, so a gap left
        // by an erased item is never filled and arrival order stays the order of the numbers.
        var sequence = paths.Count == 0 ? 1 : paths.Max(item => item.Sequence) + 1;
        // Eight digits hold at most 99999999; a sequence past that could not be written into the
        // path TryItemPath reads back, so the store reports itself full instead.
        if (sequence > 99999999L)
        {
            return HoldResult.NotKept(Words.Full);
        }

        var path = CopyPaths.Item(sequence, names);
        var itemId = Guid.NewGuid();

        // What the record was written under is stamped from the journal read now,
        // the same read-then-write stroke as everything else here.
        var keptUnderEpoch = await KeptUnderAsync(account, cancellationToken).ConfigureAwait(false);

        // The instants are kept to whole seconds before the record is sealed.
        var written = Whole(writtenAtUtc);
        // A last-seen time that is not marked UTC is dropped rather than read as local time.
        var seen = lastServerSeenUtc is { Kind: DateTimeKind.Utc } seenUtc ? Whole(seenUtc) : (DateTime?)null;
        var (old, ends) = HeldItemAges.For(written, seen);

        byte[] file;
        try
        {
            // The fields set here override anything make put on them, so the identity, scope,
            // account and starting state of every new record come from this method alone.
            var record = make(itemId, _options.WriterVersion, local) with
            {
                ItemId = itemId,
                ScopeName = names,
                WriterVersion = _options.WriterVersion,
                TenantId = account.TenantId,
                AccountId = account.AccountId,
                WrittenAtUtc = written,
                ClampLowUtc = seen,
                OldAtUtc = old,
                EndsAtUtc = ends,
                State = HeldItemState.Waiting,
                Attempts = 0,
                KeptUnderEpoch = keptUnderEpoch,
                KeptOnDevice = KeptOn(account),
                Keys = null,
            };

            file = HeldItemFormat.Seal(record, _options.WriterVersion, local.Key, local.Scope, path);
        }
        catch (Exception exception) when (exception is ArgumentException or JsonException or CryptographicException)
        {
            _logger?.LogWarning(
                "A held {What} was not kept: it could not be sealed ({Exception})",
                what,
                exception.GetType().Name);

            return HoldResult.NotKept(Words.NotSealed);
        }

        // The record has to read back exactly as it must, here and now, or it is not written at all.
        var expected = itemId;
        var reads = HeldItemFormat.Open(file, local.Key, local.Scope, path);
        if (!reads.Succeeded || reads.Value!.ItemId != expected)
        {
            return HoldResult.NotKept(Words.NotSealed);
        }

        // Only journal entries, which may carry photos, check room; note adds are written without
        // the allowance check.
        if (checkRoom)
        {
            var refusal = await RoomProblemAsync(account, paths.Select(item => item.Path), file.LongLength, cancellationToken).ConfigureAwait(false);
            if (refusal is not null)
            {
                _logger?.LogWarning(
                    "A held {What} was not kept: {Why}",
                    what,
                    refusal);

                return HoldResult.NotKept(refusal);
            }
        }

        var write = await _files.WriteAsync(account, path, file, cancellationToken).ConfigureAwait(false);
        if (!write.Kept)
        {
            _logger?.LogWarning(
                "A held {What} was not kept: {Why}",
                what,
                write.Why);

            return HoldResult.NotKept(write.Why ?? "The disk refused the write.");
        }

        // The counts beside the records are rewritten after every successful write, under the same
        // lock, by reading the folder again.
        await WriteIndexAsync(account, local, cancellationToken).ConfigureAwait(false);

        _logger?.LogInformation(
            "A {What} was kept to send when Raldalio answers",
            what);

        return HoldResult.KeptAs(itemId);
    }

    /// <summary>
    /// The one problem to give instead of keeping <paramref name="bytes"/> more, or null while it
    /// still fits either allowance.
    /// </summary>
    /// <remarks>
    /// Two allowances, and the second is about the drive. A reading the drive would not give back
    /// is not refused for it: the cap on what is held is the one that is always computable.
    /// </remarks>
    private async Task<string?> RoomProblemAsync(
        OfflineAccount account,
        IEnumerable<string> items,
        long bytes,
        CancellationToken cancellationToken)
    {
        var held = bytes;
        foreach (var path in items)
        {
            // A length the disk does not give back counts as zero, so an unreadable file never
            // blocks a new holding on its own.
            held += await _files.LengthAsync(account, path, cancellationToken).ConfigureAwait(false) ?? 0;
        }

        if (held > _options.MaxHeldBytes)
        {
            return Words.AccountFull;
        }

        var free = await _files.FreeBytesAsync(cancellationToken).ConfigureAwait(false);
        // Free space is checked against this write alone; when the drive will not say, only the
        // held-bytes cap applies.
        if (free is not null && free.Value - bytes < _options.FreeSpaceMargin)
        {
            return Words.NoRoom;
        }

        return null;
    }

    /// <summary>
    /// The device a hand named, or null when there is none.
    /// </summary>
    /// <remarks>
    /// A getter that does not answer is the hand not being asked, so the record simply does not carry it.
    /// </remarks>
    private Guid? KeptOn(OfflineAccount account)
    {
        var kept = _options.KeptOn?.Invoke(account);
        // An empty Guid counts as no device, so a getter that answers Guid.Empty leaves the record
        // without one.
        return kept is { } id && id != Guid.Empty ? id : null;
    }

    /// <summary>
    /// The local schema epochs a line held offline now ages by, or null when the journal could
    /// not be read.
    /// </summary>
    /// <remarks>
    /// The store answers for the record it writes rather than asking its caller. A journal that
    /// has not been read back is stamped with the epochs carried across alone
    /// (<see cref="HeldEpochRules.CarriedAcross"/>).
    /// </remarks>
    private async Task<string?> KeptUnderAsync(OfflineAccount account, CancellationToken cancellationToken)
    {
        if (_journal is null)
        {
            return null;
        }

        try
        {
            var opened = await _journal.ReadAsync(account, cancellationToken).ConfigureAwait(false);
            // An unread journal still stamps the carried-across epochs; only a throw, or no
            // journal at all, leaves the stamp null.
            return opened.Read
                ? HeldEpochRules.KeptUnder(opened.File.Heard, opened.File.HeardReason, _carriedEpochs)
                : HeldEpochRules.KeptUnder(null, null, _carriedEpochs);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _logger?.LogWarning(
                "The Sent journal could not be read to stamp a kept note ({Exception})",
                exception.GetType().Name);

            return null;
        }
    }

    private static string? Refusal(HeldNoteAdd note)
    {
        if (!note.Account.IsComplete)
        {
            return Words.NotAnAccount;
        }

        if (note.Request is null || !ReplayHeaders.IsKey(note.Request.IdempotencyKey))
        {
            return Words.NoKey;
        }

        if (note.SubjectId <= 0)
        {
            return Words.NoSubject;
        }

        if (note.AuthorUserId <= 0)
        {
            return Words.NoAuthor;
        }

        if (note.WrittenAtUtc.Kind != DateTimeKind.Utc)
        {
            return Words.NotUtc;
        }

        if (HeldItemText.Line(note.Summary).Length == 0)
        {
            return Words.NoSummary;
        }

        return null;
    }

    private static string? Refusal(HeldJournalAdd journal)
    {
        if (!journal.Account.IsComplete)
        {
            return Words.NotAnAccount;
        }

        if (journal.Request is null || journal.Request.RequestId == Guid.Empty)
        {
            return Words.NoRequest;
        }

        if (journal.ClientId <= 0)
        {
            return Words.NoClient;
        }

        if (journal.AuthorUserId <= 0)
        {
            return Words.NoAuthor;
        }

        if (journal.WrittenAtUtc.Kind != DateTimeKind.Utc)
        {
            return Words.NotUtc;
        }

        if (HeldItemText.Line(journal.Summary).Length == 0)
        {
            return Words.NoSummary;
        }

        // The last check is the journal's size limits, so a request passing every field check can
        // still be refused here.
        return HeldItemLimits.JournalProblem(journal.Request);
    }

    /// <summary>The instant kept to the whole second the record is sealed with.</summary>
    /// <remarks>
    /// Truncated rather than rounded: <c>11:59:59.9</c> rounded would be a stroke away from the
    /// next day's.
    /// </remarks>
    private static DateTime Whole(DateTime utc)
        => new(utc.Ticks - utc.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);

    // ------------------------------------------------------------------
    // Reading what is held, without anyone having to answer yet
    // ------------------------------------------------------------------

    /// <summary>
    /// Every record this account has kept that still opens here, parsed, in
    /// the order they were kept.
    /// </summary>
    /// <remarks>
    /// Does not move, set aside, or erase anything: a screen asks this
    /// whenever it turns up to count what is waiting on it, and those
    /// endings belong to <see cref="TidyAsync"/>. A record that is
    /// gone now is simply not in the answer.
    /// </remarks>
    public Task<HeldItemsRead> ReadAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => ReadCoreAsync(account, held: null, OfflineKeyUse.ReadOnly, cancellationToken);

    /// <summary>
    /// Sets aside what will never open and erases what has reached its end, then gives back what
    /// is left.
    /// </summary>
    /// <remarks>
    /// A record that does not open only just now is never given up on here. The counts kept beside
    /// the records are written again when anything was moved or erased, or when they no longer
    /// match what is left.
    /// </remarks>
    public async Task<HeldItemsRead> TidyAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        if (!account.IsComplete)
        {
            return HeldItemsRead.Failed(Words.NotAnAccount);
        }

        // Changing an item this late re-reads it under the one lock every
        // other change takes, so a drain can never be left updating a file
        // that something just moved aside.
        using var held = await _files.TryLockAsync(
            account, OfflineLock.Items, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);

        if (held is null)
        {
            return HeldItemsRead.Failed(Words.Busy);
        }

        var listed = await _files.ListAsync(account, "items/", cancellationToken).ConfigureAwait(false);
        if (!listed.Listed)
        {
            return HeldItemsRead.Failed(listed.Why ?? "The folder could not be listed.");
        }

        // With nothing held no key is made; the counts file, when there is one, is only
        // read with an existing key and written again when it does not say nothing.
        if (ItemPaths(listed.Paths).Count == 0)
        {
            // The counts file is only rewritten with a key that already exists; with no key
            // nothing is created for an empty folder.
            if (listed.Paths.Contains("items/index.bin", StringComparer.Ordinal))
            {
                using var reader = await LocalAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
                if (reader is not null
                    && !await IndexMatchesAsync(account, reader, HeldItemsRead.None, cancellationToken).ConfigureAwait(false))
                {
                    await WriteIndexAsync(account, reader, HeldItemsRead.None, cancellationToken).ConfigureAwait(false);
                }
            }

            return HeldItemsRead.None;
        }

        using var local = await LocalAsync(account, OfflineKeyUse.ReadOrMake, cancellationToken).ConfigureAwait(false);

        // The key was just made or read above, so the read is told to reuse it and never make one
        // itself.
        var read = await ReadCoreAsync(account, local, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (!read.Read || local is null)
        {
            return read;
        }

        var changed = false;
        foreach (var fault in read.Faults.Where(fault => fault.NeverOpens))
        {
            // Each never-open fault is opened once more under the lock before being moved aside,
            // so a file replaced since the scan is not set aside by mistake.
            var (_, settled) = await OpenAtAsync(account, fault.Path, local, cancellationToken).ConfigureAwait(false);
            if (settled is { NeverOpens: true }
                && await _files.SetAsideAsync(account, settled.Path, settled.Why, cancellationToken).ConfigureAwait(false))
            {
                changed = true;
                _logger?.LogWarning("A held item that will not open was set aside");
            }
        }

        var now = _clock.GetUtcNow().UtcDateTime;
        var kept = new List<HeldItemEntry>(read.Items.Count);
        foreach (var entry in read.Items)
        {
            // An erase the disk refuses keeps the entry in the answer, so what is returned matches
            // what is still on disk.
            if (_options.EraseAtEnd && HeldItemAges.MayErase(entry.Record, now)
                && await _files.DeleteAsync(account, entry.Path, cancellationToken).ConfigureAwait(false))
            {
                changed = true;
                _logger?.LogInformation("A held item reached its end and was erased");
            }
            else
            {
                kept.Add(entry);
            }
        }

        // Faults that can never open were either moved aside or will be found again next time;
        // only the ones that may open later are reported.
        var tidied = read with { Items = kept, Faults = read.Faults.Where(fault => !fault.NeverOpens).ToList() };

        if (changed || !await IndexMatchesAsync(account, local, tidied, cancellationToken).ConfigureAwait(false))
        {
            await WriteIndexAsync(account, local, tidied, cancellationToken).ConfigureAwait(false);
        }

        return tidied;
    }

    /// <summary>
    /// Opens a held note add's three parts back into their differently kept parts.
    /// </summary>
    /// <remarks>
    /// Fails with <c>PurposeKeyNotHeld</c> while the record's parts are under keys of their own,
    /// so a caller tells that apart from a record that will not open.
    /// </remarks>
    public async Task<SealResult<HeldNoteParts>> OpenNoteAsync(
        OfflineAccount account,
        HeldItemEntry entry,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entry);

        using var local = await LocalAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        return local is null
            ? SealResult<HeldNoteParts>.Fail(SealFailure.KeyUnavailable, "the account's local key could not be read now")
            : OpenNote(entry, local);
    }

    /// <summary>
    /// Opens a held journal entry add's three parts back into their differently kept parts.
    /// </summary>
    /// <remarks>
    /// The same key rule as <see cref="OpenNoteAsync"/>. A record that lost the photos it named
    /// opens with none at all.
    /// </remarks>
    public async Task<SealResult<HeldJournalParts>> OpenJournalAsync(
        OfflineAccount account,
        HeldItemEntry entry,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entry);

        using var local = await LocalAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        return local is null
            ? SealResult<HeldJournalParts>.Fail(SealFailure.KeyUnavailable, "the account's local key could not be read now")
            : OpenJournal(entry, local);
    }

    // ------------------------------------------------------------------
    // One whole look, named: what is waiting and what was settled
    // ------------------------------------------------------------------

    /// <summary>
    /// Every record kept under the account that this store can name, opened into its
    /// differently sealed parts, with what could not be read back kept as faults.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Counts both what is waiting and what was settled, and nothing here moves,
    /// sets aside, or erases one. A screen that must only offer what is still unanswered
    /// filters by <see cref="HeldItemState"/> itself.
    /// </para>
    /// <para>
    /// Answers with nothing when the folder cannot be read: a screen draws zero of what it
    /// cannot see, never a made-up number. A record whose parts will not open is listed
    /// without them.
    /// </para>
    /// </remarks>
    public async Task<HeldItemsListing> ListAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        if (!account.IsComplete)
        {
            return HeldItemsListing.NotRead;
        }

        var listed = await _files.ListAsync(account, "items/", cancellationToken).ConfigureAwait(false);
        if (!listed.Listed)
        {
            return HeldItemsListing.NotRead;
        }

        var kept = ItemPaths(listed.Paths).Count;
        if (kept == 0)
        {
            return HeldItemsListing.None;
        }

        // Looking never makes the keys: while they cannot be read, the records are named
        // by how many there are.
        using var local = await LocalAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (local is null)
        {
            return HeldItemsListing.NotReadOf(kept);
        }

        var read = await ReadCoreAsync(account, local, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (!read.Read)
        {
            return HeldItemsListing.NotReadOf(kept);
        }

        return new HeldItemsListing(
            Read: true,
            Items: read.Items.Select(entry =>
            {
                if (entry.Record.Kind == "journal-add")
                {
                    var journal = OpenJournal(entry, local);
                    return new HeldItemListed(entry, null, journal.Succeeded ? journal.Value : null);
                }

                var note = OpenNote(entry, local);
                return new HeldItemListed(entry, note.Succeeded ? note.Value : null, null);
            }).ToList(),
            Faults: read.Faults,
            Unread: 0);
    }

    /// <summary>What is said to a hand about the held work its contact still has waiting.</summary>
    /// <remarks>
    /// The records are read, not their parts. When they cannot be read, the counts last written
    /// beside them stand, or one unknown item rather than nothing.
    /// </remarks>
    public async Task<HeldWorkCounts> CountsAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        if (!account.IsComplete)
        {
            return HeldWorkCounts.None;
        }

        var read = await ReadAsync(account, cancellationToken).ConfigureAwait(false);
        if (read.Read)
        {
            return read.Counts();
        }

        return await ReadIndexAsync(account, cancellationToken).ConfigureAwait(false)
            ?? new HeldWorkCounts(1, 0, 0, 1);
    }

    /// <summary>Whether any record at all is kept under the account, without opening one.</summary>
    /// <remarks>
    /// Recognises the records by name alone, so no key is read or made to answer it.
    /// </remarks>
    public Task<bool> HoldsAnyAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => HeldItemsOnDisk.AnyAsync(_files, account, cancellationToken);

    /// <summary>
    /// What the store last said about how much it holds, without reading any record.
    /// </summary>
    /// <remarks>
    /// Answers null when no counts were ever written or they cannot be opened now.
    /// </remarks>
    public async Task<HeldWorkCounts?> ReadIndexAsync(OfflineAccount account, CancellationToken cancellationToken = default)
    {
        if (!account.IsComplete)
        {
            return null;
        }

        var raw = await _files.ReadAsync(account, "items/index.bin", cancellationToken).ConfigureAwait(false);
        if (!raw.Found)
        {
            return null;
        }

        using var local = await LocalAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        return local is null ? null : OpenIndex(raw.Bytes!, local)?.ToCounts();
    }

    // ------------------------------------------------------------------
    // Changing, claiming and removing what is held
    // ------------------------------------------------------------------

    /// <summary>
    /// Re-writes one held record with <paramref name="change"/> applied, under the items lock,
    /// or gives back null when it could not be done.
    /// </summary>
    public async Task<HeldItemRecord?> UpdateAsync(
        OfflineAccount account,
        HeldItemEntry entry,
        Func<HeldItemRecord, HeldItemRecord> change,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(change);

        using var held = await _files.TryLockAsync(
            account, OfflineLock.Items, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);

        if (held is null)
        {
            return null;
        }

        using var local = await LocalAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (local is null)
        {
            return null;
        }

        return await UpdateLockedAsync(account, entry, change, local, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Re-reads the record at its path and writes the change, under a lock already held.</summary>
    /// <remarks>
    /// A change may move a record's state, never what it is: its id, scope, parts and key stay.
    /// </remarks>
    private async Task<HeldItemRecord?> UpdateLockedAsync(
        OfflineAccount account,
        HeldItemEntry entry,
        Func<HeldItemRecord, HeldItemRecord> change,
        LocalSeal local,
        CancellationToken cancellationToken)
    {
        // The record is reopened at its path under the lock; a different id there means it was
        // replaced, and the change is not applied to the newcomer.
        var (current, _) = await OpenAtAsync(account, entry.Path, local, cancellationToken).ConfigureAwait(false);
        if (current is null || current.Record.ItemId != entry.Record.ItemId)
        {
            return null;
        }

        var next = change(current.Record);
        // A change that alters nothing returns without writing, so the counts are not rewritten
        // either.
        if (next == current.Record)
        {
            return next;
        }

        // Only state fields may differ; changing id, scope, sealed parts or key throws instead of
        // quietly turning one record into another.
        if (next.ItemId != current.Record.ItemId
            || next.ScopeName != current.Record.ScopeName
            || next.Typed != current.Record.Typed
            || next.Context != current.Record.Context
            || next.Summary != current.Record.Summary
            || next.IdempotencyKey != current.Record.IdempotencyKey)
        {
            throw new InvalidOperationException("A change to a held item may not change what it is.");
        }

        byte[] file;
        try
        {
            file = HeldItemFormat.Seal(next, _options.WriterVersion, local.Key, local.Scope, entry.Path);
        }
        catch (Exception exception) when (exception is ArgumentException or JsonException)
        {
            _logger?.LogWarning(
                "A held item's change was not kept: it could not be sealed ({Exception})",
                exception.GetType().Name);

            return null;
        }

        var write = await _files.WriteAsync(account, entry.Path, file, cancellationToken).ConfigureAwait(false);
        if (!write.Kept)
        {
            _logger?.LogWarning(
                "A held item's change was not kept: {Why}",
                write.Why);

            return null;
        }

        await WriteIndexAsync(account, local, cancellationToken).ConfigureAwait(false);
        return next;
    }

    /// <summary>Erases the record at <paramref name="path"/> when it is still the one named by <paramref name="itemId"/>.</summary>
    public async Task<bool> RemoveAsync(
        OfflineAccount account,
        string path,
        Guid itemId,
        CancellationToken cancellationToken = default)
    {
        using var held = await _files.TryLockAsync(
            account, OfflineLock.Items, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);

        if (held is null)
        {
            return false;
        }

        using var local = await LocalAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (local is null)
        {
            return false;
        }

        return await RemoveLockedAsync(account, path, itemId, local, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Erases the record named by <paramref name="itemId"/>, wherever it is kept.</summary>
    public Task<bool> RemoveAsync(OfflineAccount account, Guid itemId, CancellationToken cancellationToken = default)
        => DiscardAsync(account, itemId, () => false, cancellationToken);

    /// <summary>
    /// Erases the record named by <paramref name="itemId"/> unless <paramref name="onItsWay"/>
    /// says, once the lock is held, that it is already being sent.
    /// </summary>
    public async Task<bool> DiscardAsync(
        OfflineAccount account,
        Guid itemId,
        Func<bool> onItsWay,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(onItsWay);

        if (!account.IsComplete || itemId == Guid.Empty)
        {
            return false;
        }

        using var held = await _files.TryLockAsync(
            account, OfflineLock.Items, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);

        // onItsWay is asked only once the lock is held, so a sender that takes the lock first is
        // seen before anything is erased.
        if (held is null || onItsWay())
        {
            return false;
        }

        using var local = await LocalAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (local is null)
        {
            return false;
        }

        var read = await ReadCoreAsync(account, local, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        var found = read.Items.FirstOrDefault(entry => entry.Record.ItemId == itemId);

        // Only readable records can be found by id; one that will not open is never erased by this
        // path.
        return found is not null
            && await RemoveLockedAsync(account, found.Path, itemId, local, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs <paramref name="claim"/> under the items lock when the record is still there and still
    /// to be sent.
    /// </summary>
    /// <remarks>
    /// A record that could not be read just now is <see cref="HeldClaim.NotNow"/>; one that is gone,
    /// changed, settled, or will never open is <see cref="HeldClaim.Gone"/>.
    /// </remarks>
    public async Task<HeldClaim> ClaimAsync(
        OfflineAccount account,
        HeldItemEntry entry,
        Action claim,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(entry);
        ArgumentNullException.ThrowIfNull(claim);

        if (!account.IsComplete)
        {
            return HeldClaim.Gone;
        }

        using var held = await _files.TryLockAsync(
            account, OfflineLock.Items, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);

        if (held is null)
        {
            return HeldClaim.NotNow;
        }

        using var local = await LocalAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (local is null)
        {
            return HeldClaim.NotNow;
        }

        var (current, fault) = await OpenAtAsync(account, entry.Path, local, cancellationToken).ConfigureAwait(false);
        if (current is not null
            && current.Record.ItemId == entry.Record.ItemId
            && HeldItemStates.IsToSend(current.Record.State))
        {
            // claim runs while the lock is still held, so no other change can move, rewrite or
            // erase the record before it returns.
            claim();
            return HeldClaim.Claimed;
        }

        // A file that may open later is NotNow; absent, replaced, settled or never-opening is
        // Gone.
        return fault is { NeverOpens: false } ? HeldClaim.NotNow : HeldClaim.Gone;
    }

    /// <summary>Sets a held record aside, under the items lock, and writes the counts again.</summary>
    public async Task<bool> SetAsideAsync(
        OfflineAccount account,
        string path,
        string why,
        CancellationToken cancellationToken = default)
    {
        if (!TryItemPath(path, out _, out _))
        {
            return false;
        }

        using var held = await _files.TryLockAsync(
            account, OfflineLock.Items, OfflineLocks.DiskWait, cancellationToken).ConfigureAwait(false);

        if (held is null)
        {
            return false;
        }

        if (!await _files.SetAsideAsync(account, path, why, cancellationToken).ConfigureAwait(false))
        {
            return false;
        }

        using var local = await LocalAsync(account, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (local is not null)
        {
            await WriteIndexAsync(account, local, cancellationToken).ConfigureAwait(false);
        }

        return true;
    }

    /// <summary>
    /// Stamps the records named by <paramref name="itemIds"/> as told, keeping a stamp one already
    /// has, and gives back how many were stamped.
    /// </summary>
    public async Task<int> MarkToldAsync(
        OfflineAccount account,
        IReadOnlyCollection<Guid> itemIds,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(itemIds);

        if (itemIds.Count == 0)
        {
            return 0;
        }

        var told = _clock.GetUtcNow().UtcDateTime;
        var read = await ReadAsync(account, cancellationToken).ConfigureAwait(false);

        var stamped = 0;
        // Only records that currently read are stamped; each update takes the lock separately, so
        // one that changed in between is skipped and not counted.
        foreach (var item in read.Items.Where(entry => itemIds.Contains(entry.Record.ItemId)))
        {
            var updated = await UpdateAsync(
                account,
                item,
                record => record with { ToldAtUtc = record.ToldAtUtc ?? Whole(told) },
                cancellationToken).ConfigureAwait(false);

            if (updated is not null)
            {
                stamped++;
            }
        }

        return stamped;
    }

    /// <summary>Erases one record under a lock already held; a path already gone counts as removed.</summary>
    private async Task<bool> RemoveLockedAsync(
        OfflineAccount account,
        string path,
        Guid itemId,
        LocalSeal local,
        CancellationToken cancellationToken)
    {
        var (entry, fault) = await OpenAtAsync(account, path, local, cancellationToken).ConfigureAwait(false);
        if (entry is null || entry.Record.ItemId != itemId)
        {
            // Absent with no fault counts as removed; a different record at the path, or one that
            // cannot be read, is refused.
            return entry is null && fault is null;
        }

        if (!await _files.DeleteAsync(account, path, cancellationToken).ConfigureAwait(false))
        {
            return false;
        }

        await WriteIndexAsync(account, local, cancellationToken).ConfigureAwait(false);
        return true;
    }

    // ------------------------------------------------------------------
    // The counts kept beside the records
    // ------------------------------------------------------------------

    /// <summary>Reads what is held and writes its counts, when it could be read.</summary>
    private async Task WriteIndexAsync(OfflineAccount account, LocalSeal local, CancellationToken cancellationToken)
    {
        var read = await ReadCoreAsync(account, local, OfflineKeyUse.ReadOnly, cancellationToken).ConfigureAwait(false);
        if (read.Read)
        {
            await WriteIndexAsync(account, local, read, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>Seals and writes the counts of <paramref name="read"/>.</summary>
    private async Task WriteIndexAsync(
        OfflineAccount account,
        LocalSeal local,
        HeldItemsRead read,
        CancellationToken cancellationToken)
    {
        var index = HeldItemsIndex.From(read.Counts());
        var bytes = SealedEnvelope.Seal(
            SealedDocument.Create("item.index", 1, _options.WriterVersion, index),
            local.Key,
            local.Scope.At("items/index.bin"));

        var write = await _files.WriteAsync(account, "items/index.bin", bytes, cancellationToken).ConfigureAwait(false);
        if (!write.Kept)
        {
            _logger?.LogWarning(
                "The held work's counts were not kept: {Why}",
                write.Why);
        }
    }

    /// <summary>Whether the counts on disk open and say what <paramref name="read"/> says.</summary>
    private async Task<bool> IndexMatchesAsync(
        OfflineAccount account,
        LocalSeal local,
        HeldItemsRead read,
        CancellationToken cancellationToken)
    {
        var raw = await _files.ReadAsync(account, "items/index.bin", cancellationToken).ConfigureAwait(false);
        if (raw.Found)
        {
            var index = OpenIndex(raw.Bytes!, local);
            if (index is not null)
            {
                // The counts match only when they open and equal those of read; anything
                // unreadable counts as a mismatch and gets rewritten.
                return index == HeldItemsIndex.From(read.Counts());
            }
        }

        return false;
    }

    /// <summary>The trace, when it opens and holds what can be served, or null.</summary>
    private static HeldItemsIndex? OpenIndex(byte[] bytes, LocalSeal local)
    {
        var opened = SealedEnvelope.Open(bytes, local.Key, local.Scope.At("items/index.bin"));
        // Kind and schema are checked before the contents are parsed, so counts from another kind
        // or schema are never served.
        if (!opened.Succeeded || opened.Value!.Kind != "item.index" || opened.Value.SchemaVersion != 1)
        {
            return null;
        }

        try
        {
            return opened.Value.Read<HeldItemsIndex>();
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Reads every item at its <em>current</em> path and sequence.</summary>
    private async Task<HeldItemsRead> ReadCoreAsync(
        OfflineAccount account,
        LocalSeal? held,
        OfflineKeyUse use,
        CancellationToken cancellationToken)
    {

        if (!account.IsComplete)
        {
            return HeldItemsRead.Failed(Words.NotAnAccount);
        }

        var listed = await _files.ListAsync(account, "items/", cancellationToken).ConfigureAwait(false);
        if (!listed.Listed)
        {
            return HeldItemsRead.Failed(listed.Why ?? "The folder could not be listed.");
        }

        var paths = ItemPaths(listed.Paths);

        // A computer that has never kept anything has nothing to open, so the key is not asked
        // of. A hand that has not sent anything must not be the reason a key file gets written
        // and a keychain entry created.
        if (paths.Count == 0)
        {
            return HeldItemsRead.None;
        }

        // A key handed in belongs to the caller and is not disposed here; one read here is
        // disposed in finally.
        var local = held ?? await LocalAsync(account, use, cancellationToken).ConfigureAwait(false);
        try
        {
            // What was listed is never passed off as read: its names are how an item is recognised,
            // and nothing else has been checked about what is in the file. One that will not be opened
            // just now is a fault about this computer, not about those of its records that do open.
            if (local is null)
            {
                // With no key, Read is still true but every listed file becomes a NotNow fault, so
                // no item is claimed as read from its name alone.
                return new HeldItemsRead(
                    Read: true,
                    Items: Array.Empty<HeldItemEntry>(),
                    Faults: paths.Select(path => new HeldItemFault(path.Path, HeldItemFaultKind.NotNow, Words.NoLocalKey)).ToList(),
                    Why: null);
            }

            var items = new List<HeldItemEntry>(paths.Count);
            var faults = new List<HeldItemFault>();

            foreach (var (path, _, _) in paths)
            {
                var (entry, fault) = await OpenAtAsync(account, path, local, cancellationToken).ConfigureAwait(false);
                if (entry is not null)
                {
                    items.Add(entry);
                }
                else if (fault is not null)
                {
                    faults.Add(fault);
                }
            }

            return new HeldItemsRead(
                Read: true,
                Items: items.OrderBy(entry => entry.Sequence).ToList(),
                Faults: faults,
                Why: null);
        }
        finally
        {
            if (held is null)
            {
                local?.Dispose();
            }
        }
    }

    /// <summary>Reads one path and opens it, keeping what wrote it separate from why a name did not open.</summary>
    private async Task<(HeldItemEntry? Entry, HeldItemFault? Fault)> OpenAtAsync(
        OfflineAccount account,
        string path,
        LocalSeal local,
        CancellationToken cancellationToken)
    {
        if (!TryItemPath(path, out var sequence, out var scope))
        {
            return (null, null);
        }

        var read = await _files.ReadAsync(account, path, cancellationToken).ConfigureAwait(false);
        // A file gone since the listing yields neither entry nor fault, so it just drops out of
        // the answer.
        if (read.Outcome == OfflineReadOutcome.Absent)
        {
            return (null, null);
        }

        if (!read.Found)
        {
            return (null, new HeldItemFault(path, HeldItemFaultKind.NotNow, read.Why ?? "The file could not be read."));
        }

        var reads = HeldItemFormat.Open(read.Bytes!, local.Key, local.Scope, path);
        if (!reads.Succeeded)
        {
            // Failures in NeverOpens are permanent; keys this build lacks or a newer schema are
            // NotThisBuild, so a newer build may read them; anything else may open on a later try.
            var kind = NeverOpens.Contains(reads.Failure!.Value)
                ? HeldItemFaultKind.NeverOpens
                : reads.Failure is SealFailure.PurposeKeyNotHeld or SealFailure.NewerSchema
                    ? HeldItemFaultKind.NotThisBuild
                    : HeldItemFaultKind.NotNow;

            return (null, new HeldItemFault(
                path,
                kind,
                $"It did not open ({reads.Failure})."));
        }

        var item = reads.Value!;
        // A record that opens but names another tenant, account or scope than its path, or an
        // empty id, is never this account's, so it is treated as one that never opens.
        if (item.TenantId != account.TenantId || item.AccountId != account.AccountId || item.ScopeName != scope
            || item.ItemId == Guid.Empty)
        {
            return (null, new HeldItemFault(path, HeldItemFaultKind.NeverOpens, "It is not an item of this account."));
        }

        return (new HeldItemEntry(path, sequence, item), null);
    }

    private static SealResult<HeldNoteParts> OpenNote(HeldItemEntry entry, LocalSeal local)
    {
        var record = entry.Record;
        if (record.Kind != "note-add")
        {
            return SealResult<HeldNoteParts>.Fail(SealFailure.WrongKind, "the item is not a note add");
        }

        if (HeldItemStates.KeyedApart(record))
        {
            // The failure says what is true: the parts are under keys of their own, which this
            // build does not hold.
            return SealResult<HeldNoteParts>.Fail(
                SealFailure.PurposeKeyNotHeld,
                "the item's parts are under keys of their own, which this build does not hold");
        }

        var typed = HeldItemFormat.OpenPart(record.ItemId, "typed", CopyKinds.ItemTyped("note-add"), record.Typed, local.Key, local.Scope);
        if (!typed.Succeeded)
        {
            return typed.FailAs<HeldNoteParts>();
        }

        var context = HeldItemFormat.OpenPart(record.ItemId, "context", CopyKinds.ItemContext("note-add"), record.Context, local.Key, local.Scope);
        if (!context.Succeeded)
        {
            return context.FailAs<HeldNoteParts>();
        }

        // A part in another schema is reported as keys not held, so callers treat it as not for
        // this build rather than as damaged.
        if (typed.Value!.SchemaVersion != 1 || context.Value!.SchemaVersion != 1)
        {
            return SealResult<HeldNoteParts>.Fail(SealFailure.PurposeKeyNotHeld, "the item's parts are in a schema this build does not read");
        }

        HeldNoteTyped? fields;
        HeldNoteContext? describe;
        try
        {
            fields = typed.Value.Read<HeldNoteTyped>();
            describe = context.Value.Read<HeldNoteContext>();
        }
        catch (JsonException)
        {
            return SealResult<HeldNoteParts>.Fail(SealFailure.WrongKind, "the item's parts are not in the form schema 1 writes");
        }

        // Parse results can be null for JSON null, so a missing part or a non-positive subject is
        // refused as empty.
        if (fields is null || describe is null || describe.SubjectId <= 0)
        {
            return SealResult<HeldNoteParts>.Fail(SealFailure.WrongKind, "the item's parts are empty");
        }

        // The label is opened separately, for the same reason the words are: what was written is
        // what decides it.
        HeldItemSummary? summary = null;
        var label = HeldItemFormat.OpenPart(record.ItemId, "summary", "item.summary", record.Summary, local.Key, local.Scope);
        if (label.Succeeded)
        {
            try
            {
                summary = label.Value!.Read<HeldItemSummary>();
            }
            catch (JsonException)
            {
                summary = null;
            }
        }

        return SealResult<HeldNoteParts>.Ok(new HeldNoteParts(fields, describe, summary));
    }

    private static SealResult<HeldJournalParts> OpenJournal(HeldItemEntry entry, LocalSeal local)
    {
        var record = entry.Record;
        if (record.Kind != "journal-add")
        {
            return SealResult<HeldJournalParts>.Fail(SealFailure.WrongKind, "the item is not a journal entry add");
        }

        if (HeldItemStates.KeyedApart(record))
        {
            // The same two parts a note add has, under keys this build does not hold.
            return SealResult<HeldJournalParts>.Fail(
                SealFailure.PurposeKeyNotHeld,
                "the item's parts are under keys of their own, which this build does not hold");
        }

        var typed = HeldItemFormat.OpenPart(record.ItemId, "typed", CopyKinds.ItemTyped("journal-add"), record.Typed, local.Key, local.Scope);
        if (!typed.Succeeded)
        {
            return typed.FailAs<HeldJournalParts>();
        }

        var context = HeldItemFormat.OpenPart(record.ItemId, "context", CopyKinds.ItemContext("journal-add"), record.Context, local.Key, local.Scope);
        if (!context.Succeeded)
        {
            return context.FailAs<HeldJournalParts>();
        }

        if (typed.Value!.SchemaVersion != 1 || context.Value!.SchemaVersion != 1)
        {
            return SealResult<HeldJournalParts>.Fail(SealFailure.PurposeKeyNotHeld, "the item's parts are in a schema this build does not read");
        }

        HeldJournalTyped? fields;
        HeldJournalContext? describe;
        try
        {
            fields = typed.Value.Read<HeldJournalTyped>();
            describe = context.Value.Read<HeldJournalContext>();
        }
        catch (JsonException)
        {
            return SealResult<HeldJournalParts>.Fail(SealFailure.WrongKind, "the item's parts are not in the form schema 1 writes");
        }

        if (fields is null || describe is null || describe.ClientId <= 0 || fields.ObjectiveId <= 0)
        {
            return SealResult<HeldJournalParts>.Fail(SealFailure.WrongKind, "the item's parts are empty");
        }

        // An entry with nothing attached holds no photos at all, either because a hand had none to
        // keep or because it lost the rows that would have said so: the same answers given back.
        fields = fields with { Photos = fields.Photos ?? Array.Empty<HeldJournalPhoto>() };

        // The label opens separately, as a note's does: what was written is what decides it.
        return SealResult<HeldJournalParts>.Ok(new HeldJournalParts(fields, describe, OpenSummary(record, local)));
    }

    /// <summary>The label a held record was kept with, or null when it cannot be given back.</summary>
    /// <remarks>
    /// Never a reason to refuse the words themselves: a label that will not open is carried
    /// without one.
    /// </remarks>
    private static HeldItemSummary? OpenSummary(HeldItemRecord record, LocalSeal local)
    {
        var label = HeldItemFormat.OpenPart(record.ItemId, "summary", "item.summary", record.Summary, local.Key, local.Scope);
        if (!label.Succeeded)
        {
            return null;
        }

        try
        {
            return label.Value!.Read<HeldItemSummary>();
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>Names the scope under the account's naming key, or null when it cannot be read right now.</summary>
    private async Task<string?> ScopeNameAsync(
        OfflineAccount account,
        string scope,
        OfflineKeyUse use,
        CancellationToken cancellationToken)
    {
        var naming = await _keys.NamingKeyAsync(account, use, cancellationToken).ConfigureAwait(false);
        if (naming is null)
        {
            return null;
        }

        try
        {
            using var hasher = new NamingHasher(naming);
            return HeldItemFormat.Name(hasher, scope);
        }
        catch (ArgumentException)
        {
            return null;
        }
        finally
        {
            // The naming key bytes are zeroed whether the name was made or not.
            CryptographicOperations.ZeroMemory(naming);
        }
    }

    /// <summary>This computer's key and scope for the account, or null when either cannot be reached.</summary>
    private async Task<LocalSeal?> LocalAsync(OfflineAccount account, OfflineKeyUse use, CancellationToken cancellationToken)
    {
        if (!account.IsComplete)
        {
            return null;
        }

        var machineId = await _keys.MachineIdAsync(cancellationToken).ConfigureAwait(false);
        // An empty machine id is treated as no machine id, since the local scope is built from it.
        if (machineId is not { } id || id == Guid.Empty)
        {
            return null;
        }

        var key = await _keys.LocalKeyAsync(account, use, cancellationToken).ConfigureAwait(false);
        return key is null ? null : new LocalSeal(key, OfflineScopes.Local(account.TenantId, account.AccountId, id));
    }

    // ------------------------------------------------------------------
    // Item paths: items/NNNNNNNN-name.bin
    // ------------------------------------------------------------------

    /// <summary>
    /// Reads a held item's sequence and scope name out of its path, or false when the path is not
    /// one of a held item.
    /// </summary>
    public static bool TryItemPath(string? path, out long sequence, out string name)
    {
        sequence = 0;
        name = string.Empty;

        // The dash sits at index 14 because "items/" takes indexes 0 to 5 and the sequence digits
        // 6 to 13; the scope name then runs from 15 to 46.
        if (path is null
            || path.Length != ItemPathLength
            || !path.StartsWith("items/", StringComparison.Ordinal)
            || path[14] != '-'
            || !path.EndsWith(".bin", StringComparison.Ordinal))
        {
            return false;
        }

        // Every one of the eight characters must be an ASCII digit before parsing, so signs,
        // spaces or non-ASCII digits that a looser parse might accept never name an item.
        var digits = path.AsSpan(6, 8);
        foreach (var digit in digits)
        {
            if (!char.IsAsciiDigit(digit))
            {
                return false;
            }
        }

        // Sequence zero is refused: sequences start at 1, so "items/00000000-…" is never one of a
        // held item.
        if (!long.TryParse(digits, NumberStyles.None, CultureInfo.InvariantCulture, out var parsed) || parsed < 1)
        {
            return false;
        }

        // Only a name CopyPaths accepts is taken as a scope name, so a path of the right shape
        // with a foreign middle part is not an item.
        var hashed = path.Substring(15, 32);
        if (!CopyPaths.IsName(hashed))
        {
            return false;
        }

        sequence = parsed;
        name = hashed;
        return true;
    }

    /// <summary>The listed paths that are held items, with their sequence and scope name.</summary>
    private static List<(string Path, long Sequence, string Scope)> ItemPaths(IEnumerable<string> paths)
    {
        var items = new List<(string Path, long Sequence, string Scope)>();
        foreach (var path in paths)
        {
            if (TryItemPath(path, out var sequence, out var name))
            {
                items.Add((path, sequence, name));
            }
        }

        return items;
    }

    /// <summary>The failures a record never recovers from, however often it is opened.</summary>
    private static readonly HashSet<SealFailure> NeverOpens = new()
    {
        SealFailure.Malformed,
        SealFailure.Tampered,
        SealFailure.UnknownFormat,
        SealFailure.WrongKind,
        SealFailure.WrongScope,
    };

    /// <summary>This computer's key for the account and the scope records are sealed under.</summary>
    private sealed class LocalSeal : IDisposable
    {
        public LocalSeal(ContentKey key, SealScope scope)
        {
            Key = key;
            Scope = scope;
        }

        public ContentKey Key { get; }

        public SealScope Scope { get; }

        /// <summary>
        /// Disposing a LocalSeal disposes its key; anyone who passes one in keeps ownership until
        /// then.
        /// </summary>
        public void Dispose() => Key.Dispose();
    }
}

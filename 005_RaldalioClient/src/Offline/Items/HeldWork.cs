using Raldalio.Core.Offline;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client.Offline.Items;

/// <summary>
/// The programme's held work for the account signed in: holding a write, the list of what is held
/// as views and rows, the counts, and discarding. One instance answers all three surfaces, so
/// rows, counts and actions share one reading.
/// </summary>
public sealed class HeldWork : IHeldWork, IHeldWorkRows, IHeldWorkCounts
{
    private readonly HeldItemStore _store;
    private readonly Outbox _outbox;
    private readonly ISessionStorage _session;
    private readonly IViewingAs _viewingAs;
    private readonly IOutboxConnection _connection;
    private readonly HeldServerTime _serverTime;
    private readonly ICopyMetaStore? _meta;
    private readonly ILogger<HeldWork>? _logger;
    private IReadOnlyList<HeldItemListed> _listed = Array.Empty<HeldItemListed>();
    private IReadOnlyList<HeldItemView> _items = Array.Empty<HeldItemView>();
    private IReadOnlyList<HeldItemRow> _rows = Array.Empty<HeldItemRow>();

    public HeldWork(HeldItemStore store, Outbox outbox, ISessionStorage session, IViewingAs viewingAs,
        IOutboxConnection connection, HeldServerTime serverTime, ICopyMetaStore? meta = null,
        ILogger<HeldWork>? logger = null, SentJournal? journal = null)
    {
        _store = store ?? throw new ArgumentNullException(nameof(store));
        _outbox = outbox ?? throw new ArgumentNullException(nameof(outbox));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _viewingAs = viewingAs ?? throw new ArgumentNullException(nameof(viewingAs));
        _connection = connection ?? throw new ArgumentNullException(nameof(connection));
        _serverTime = serverTime ?? throw new ArgumentNullException(nameof(serverTime));
        _meta = meta;
        _logger = logger;
        // A send moves an item's state or takes it away: the list is read again.
        _outbox.Changed += () => _ = ReadAsync();
    }

    /// <inheritdoc />
    public event Action? Changed;

    /// <inheritdoc />
    public IReadOnlyList<HeldItemView> Items => _items;

    /// <inheritdoc />
    public IReadOnlyList<HeldItemRow> Rows => _rows;

    /// <inheritdoc />
    public async Task<HoldResult> HoldNoteAddAsync(HeldNoteAdd note, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(note);
        var seen = await LastServerSeenAsync(note.Account, note.LastServerSeenUtc, cancellationToken).ConfigureAwait(false);
        var held = await _store.HoldNoteAddAsync(note with { LastServerSeenUtc = seen }, cancellationToken).ConfigureAwait(false);
        await AfterHoldAsync(held, cancellationToken).ConfigureAwait(false);
        return held;
    }

    /// <inheritdoc />
    public async Task<HoldResult> HoldJournalAddAsync(HeldJournalAdd journal, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(journal);
        var seen = await LastServerSeenAsync(journal.Account, journal.LastServerSeenUtc, cancellationToken).ConfigureAwait(false);
        var held = await _store.HoldJournalAddAsync(journal with { LastServerSeenUtc = seen }, null, cancellationToken).ConfigureAwait(false);
        await AfterHoldAsync(held, cancellationToken).ConfigureAwait(false);
        return held;
    }

    /// <inheritdoc />
    public async Task<bool> DiscardAsync(Guid itemId, CancellationToken cancellationToken = default)
    {
        if (OfflineAccount.Of(_session) is not { } account)
        {
            return false;
        }

        // The item being sent is never erased: the outbox is asked once the items lock is held.
        var gone = await _store.DiscardAsync(account, itemId, () => _outbox.Sending == itemId, cancellationToken).ConfigureAwait(false);
        if (gone)
        {
            await ReadAsync(cancellationToken).ConfigureAwait(false);
        }

        return gone;
    }

    /// <inheritdoc />
    public Task<HeldWorkCounts> CountsAsync(OfflineAccount account, CancellationToken cancellationToken = default) =>
        _store.CountsAsync(account, cancellationToken);

    /// <summary>
    /// Reads what is held for the account signed in and raises <see cref="Changed"/>. While viewing
    /// as someone else, or with no account, nothing is listed.
    /// </summary>
    public async Task ReadAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            var listing = OfflineAccount.Of(_session) is { } account && !_viewingAs.IsViewingAs
                ? await _store.ListAsync(account, cancellationToken).ConfigureAwait(false)
                : HeldItemsListing.None;
            if (listing.Read)
            {
                _listed = listing.Items;
                _items = listing.Items.Select(View).ToList();
                _rows = listing.Items.Select(Row).ToList();
            }
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("Held work could not be read ({Exception})", ex.GetType().Name);
            return;
        }

        Changed?.Invoke();
    }

    /// <summary>The held items a reply is due for now (<see cref="HeldItemAges.IsDueToTell"/>).</summary>
    public IReadOnlyList<HeldItemView> DueToTell(DateTime nowUtc) =>
        _listed.Where(listed => HeldItemAges.IsDueToTell(listed.Entry.Record, nowUtc)).Select(View).ToList();

    /// <summary>The first time a held item may be erased, or null when nothing is held.</summary>
    public DateTime? FirstErase(DateTime nowUtc) =>
        _listed.Count == 0 ? null : _listed.Min(listed => HeldItemAges.ErasesAt(listed.Entry.Record, nowUtc));

    private async Task AfterHoldAsync(HoldResult held, CancellationToken cancellationToken)
    {
        if (!held.Kept)
        {
            return;
        }

        await ReadAsync(cancellationToken).ConfigureAwait(false);
        // Kept while the service answers: sent on at once rather than at the next pass.
        if (_connection.IsOnline)
        {
            _outbox.SendAfter(TimeSpan.Zero);
        }
    }

    /// <summary>The latest server time in hand: the caller's, the one heard on sends, and the copy's high water.</summary>
    private async Task<DateTime?> LastServerSeenAsync(OfflineAccount account, DateTime? given, CancellationToken cancellationToken)
    {
        var seen = HeldServerTime.Later(given, _serverTime.Latest);
        if (_meta is null)
        {
            return seen;
        }

        var meta = await _meta.ReadAsync(account, cancellationToken).ConfigureAwait(false);
        return meta.Found ? HeldServerTime.Later(seen, meta.Value!.ServerHighWaterUtc) : seen;
    }

    private static string SummaryOf(HeldItemListed listed) =>
        listed.Parts?.Summary.Text ?? listed.Journal?.Summary.Text ?? string.Empty;

    private static HeldItemView View(HeldItemListed listed)
    {
        var record = listed.Entry.Record;
        return new HeldItemView(record.ItemId, record.Family, record.Kind, SummaryOf(listed), record.State,
            record.WrittenAtUtc, HeldItemAges.OldAt(record), HeldItemAges.EndsAt(record), record.Attempts,
            record.LastServerSaid);
    }

    private static HeldItemRow Row(HeldItemListed listed)
    {
        var (whose, detail) = HeldItemText.Split(SummaryOf(listed));
        var firstLine = listed.Parts is { } note
            ? HeldItemText.FirstLine(note.Typed.Title, note.Typed.Body)
            : listed.Journal is { } journal ? HeldItemText.FirstLine(string.Empty, journal.Typed.Content) : null;
        return new HeldItemRow(View(listed), whose ?? string.Empty, detail ?? string.Empty, firstLine ?? string.Empty);
    }
}

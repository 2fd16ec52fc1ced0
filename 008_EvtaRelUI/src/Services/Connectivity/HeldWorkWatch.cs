using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>
/// The saved work the device is holding, as the belongings place reads it: does the home action wear the offline look and say how much it keeps,
/// and what does the list say. Each part answers from its own level — above L0 only
/// when it is turned on; at L0 the home action carries the verbs as it always did.
/// </summary>
public sealed class HeldWorkWatch : IDisposable
{
    private readonly IConnectionState _connection;
    private readonly HeldWorkLedger _ledger;
    private readonly IHeldWork _items;
    private readonly ConnectionScreens _screens;
    private readonly TimeProvider _clock;
    private readonly ILogger<HeldWorkWatch>? _logger;
    private readonly Func<IReadOnlyList<HeldItemLines>>? _itemLines;
    private readonly IHeldWorkEnd _end;
    private readonly Lock _gate = new();
    private readonly Dictionary<Guid, HeldTypedText> _typed = new();
    private readonly HashSet<Guid> _typedLoading = new();
    private readonly HashSet<Guid> _keptOld = new();
    private readonly HashSet<Guid> _told = new();
    private readonly Dictionary<Guid, string?> _rowSays = new();
    private readonly HashSet<Guid> _thrownAway = new();
    private readonly ITimer? _bandTimer;
    private Guid? _asking;
    private bool _noticeAway;
    private string? _notice;
    private IReadOnlyList<DateTime> _setAside = [];
    private bool _setAsideOpen;
    // The latest set-aside read this screen asked for: only the last one
    // counts — a reader arriving after a newer one was asked for no longer puts a stale list up.
    private long _setAsideReads;
    private string? _band;
    private bool _listOpen;
    private bool _disposed;

    public HeldWorkWatch(IConnectionState connection, HeldWorkLedger ledger, IHeldWork items,
        ConnectionScreens screens, TimeProvider? clock = null,
        ILogger<HeldWorkWatch>? logger = null,
        Func<IReadOnlyList<HeldItemLines>>? itemLines = null,
        IHeldWorkEnd? end = null)
    {
        _connection = connection;
        _ledger = ledger;
        _items = items;
        _screens = screens;
        _clock = clock ?? TimeProvider.System;
        _logger = logger;
        _itemLines = itemLines;
        _end = end ?? new NoHeldWorkEnd();
        if (!screens.On)
        {
            // Off means gone: no timer, no subscription, nothing to hear or say.
            return;
        }

        // The clock goes to sleep the minute the link has been out long enough for the
        // phone band, and wakes exactly when the day passes.
        _bandTimer = _clock.CreateTimer(_ => Recompute(), null,
            Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        // Every source change reruns Recompute, so the band, notice and timer always follow the
        // latest connection, ledger and items; Dispose removes these same three handlers.
        _connection.Changed += Recompute;
        _ledger.Changed += Recompute;
        _items.Changed += Recompute;
        // Runs once here so the band and notice are set before any subscriber asks for them.
        Recompute();
    }

    /// <summary>Fires when the words or the list change.</summary>
    public event Action? Changed;

    /// <summary>The phone band's words, or null when the device does not say.</summary>
    public string? BandSentence
    {
        get { using (_gate.EnterScope()) return _band; }
    }

    /// <summary>True while the list is open.</summary>
    public bool ListOpen
    {
        get { using (_gate.EnterScope()) return _listOpen; }
    }

    /// <summary>How many sitting items the button says it keeps — 0 when the band is off.</summary>
    public int SavingItself => _screens.On ? HeldWorkRules.SavingItselfCount(_ledger.Entries, SafeItems()) : 0;

    /// <summary>
    /// The rows the list shows: the saved work with its saving state the
    /// way of the written path, one label per item — empty at L0, where no ledger has
    /// been read.
    /// </summary>
    public IReadOnlyList<WaitingRow> Rows()
    {
        // With the screens off nothing is subscribed and the ledger is not tracked, so the list is
        // always empty rather than built from stale data.
        if (!_screens.On) return [];
        Guid[] thrownAway;
        using (_gate.EnterScope())
        {
            // Copied under the lock so the rules run on a snapshot and never hold the gate while
            // reading the ledger, the items or the clock.
            thrownAway = _thrownAway.ToArray();
        }
        return HeldWorkRules.Rows(_ledger.Entries, SafeItems(), _clock.GetUtcNow().UtcDateTime,
            SafeLines(), thrownAway);
    }

    /// <summary>Open the list.</summary>
    public void OpenList()
    {
        if (!_screens.On) return;
        using (_gate.EnterScope()) _listOpen = true;
        // Both reads start without being awaited; their results come back through Raise, so
        // opening never waits on the end.
        if (EndOn) { _ = ReadSetAsideAsync(); ReadTyped(); }
        Raise();
    }

    /// <summary>Close the list and forget what was read for it.</summary>
    public void CloseList()
    {
        var was = false;
        using (_gate.EnterScope())
        {
            was = _listOpen;
            _listOpen = false;
            _typed.Clear();
            _typedLoading.Clear();
            _rowSays.Clear();
            _asking = null;
            _setAsideOpen = false;
        }
        // Raises only when the list was really open, so a repeated close, or the close inside
        // SignedOut, does not fire Changed for nothing.
        if (was) Raise();
    }

    /// <summary>Forget the ledger itself (a skipped sign-in): the Cancel is where it is cleared.</summary>
    public void Forget()
    {
        _ledger.Clear();
        CloseList();
    }

    /// <summary>
    /// The company was left: what the list showed belonged to that company
    /// and must not stay on screen for whoever signs in next, and what had been shown
    /// to it may be shown again. Drawn in the open list at once — the clearing must not
    /// wait for a repaint that may never come. The cleanup path is called the pass
    /// unconditionally, so this finds nothing there is to forget and says nothing.
    /// </summary>
    public void SignedOut()
    {
        // Closing first drops the read bodies, row words and the question, so none of them
        // outlives the sign-out.
        CloseList();
        using (_gate.EnterScope())
        {
            _noticeAway = false;
            _told.Clear();
            _keptOld.Clear();
            _thrownAway.Clear();
            _setAside = [];
            // A set-aside question this company asked may still be in flight: its stamp
            // must not set a list for whoever signs in next.
            Interlocked.Increment(ref _setAsideReads);
        }
        Recompute();
    }

    /// <summary>The instant now, as UTC.</summary>
    public DateTime UtcNow => _clock.GetUtcNow().UtcDateTime;

    /// <summary>True while the arrival screens are on — the end is this device's own choice.</summary>
    public bool EndOn => _screens.On && _end.Active;

    /// <summary>True when the old choice may be shown at all: on, and the server allows it.</summary>
    public bool DiscardAllowed => EndOn && _end.DiscardAllowed;

    /// <summary>True when Send now would meet a helper to send with — online, turned on, not answered no.</summary>
    public bool CanSendNow => EndOn && _connection.Status == ConnectionStatus.Online;

    /// <summary>The rows the ending screen shows — empty off.</summary>
    public IReadOnlyList<NeedsYouRow> NeedsYouRows() => EndOn
        ? HeldWorkEndRules.NeedsYouRows(SafeItems(), _clock.GetUtcNow().UtcDateTime, SafeLines())
        : [];

    /// <summary>True once the body this row was typed into has been read.</summary>
    public bool TypedRead(Guid itemId)
    {
        using (_gate.EnterScope()) return _typed.ContainsKey(itemId);
    }

    /// <summary>The body read for a row, held here so the re-render can put it back.</summary>
    public HeldTypedText? TypedFor(Guid itemId)
    {
        using (_gate.EnterScope()) return _typed.TryGetValue(itemId, out var t) ? t : null;
    }

    /// <summary>The notice line on the list, or null when none is due.</summary>
    public string? Notice
    {
        get { using (_gate.EnterScope()) return _notice; }
    }

    /// <summary>
    /// The list was drawn: the items it showed as due to go may be taken as
    /// told of by the helper's eyes — the flag is added off the screen, so the ending
    /// helper never waits on it, and a failed marking is forgotten so the next draw
    /// asks again. A notice the list put away is no notice drawn, so it tells nothing.
    /// </summary>
    public async Task NoticeShownAsync()
    {
        if (!EndOn || !_end.EraseAtEnd) return;
        List<Guid> fresh;
        using (_gate.EnterScope())
        {
            if (_notice == null) return;
            // Ids are marked as told before the await, so a second draw during the call does not
            // send the same ids again; a failed call removes them again below.
            fresh = [.. SafeDue().Select(item => item.ItemId).Where(id => !_told.Contains(id))];
            foreach (var id in fresh) _told.Add(id);
        }
        if (fresh.Count == 0) return;
        try
        {
            await _end.MarkToldAsync(fresh).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Only this call's ids are unmarked, so the next draw asks about them again.
            using (_gate.EnterScope()) foreach (var id in fresh) _told.Remove(id);
            _logger?.LogWarning("The telling of held work could not be recorded ({Exception})", ex.GetType().Name);
        }
    }

    /// <summary>Put the notice away from here — the list's close.</summary>
    public void PutNoticeAway()
    {
        using (_gate.EnterScope()) _noticeAway = true;
        Recompute();
    }

    /// <summary>The thing the old choice is being asked about, or null.</summary>
    public Guid? Asking { get { using (_gate.EnterScope()) return _asking; } }

    /// <summary>True for a thing the ending helper will see again where it is typed up — the old choice for it is not shown.</summary>
    public bool KeptInForm(Guid itemId) =>
        _screens.On && _ledger.Entries.Any(entry => entry.OutboxItem == itemId);

    /// <summary>The endedness words for a row.</summary>
    public string? OldLine(WaitingRow row) => HeldWorkEndRules.OldLineFor(row.Ended, row.CanSend, DiscardAllowed);

    /// <summary>Ask before a thing is thrown away — off while the server does not allow it.</summary>
    public void Ask(Guid itemId)
    {
        if (!DiscardAllowed) return;
        // Clears the old result words so the question is not drawn next to a stale "could not"
        // line.
        using (_gate.EnterScope()) { _asking = itemId; _rowSays.Remove(itemId); }
        Raise();
    }

    /// <summary>Back out of the question with the row as it was.</summary>
    public void CancelAsk()
    {
        using (_gate.EnterScope()) _asking = null;
        Raise();
    }

    /// <summary>Really throw it away — the helper's say-so says so, and what they had typed goes with it.</summary>
    public async Task ThrowAwayAsync(Guid itemId)
    {
        if (!DiscardAllowed) return;
        HeldDiscardOutcome outcome;
        try
        {
            // A throw is treated as Failed, so the row always gets a line and the question is
            // always closed, whatever the end does.
            outcome = await _end.DiscardAsync(itemId).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("A held item could not be thrown away ({Exception})", ex.GetType().Name);
            outcome = HeldDiscardOutcome.Failed;
        }
        using (_gate.EnterScope())
        {
            _asking = null;
            switch (outcome)
            {
                case HeldDiscardOutcome.Done:
                    // Remembered so Rows leaves the item out even while the items source still
                    // lists it.
                    _thrownAway.Add(itemId);
                    _rowSays.Remove(itemId);
                    _typed.Remove(itemId);
                    _keptOld.Remove(itemId);
                    break;
                case HeldDiscardOutcome.Busy:
                    // Busy leaves the item in place; only the row's words change.
                    _rowSays[itemId] = "It is being sent, so it cannot be thrown away now.";
                    break;
                case HeldDiscardOutcome.Failed:
                    _rowSays[itemId] = "It could not be thrown away just now. Try again.";
                    break;
            }
        }
        Raise();
    }

    /// <summary>The words the row says for a result this screen caused.</summary>
    public string? RowSays(Guid itemId) { using (_gate.EnterScope()) return _rowSays.TryGetValue(itemId, out var said) ? said : null; }

    /// <summary>True when this row is old AND its old choice has not been taken.</summary>
    public bool OldChoiceShows(WaitingRow row)
    {
        if (!EndOn || !row.Old || row.Item is not { } itemId) return false;
        using (_gate.EnterScope()) return !_keptOld.Contains(itemId);
    }

    /// <summary>Keep is the default and keep is free: the choice leaves the row alone and the sweep repeats.</summary>
    public void KeepOld(Guid itemId)
    {
        if (!EndOn) return;
        using (_gate.EnterScope())
        {
            _keptOld.Add(itemId);
            // Keeping the item that is being asked about also closes the question, so no discard
            // prompt is left open for a kept row.
            if (_asking is { } a && a == itemId) _asking = null;
        }
        Raise();
    }

    /// <summary>Send now — a pass holding thing to send is asked for now.</summary>
    public void SendNow()
    {
        if (!CanSendNow) return;
        // Any exception is only logged, so a failing end never reaches the button's handler.
        try { _end.SendNow(); }
        catch (Exception ex)
        {
            _logger?.LogWarning("Send now could not start a pass ({Exception})", ex.GetType().Name);
        }
    }

    /// <summary>Work the sending day set aside — empty when nothing of it was set aside any more. Newest first.</summary>
    public IReadOnlyList<DateTime> SetAside { get { using (_gate.EnterScope()) return _setAside; } }

    /// <summary>The line over the needed-again work's filler row — null when there is nothing set aside.</summary>
    public string? SetAsideLine
    {
        get
        {
            using (_gate.EnterScope()) return EndOn && _setAside.Count > 0 ? HeldWorkEndRules.SetAsideLine(_setAside.Count) : null;
        }
    }

    /// <summary>True while the set-aside day reads on this device.</summary>
    public bool SetAsideOpen { get { using (_gate.EnterScope()) return _setAsideOpen; } }

    /// <summary>Open or close the set-aside day — opening asks.</summary>
    public void ToggleSetAside()
    {
        if (!EndOn) return;
        // Opening needs at least one set-aside entry; with none the toggle always leaves it
        // closed.
        using (_gate.EnterScope()) _setAsideOpen = !_setAsideOpen && _setAside.Count > 0;
        Raise();
    }

    /// <summary>The set-aside read the last draw asked for — nothing while no read was asked for.</summary>
    public Task? LastSetAsideRead { get; private set; }

    /// <summary>The bodies read the last draw asked for — the typed-up list is where they are asked again.</summary>
    public Task? LastTypedRead { get; private set; }

    private Task ReadSetAsideAsync()
    {
        // Each read takes a new number; the result is applied only while the number is still the
        // latest, so a slow earlier read cannot overwrite a newer list.
        var task = ReadSetAsideCoreAsync(Interlocked.Increment(ref _setAsideReads));
        LastSetAsideRead = task;
        return task;
    }

    private async Task ReadSetAsideCoreAsync(long read)
    {
        try
        {
            var view = await _end.SetAsideAsync().ConfigureAwait(false);
            using (_gate.EnterScope())
            {
                // A view that was not read leaves the current list as it is rather than blanking
                // it.
                if (Interlocked.Read(ref _setAsideReads) != read || !view.Read) return;
                _setAside = view.SetAsideAtUtc;
                // An emptied list also closes the open set-aside view, so it never shows open with
                // nothing in it.
                if (_setAside.Count == 0) _setAsideOpen = false;
            }
            Raise();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("Held work set aside could not be read ({Exception})", ex.GetType().Name);
        }
    }

    private void ReadTyped()
    {
        List<Guid> missing;
        using (_gate.EnterScope())
        {
            // Ids are marked as loading under the same lock that picks them, so Recompute and
            // OpenList running together do not start two reads for one item.
            if (!_listOpen) return;
            missing = SafeItems()
                .Where(i => i.State == HeldItemState.Typed && !_typed.ContainsKey(i.ItemId) && !_typedLoading.Contains(i.ItemId))
                .Select(i => i.ItemId).ToList();
            foreach (var id in missing) _typedLoading.Add(id);
        }
        // Only the last read started is kept here; the earlier ones still run and fill their own
        // rows.
        foreach (var id in missing) LastTypedRead = ReadTypedAsync(id);
    }

    private async Task ReadTypedAsync(Guid itemId)
    {
        HeldTypedText? typed = null;
        try
        {
            typed = await _end.TypedAsync(itemId).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger?.LogWarning("What was typed could not be read ({Exception})", ex.GetType().Name);
        }
        using (_gate.EnterScope())
        {
            // The list may have closed and come back — a stale read fills nothing.
            if (!_typedLoading.Remove(itemId) || !_listOpen) return;
            // A failed read stores null, so TypedRead turns true and the row stops waiting instead
            // of asking forever.
            _typed[itemId] = typed!;
        }
        Raise();
    }

    private IReadOnlyList<HeldItemView> SafeDue()
    {
        try { return _end.DueToTell(); }
        catch (Exception ex)
        {
            _logger?.LogWarning("Held work due to be told about could not be read ({Exception})", ex.GetType().Name);
            return [];
        }
    }

    private DateTime? SafeFirstErase()
    {
        try { return _end.FirstEraseUtc(); }
        catch (Exception ex)
        {
            _logger?.LogWarning("The day held work will be erased could not be read ({Exception})", ex.GetType().Name);
            return null;
        }
    }

    private void Recompute()
    {
        // Also guards the timer callback, which cannot exist while the screens are off.
        if (!_screens.On) return;
        var now = _clock.GetUtcNow();
        var status = _connection.Status;
        var since = _connection.Since;
        var entries = _ledger.Entries;
        var items = SafeItems();
        var (waiting, meant) = HeldWorkRules.SavingItself(entries, items);
        var saving = HeldWorkRules.SavingItselfCount(entries, items);
        var words = HeldWorkRules.BandShows(status, since, now, saving)
            ? HeldWorkRules.BandSentence(waiting, meant)
            : null;

        string? notice = null;
        bool away;
        // Only the flag is read under the lock; the end and ledger calls that follow run outside
        // it, so the gate is never held across their code.
        using (_gate.EnterScope()) away = _noticeAway;
        if (EndOn && !away && _ledger.SignedInNow != null)
        {
            var due = SafeDue();
            var endNow = _end.UtcNow;
            // The end's own first erase day wins; when it cannot be read, the earliest EndsAtUtc
            // among the due items is used. With no due items there is no day.
            var firstErase = due.Count == 0 ? (DateTime?)null : SafeFirstErase() ?? due.Min(item => item.EndsAtUtc);
            notice = HeldWorkEndRules.NoticeSentence(due.Count, firstErase, _end.EraseAtEnd,
                items.Count(item => item.State == HeldItemState.Typed), endNow,
                due.All(item => HeldWorkEndRules.CanStillSend(item, endNow)));
        }

        // For example, out since 10:00 with a BandAfter of 3 minutes and now 10:01, the timer
        // sleeps 2 minutes. Zero or less, or online, disarms it.
        var sleep = since + HeldWorkRules.BandAfter - now;
        var wake = status == ConnectionStatus.NotConnected && sleep > TimeSpan.Zero
            ? sleep
            : Timeout.InfiniteTimeSpan;

        bool listOpen;
        using (_gate.EnterScope())
        {
            // A Dispose that ran while this was computing wins: nothing is stored and the timer it
            // disposed is not touched.
            if (_disposed) return;
            _band = words;
            _notice = notice;
            listOpen = _listOpen;
            _bandTimer?.Change(wake, Timeout.InfiniteTimeSpan);
        }
        // While the list is open, every change refetches, so new typed items get bodies and the
        // set-aside list follows the ledger.
        if (listOpen && EndOn)
        {
            ReadTyped();
            _ = ReadSetAsideAsync();
        }
        Raise();
    }

    private IReadOnlyList<HeldItemView> SafeItems()
    {
        try { return _items.Items; }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "The held items could not be read");
            return [];
        }
    }

    /// <summary>The rows' lines now — read when drawn, not when the list opened.</summary>
    private IReadOnlyList<HeldItemLines> SafeLines()
    {
        if (_itemLines == null) return [];
        // A null from the delegate counts as no lines.
        try { return _itemLines() ?? []; }
        catch (Exception ex)
        {
            _logger?.LogWarning("The held items' lines could not be read ({Exception})", ex.GetType().Name);
            return [];
        }
    }

    private void Raise()
    {
        // One failing subscriber is logged, so it never breaks the caller that raised the change,
        // such as the timer or a source's event.
        try { Changed?.Invoke(); }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "A held-work subscriber failed");
        }
    }

    public void Dispose()
    {
        using (_gate.EnterScope())
        {
            // The flag is set under the lock that Recompute checks, so a Recompute in flight
            // cannot re-arm the timer after it is disposed.
            if (_disposed) return;
            _disposed = true;
        }
        _bandTimer?.Dispose();
        // Nothing was subscribed while the screens were off, so there is nothing to remove.
        if (!_screens.On) return;
        _connection.Changed -= Recompute;
        _ledger.Changed -= Recompute;
        _items.Changed -= Recompute;
    }
}

/*
 * Shows the open shifts that need cover, filtered by a date range or a critical toggle, beside a
 * detail card listing who could take the selected shift. A change of the Version parameter, a
 * freshness signal, a timer tick or a user action leads to LoadAsync, which reads the seats and
 * finds the previously shown and picked seats again through SeatRef. It then applies any key
 * passed in from outside and calls ReadCandidatesAsync for whatever Selected now resolves to. Two
 * sequence counters make sure only the newest seat read and the newest candidate read write any
 * state. After each render, OnAfterRenderAsync arms a one-shot timer for the next offer end and
 * moves focus as the flags set during loading ask.
 */
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Raldalio.Application.DTOs.AppointmentCentre;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Range = Raldalio.Client.Appointments.CoverBoard.Range;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// Covering, inside the Appointments module: the open shifts, and who could take the one picked.
/// </summary>
public class CoverPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public int Version { get; set; }
    [Parameter] public string? SelectKey { get; set; }
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }
    /// <summary>
    /// When set, this replaces Centre.Now as the time source for rendering, for the timer and for
    /// the read timestamp.
    /// </summary>
    [Parameter] public Func<DateTime>? Clock { get; set; }
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Registered once, on the first parameter set, and told Loaded after each successful seat
    /// read; disposed with the pane.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Taken once at the start of each render, so the list and the detail card are drawn against
    /// the same instant.
    /// </summary>
    private DateTime _now;
    /// <summary>
    /// Created lazily by ArmTick and re-armed after every render; it never repeats on its own.
    /// </summary>
    private Timer? _tick;
    private bool _disposed;
    /// <summary>
    /// The clock value taken before the last successful seat request; MinValue until the first one
    /// succeeds. TickAsync compares offer ends against it to decide whether the data has gone
    /// stale.
    /// </summary>
    private DateTime _readAt = DateTime.MinValue;

    public void Dispose()
    {
        // Set before disposing, so a tick that is already queued, or a render that follows, sees
        // it and returns early in TickAsync or ArmTick.
        _disposed = true;
        _tick?.Dispose();
        _freshnessSource?.Dispose();
    }

    /// <summary>
    /// Added past each change instant, and also used as the shortest wait, so an end that is
    /// already past still gets a tick 60 ms later rather than a zero or negative due time.
    /// </summary>
    private static readonly TimeSpan TickSlack = TimeSpan.FromMilliseconds(60);
    private const int HorizonDays = 90;

    private Range _range = Range.Week;
    /// <summary>
    /// Starts at -1, so the first parameter set loads the seats unless the parent passes -1 as
    /// Version.
    /// </summary>
    private int _version = -1;

    private CoverTab.CoverSeatList? _list;
    private ElementReference _goneLine;
    private ApptCoverSeatsDto? _seats;
    private ApptCoverCandidatesDto? _cands;
    /// <summary>
    /// While on, the range tabs all render as off. The critical badge counts critical seats inside
    /// the current range only.
    /// </summary>
    private bool _critical;
    /// <summary>
    /// Set only by a NotFound on the seat read; nothing clears it, and the whole pane then renders
    /// nothing.
    /// </summary>
    private bool _absent;
    /// <summary>
    /// Set while loading or selecting and consumed by the next OnAfterRenderAsync.
    /// </summary>
    private bool _focusList, _focusCentre, _focusGone;
    private string? _failure;

    /// <summary>
    /// Each request takes the incremented value. A reply whose value no longer matches the counter
    /// is dropped, because a newer request has started since.
    /// </summary>
    private int _loadSeq, _candSeq;
    /// <summary>
    /// _picked is the seat chosen by the user or by a jump from the hub; _onScreen is the seat
    /// whose detail was last shown. Both keep the series and date so they can be found again when a
    /// reread gives a seat a new Key.
    /// </summary>
    private SeatRef? _picked, _onScreen;
    /// <summary>
    /// The seat Keys that _cands and _candsProblem belong to; both lookups return null for any
    /// other seat.
    /// </summary>
    private string? _candsFor, _candsProblemFor, _candsProblem;
    /// <summary>
    /// A SelectKey that is waiting for seats to be loaded before it can be applied.
    /// </summary>
    private string? _pendingKey;
    private string? _lastSelectKey;
    private const string NoLongerOpen = "That shift is no longer open.";
    /// <summary>
    /// _refused holds a message only while a reload is in progress and becomes _gone if the shown
    /// seat vanishes. _gone replaces the detail card. _landedOn is the identity of the seat
    /// selected when a change was made.
    /// </summary>
    private string? _refused, _gone, _landedOn;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        _now = Clock?.Invoke() ?? Centre.Now;
        if (!_absent)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "acv");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "dks");
            builder.AddAttribute(4, "data-compact", "1");
            builder.AddAttribute(5, "role", "group");
            builder.AddAttribute(6, "aria-label", "Open shifts to show");

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "dks-row");
            foreach (var (pick, label) in CoverBoard.Ranges)
            {
                builder.OpenComponent<DsStripTab>(9);
                builder.AddComponentParameter(10, "Label", label);
                // No count until the first seat read has succeeded.
                builder.AddComponentParameter(11, "Count", _seats is null ? null : Count(pick).ToString());
                builder.AddComponentParameter(12, "Pressed", true);
                builder.AddComponentParameter(13, "On", !_critical && _range == pick);
                builder.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create(this, () => PickRangeAsync(pick)));
                builder.CloseComponent();
            }
            builder.OpenElement(15, "button");
            builder.AddAttribute(16, "type", "button");
            builder.AddAttribute(17, "class", "dks-tab");
            builder.AddAttribute(18, "data-on", On(_critical));
            // Marks the tab whenever the current range holds any critical seat, whether or not the
            // toggle is on.
            builder.AddAttribute(19, "data-crit", On(CriticalCount > 0));
            builder.AddAttribute(20, "aria-pressed", Ar(_critical));
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleCriticalAsync));
            if (_seats is not null)
            {
                builder.OpenElement(22, "span");
                builder.AddAttribute(23, "class", "dks-n acv-crit");
                builder.AddContent(24, CriticalCount);
                builder.CloseElement();
            }
            builder.AddMarkupContent(25, "<span class=\"dks-l\" data-l=\"Critical\"><span>Critical</span></span>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "dks-end");
            if (_seats is not null)
            {
                builder.OpenElement(28, "span");
                builder.AddAttribute(29, "class", "acv-k acv-tocover");
                builder.AddContent(30, CoverBoard.HoursToCover(Shown));
                builder.CloseElement();
            }
            builder.OpenComponent<DsExcelButton>(31);
            builder.AddComponentParameter(32, "Label", "Open shifts");
            builder.AddComponentParameter(33, "Note", CoverBoard.SeatCount(Shown.Count));
            builder.AddComponentParameter(34, "FileName", $"Open shifts {ShownLabel} {Centre.Now:yyyy-MM-dd}");
            builder.AddComponentParameter(35, "Build", new Func<Task<byte[]>>(ExcelAsync));
            builder.AddComponentParameter(36, "Disabled", _seats is null || Shown.Count == 0);
            builder.AddComponentParameter(37, "Title", "Export the open shifts drawn to Excel, one row each with every property");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            // A failure after an earlier successful read leaves _seats in place, so the error and
            // the last loaded list render together.
            if (_failure is { } failure)
            {
                builder.OpenComponent<DsStateInlineError>(38);
                builder.AddComponentParameter(39, "Title", "The open shifts did not load");
                builder.AddComponentParameter(40, "Message", failure);
                builder.AddComponentParameter(41, "ChildContent", (RenderFragment)(retry =>
                {
                    retry.OpenElement(42, "button");
                    retry.AddAttribute(43, "class", "pctl");
                    retry.AddAttribute(44, "type", "button");
                    retry.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                    retry.AddContent(46, "Try again");
                    retry.CloseElement();
                }));
                builder.CloseComponent();
            }

            // The loading state shows only before any seats have arrived and while no failure is
            // recorded.
            if (_seats is null)
            {
                if (_failure is null)
                {
                    builder.OpenComponent<DsStateLoading>(47);
                    builder.AddComponentParameter(48, "Label", "Loading the open shifts");
                    builder.CloseComponent();
                }
            }
            else
            {
                builder.OpenElement(49, "div");
                builder.AddAttribute(50, "class", "acv-body");

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "acv-card");
                builder.OpenComponent<CoverTab.CoverSeatList>(53);
                builder.AddComponentParameter(54, "Seats", Shown);
                builder.AddComponentParameter(55, "SelectedKey", Selected?.Key);
                builder.AddComponentParameter(56, "Now", _now);
                builder.AddComponentParameter(57, "Kinds", Centre.Kinds);
                builder.AddComponentParameter(58, "OnSelect", EventCallback.Factory.Create<ApptShiftCardDto>(this, SelectAsync));
                // Offers are passed only when the loaded candidates belong to the selected seat,
                // so a stale reply for another row never shows against this one.
                builder.AddComponentParameter(59, "SelectedOffers", Selected is { } current ? CandidatesFor(current)?.Offers : null);
                // Kept so OnAfterRenderAsync can move focus into the list.
                builder.AddComponentReferenceCapture(60, list => _list = (CoverTab.CoverSeatList)list);
                builder.CloseComponent();
                builder.CloseElement();

                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "acv-card");
                if (Selected is { } sel)
                {
                    builder.OpenComponent<CoverTab.CoverSeatDetail>(63);
                    builder.AddComponentParameter(64, "Seat", sel);
                    builder.AddComponentParameter(65, "Candidates", CandidatesFor(sel));
                    builder.AddComponentParameter(66, "CandidatesProblem", ProblemFor(sel));
                    builder.AddComponentParameter(67, "Centre", Centre);
                    builder.AddComponentParameter(68, "Now", _now);
                    builder.AddComponentParameter(69, "OnChanged", EventCallback.Factory.Create(this, ChangedAsync));
                    builder.AddComponentParameter(70, "OnRefused", EventCallback.Factory.Create<string>(this, RefusedAsync));
                    builder.AddComponentParameter(71, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, SlideAsync));
                    builder.AddComponentParameter(72, "OnRetry", EventCallback.Factory.Create(this, LoadAsync));
                    // Keyed by series and occurrence date when both exist. A seat whose Key
                    // changed on reread keeps the same detail instance, while a different seat
                    // gets a fresh one.
                    builder.SetKey(Identity(sel));
                    builder.CloseComponent();
                }
                else
                {
                    // Reached only while _gone is set or nothing is shown, since Selected returns
                    // null whenever _gone is set.
                    if (_gone is { } gone)
                    {
                        builder.OpenElement(73, "div");
                        builder.AddAttribute(74, "class", "acv-problem acv-gone");
                        builder.AddAttribute(75, "role", "alert");
                        builder.AddAttribute(76, "tabindex", "-1");
                        // Captured so OnAfterRenderAsync can focus the message once it is in the
                        // DOM.
                        builder.AddElementReferenceCapture(77, line => _goneLine = line);
                        builder.AddContent(78, gone);
                        builder.CloseElement();
                    }
                    builder.AddMarkupContent(79, "<div class=\"acv-none\">Pick an open shift to see who could take it.</div>");
                }
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Arms the timer for the next moment an offer clock changes the board, with a little slack so
    /// the tick lands after it rather than before.
    /// </summary>
    private void ArmTick()
    {
        if (_disposed)
        {
            return;
        }
        var now = Clock?.Invoke() ?? Centre.Now;
        // With nothing left to wait for, an existing timer is paused rather than disposed, so it
        // can be re-armed later.
        if (CoverBoard.NextChange(LiveEnds(), now) is not { } at)
        {
            _tick?.Change(Timeout.Infinite, Timeout.Infinite);
            return;
        }

        // A change due 2 s from now gives a 2.06 s wait. An end 10 s in the past gives -9.94 s,
        // which is raised to 60 ms.
        var wait = at - now + TickSlack;
        if (wait < TickSlack)
        {
            wait = TickSlack;
        }
        // The callback runs on a thread-pool thread, so InvokeAsync hands TickAsync to the
        // component's dispatcher. A period of Infinite makes each arming fire once.
        _tick ??= new Timer(_ => _ = InvokeAsync(TickAsync));
        _tick.Change(wait, Timeout.InfiniteTimeSpan);
    }

    private async Task TickAsync()
    {
        if (_disposed)
        {
            return;
        }
        try
        {
            // Only reloads when an offer end has passed since the last read. Otherwise it just
            // re-renders, and that render's OnAfterRenderAsync arms the next tick.
            if (CoverBoard.LapsedSince(LiveEnds(), _readAt, Clock?.Invoke() ?? Centre.Now))
            {
                await LoadAsync();
            }
            StateHasChanged();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // The callback reloads and then re-renders through InvokeAsync, because it is raised from
        // outside the component's own event handling.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // Only a new value is queued, so the parent passing the same key again does not jump back
        // to that row.
        if (SelectKey != _lastSelectKey)
        {
            _lastSelectKey = SelectKey;
            _pendingKey = SelectKey;
        }
        if (_version != Version)
        {
            _version = Version;
            // LoadAsync applies the pending key itself once the new seats are in.
            await LoadAsync();
        }
        else if (_pendingKey is not null && _seats is not null)
        {
            // the pane is already loaded (Version did not move), so the key applies to the cached seats.
            ApplyPendingKey();
            await ReadCandidatesAsync(force: false);
        }
    }

    /// <summary>
    /// Focus lands on a render, never in an event handler: on the line saying the shift has gone,
    /// or on the list.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Re-armed after every render, so the timer follows the current filter, selection and
        // candidates.
        ArmTick();
        if (_focusGone)
        {
            // The gone message takes priority and cancels any pending move into the list.
            _focusGone = _focusList = false;
            if (_gone is not null)
            {
                // Errors from FocusAsync, such as an element that is not yet bound or a failing JS
                // call, are ignored so a focus attempt cannot break the render.
                try { await _goneLine.FocusAsync(preventScroll: true); }
                catch (InvalidOperationException) { }
                catch (Microsoft.JSInterop.JSException) { }
            }
            return;
        }
        if (!_focusList || _list is null) { return; }
        // True only after a jump from the hub, where ApplyPendingKey sets _focusCentre; the list
        // is told which kind of focus to take.
        var toThePane = _focusCentre;
        _focusList = _focusCentre = false;
        await _list.FocusAsync(toThePane);
    }

    /// <summary>
    /// The seats are read first and on their own; the candidates for the selected row are read
    /// after, by the row's own Key. A sequence counter drops replies that are no longer wanted.
    /// </summary>
    private async Task LoadAsync()
    {
        var seq = ++_loadSeq;
        // Read before the request, so _readAt is never later than the data it stamps.
        var at = Clock?.Invoke() ?? Centre.Now;
        try
        {
            var fresh = await Api.GetCoverSeatsAsync(HorizonDays);
            if (seq != _loadSeq) { return; }
            _freshnessSource?.Loaded();
            _seats = fresh;
            _failure = null;
            _readAt = at;
        }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // Cover is not available here: the pane stays hidden.
            if (seq != _loadSeq) { return; }
            _absent = true;
            return;
        }
        catch (Exception e)
        {
            if (seq != _loadSeq) { return; }
            // The earlier _seats are kept, so a failed reload still shows the last list.
            _failure = e.ToUserMessage();
            return;
        }

        // Finds the seat shown before this read in the new list. If it is still there, candidate
        // ownership moves to its new Key. If not, _gone takes _refused, which is null unless the
        // reload came from a refusal or a NotFound, so a silent disappearance shows no message.
        var was = _onScreen;
        if (was is not null)
        {
            if (was.In(All) is { } stays) { Rekey(was, stays); }
            else
            {
                _gone = _refused;
                _focusGone = _gone is not null;
                _onScreen = null;
            }
        }
        // The picked seat is refreshed to its new Key, or dropped when it no longer exists.
        if (_picked is not null) { _picked = _picked.In(All) is { } now ? SeatRef.Of(now) : null; }

        // Applied after the reconciliation, so a jump from the hub wins over the row shown before.
        ApplyPendingKey();

        if (_landedOn is { } landed)
        {
            _landedOn = null;
            // After a change, focus goes to the list only when the selection did not land on the
            // same shift.
            if (Selected is not { } sat || Identity(sat) != landed) { _focusList = true; }
        }

        // Forced, so the candidates are reread even when the selected Key did not change.
        await ReadCandidatesAsync(force: true);
    }

    private void Rekey(SeatRef was, ApptShiftCardDto now)
    {
        // Keeps cached candidates and their problem attached to a seat whose Key changed on
        // reread.
        if (_candsFor == was.Key) { _candsFor = now.Key; }
        if (_candsProblemFor == was.Key) { _candsProblemFor = now.Key; }
        _onScreen = SeatRef.Of(now);
    }

    private void ApplyPendingKey()
    {
        // The key stays queued until seats exist; a key that matches no seat is then discarded.
        if (_pendingKey is not { } key || _seats is null) { return; }
        _pendingKey = null;
        if (All.FirstOrDefault(s => s.Key == key) is not { } seat) { return; }
        // Jump from the hub: the row selected and on screen, not merely somewhere in the panel.
        _range = CoverBoard.Widen(_range, seat, Centre.Now.Date);
        // Turns the critical filter off when the target seat is not critical, so the filter does
        // not hide it.
        if (_critical && !CoverBoard.IsCritical(seat)) { _critical = false; }
        _gone = null;
        _picked = SeatRef.Of(seat);
        _focusList = _focusCentre = true;
        _focusGone = false;
    }

    /// <summary>
    /// Empty until the first successful read.
    /// </summary>
    private IReadOnlyList<ApptShiftCardDto> All => _seats?.Seats ?? new List<ApptShiftCardDto>();
    /// <summary>
    /// Ranges are measured from the date of Centre.Now, not from Clock.
    /// </summary>
    private IReadOnlyList<ApptShiftCardDto> Shown => CoverBoard.Shown(All, _range, _critical, Centre.Now.Date);
    private int Count(Range range) => All.Count(s => CoverBoard.InRange(s, range, Centre.Now.Date));
    private int CriticalCount => All.Count(s => CoverBoard.InRange(s, _range, Centre.Now.Date) && CoverBoard.IsCritical(s));
    private string ShownLabel => _critical ? "Critical" : CoverBoard.Label(_range);
    /// <summary>
    /// Nothing while a gone message shows. Otherwise the picked seat if it is still shown, then the
    /// seat last on screen, then the first shown row. For example, a picked seat hidden by the
    /// critical toggle falls back to the on-screen seat or the first critical row.
    /// </summary>
    private ApptShiftCardDto? Selected => _gone is not null ? null : _picked?.In(Shown) ?? _onScreen?.In(Shown) ?? Shown.FirstOrDefault();
    private ApptCoverCandidatesDto? CandidatesFor(ApptShiftCardDto seat) => _candsFor == seat.Key ? _cands : null;
    private string? ProblemFor(ApptShiftCardDto seat) => _candsProblemFor == seat.Key ? _candsProblem : null;

    /// <summary>
    /// Series id and occurrence date joined by a colon when both exist, otherwise the seat's Key;
    /// this is what the detail card and _landedOn are compared by.
    /// </summary>
    private static string Identity(ApptShiftCardDto seat)
        => seat.SeriesId is { } series && seat.OccurrenceDate is { } date ? $"{series}:{date:yyyyMMdd}" : seat.Key;

    /// <summary>
    /// The instants at which the board can change: the offer ends of the shifts shown, then the
    /// expiries of the selected shift's offered offers and the offer ends of its candidates.
    /// </summary>
    private IEnumerable<DateTime> LiveEnds()
    {
        // Nothing to wait for before the first read, so ArmTick pauses the timer.
        if (_seats is null) { yield break; }
        foreach (var seat in Shown)
        {
            if (seat.OfferEndsAt is { } end) { yield return end; }
        }
        // Candidate times count only when the loaded candidates belong to the selected seat.
        if (Selected is not { } selected || CandidatesFor(selected) is not { } open) { yield break; }
        foreach (var offer in open.Offers)
        {
            // Only offers still in the Offered state have an expiry that can change the board.
            if (offer.State == CoverInterestState.Offered && offer.ExpiresAt is { } end) { yield return end; }
        }
        foreach (var candidate in open.Candidates)
        {
            if (candidate.OfferEndsAt is { } end) { yield return end; }
        }
    }

    private async Task SelectAsync(ApptShiftCardDto seat)
    {
        _gone = null;
        _picked = SeatRef.Of(seat);
        // Not forced, so clicking the row already shown does not refetch.
        await ReadCandidatesAsync(force: false);
    }

    private async Task PickRangeAsync(Range range)
    {
        _range = range;
        // Picking a range always leaves the critical view.
        _critical = false;
        _gone = null;
        await ReadCandidatesAsync(force: false);
    }

    private async Task ToggleCriticalAsync()
    {
        _critical = !_critical;
        _gone = null;
        await ReadCandidatesAsync(force: false);
    }

    /// <summary>
    /// The right-hand list for the selected seat, with its own sequence counter and its own
    /// failure. A NotFound means the shift is no longer open, and the seats are read again.
    /// </summary>
    private async Task ReadCandidatesAsync(bool force)
    {
        if (Selected is not { } seat)
        {
            // Bumping the counter drops any reply still in flight for a seat that is no longer
            // selected.
            _candSeq++;
            _onScreen = null;
            _cands = null;
            _candsFor = null;
            return;
        }
        _onScreen = SeatRef.Of(seat);
        // Reselecting the row already on screen re-reads nothing.
        if (!force && _candsFor == seat.Key) { return; }

        var seq = ++_candSeq;
        try
        {
            var fetched = await Api.GetCoverCandidatesAsync(seat.Key);
            if (seq != _candSeq) { return; }
            _cands = fetched;
            _candsFor = seat.Key;
            // A problem is cleared only if it was recorded for this same seat.
            if (_candsProblemFor == seat.Key) { _candsProblemFor = _candsProblem = null; }
        }
        catch (ApiException e) when (e.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            if (seq != _candSeq) { return; }
            // Stops a loop. The reload below calls this method again with force, and a second
            // NotFound for the same seat finds the problem already set, so it returns without
            // reloading again.
            var changed = _candsProblemFor != seat.Key || _candsProblem != NoLongerOpen;
            _candsFor = null;
            _cands = null;
            _candsProblemFor = seat.Key;
            _candsProblem = NoLongerOpen;
            if (!changed) { return; }
            // Lets LoadAsync turn the vanished seat into the gone message; finally clears it even
            // if the reload throws.
            _refused = NoLongerOpen;
            try { await LoadAsync(); }
            finally { _refused = null; }
        }
        catch (Exception e)
        {
            // Other failures are shown in the detail card for this seat only, and any candidates
            // already held stay keyed to their own seat.
            if (seq != _candSeq) { return; }
            _candsProblemFor = seat.Key;
            _candsProblem = e.ToUserMessage();
        }
    }

    /// <summary>
    /// Lands on the same shift once the change reports back; reads the seats itself when the
    /// parent did not move the version.
    /// </summary>
    private async Task ChangedAsync()
    {
        // The parent may bump Version while handling OnChanged, and its reload then happens in
        // OnParametersSetAsync. Comparing versions afterwards avoids a second read.
        _landedOn = Selected is { } sel ? Identity(sel) : null;
        var version = _version;
        await OnChanged.InvokeAsync();
        if (_version == version) { await LoadAsync(); }
    }

    private async Task RefusedAsync(string words)
    {
        // The refusal text becomes the gone message if the reload shows the seat has disappeared.
        _refused = words;
        try { await LoadAsync(); }
        finally { _refused = null; }
    }

    private Task SlideAsync(RosterSlide slide) => OnSlide.InvokeAsync(slide);

    /// <summary>
    /// The shifts drawn, one row each with every column of the roster export.
    /// </summary>
    private Task<byte[]> ExcelAsync()
    {
        // Kinds are indexed by Id; ToDictionary throws if two kinds share an Id.
        var kinds = Centre.Kinds.ToDictionary(k => k.Id);
        var cards = RosterExport.InOrder(Shown.Select(s => RosterView.CardOf(s, kinds, Centre.Now, null)));
        // The workbook is built synchronously and returned as a completed task to fit the button's
        // Build signature.
        return Task.FromResult(XlsxSheet.Build("Open shifts · " + ShownLabel, CoverBoard.HoursToCover(Shown), "Open shifts",
            RosterExport.Columns(Centre.Now), cards));
    }

    /// <summary>
    /// Attribute values read off a boolean.
    /// </summary>
    private static string On(bool on) => on ? "1" : "0";
    /// <summary>
    /// Gives aria-pressed its string form.
    /// </summary>
    private static string Ar(bool on) => on ? "true" : "false";

    /// <summary>
    /// A seat reference that survives a reread. In returns the matching seat from the given list,
    /// or null once it has gone.
    /// </summary>
    private sealed record SeatRef(string Key, int? SeriesId, DateTime? Date)
    {
        public static SeatRef Of(ApptShiftCardDto seat) => new(seat.Key, seat.SeriesId, seat.OccurrenceDate);
        public ApptShiftCardDto? In(IEnumerable<ApptShiftCardDto> seats) => CoverBoard.Find(seats, Key, SeriesId, Date);
    }
}

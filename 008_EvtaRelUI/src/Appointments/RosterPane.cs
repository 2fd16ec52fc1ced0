/*
 * Drives the roster pane's interactive state: the right-click menu, shift picking for grouping,
 * header labels, date navigation with the reloads it triggers, and the size, zoom and scroll
 * figures measured in the browser. Navigation handlers set _anchor, _range, _view or the timesheet
 * unit, then call the shared reload paths, which fetch roster, summary and cars only when the
 * loaded data no longer covers the anchor. Script callbacks feed pixel sizes into Apply and zoom
 * state, and AfterRenderMeasureAsync uses the pending flags to measure, scroll, then open or keep
 * the layout, in that order, once per render.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Appointments.Grid;
using EvtaRel.UI.Appointments.Timeline;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Moves = Raldalio.Client.Appointments.RosterMoves;
using RosterView = Raldalio.Client.Appointments.RosterView;
using LayoutVisit = Raldalio.Client.Appointments.LayoutVisit;

namespace EvtaRel.UI.Appointments;

public partial class RosterPane : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Builds the "remove sick" menu item for the person and time under the menu. A shift key
    /// supplies the worker and the shift's span. Otherwise the clicked time is used: exactly
    /// midnight means the whole day, and any other time means one minute (09:30 gives 09:30–09:31).
    /// </summary>
    private Grid.GridMenuItems.RemovableSick? MenuRemoveSick
    {
        get
        {
            if (_menu is not { } m || _roster is not { } r) return null;
            var key = m.Key;
            int? person;
            DateTime from, to;
            if (key is not null)
            {
                // Only keys starting with 'l' are looked up; any other key gives no item.
                if (!key.StartsWith('l')) return null;
                if (r.Shifts.FirstOrDefault(s => s.Key == key) is not { } shift) return null;
                person = shift.WorkerId;
                from = shift.Start;
                to = shift.End;
            }
            else
            {
                if (m.PersonId is not { } id || m.At is not { } at) return null;
                person = id;
                from = at;
                to = at.TimeOfDay == TimeSpan.Zero ? at.AddDays(1) : at.AddMinutes(1);
            }
            // The overlap test is strict, so an absence ending exactly at from does not match.
            // Client absences and absences without a form are skipped.
            if (r.Absences.FirstOrDefault(a =>
                    a.RemoveSickFormId is not null && !a.IsClient
                    && a.PersonId == person && a.Start < to && a.End > from)?.RemoveSickFormId is not { } form)
                return null;
            // Every absence sharing the form id counts, whatever its person, so the item covers
            // the form's earliest start to its latest end. The list holds at least the matched
            // absence, so Min and Max have values.
            var papers = r.Absences.Where(a => a.RemoveSickFormId == form).ToList();
            return new Grid.GridMenuItems.RemovableSick(
                form,
                papers.Min(a => a.Start),
                papers.Max(a => a.End));
        }
    }

    /// <summary>
    /// Supervision is offered only on an empty cell (no shift key) for a non-client person, and
    /// only when the centre's kinds yield a supervision kind.
    /// </summary>
    private bool MenuCanSupervise
        => _menu is { Key: null, PersonId: { } id }
           && !IsClientPerson(id)
           && DrawerSupervision.Kind(Centre.Kinds) is not null;

    /// <summary>
    /// The profile link is dated to the clicked shift's day, or to the anchor when there is no
    /// shift. Popping out is only tried when the popout service allows it; otherwise it falls back
    /// to navigation.
    /// </summary>
    private void OpenRoster(RosterActRequest r, int personId)
    {
        var from = r.Key is not null ? _roster?.Shifts.FirstOrDefault(s => s.Key == r.Key) : null;
        var to = RosterLinks.Profile(personId, from?.Start.Date ?? _anchor);
        if (r.Act == RosterAct.PopOutRoster && Popout.CanPopOut)
        {
            // The popout title prefers the matching client's name, then the worker's name if the
            // person is the worker, else just "Roster".
            var who = from?.Clients.FirstOrDefault(c => c.ClientId == personId)?.ClientName
                      ?? (from?.WorkerId == personId ? from.WorkerName : null);
            Popout.OpenPage(to, $"{(who is null ? "" : $"{who} · ")}Roster");
            return;
        }
        Nav.NavigateTo(to, false, false);
    }

    private DateTime? DayOf(string key)
        => _roster?.Shifts.FirstOrDefault(s => s.Key == key) is { } s ? s.Start.Date : null;

    /// <summary>
    /// Clicking a shift that is already picked unpicks it. A shift that fits is picked and grouping
    /// is switched on. A refused shift only shows its reason once grouping is already on.
    /// </summary>
    private Task PickAsync(string key)
    {
        if (!CanPickHere) return Task.CompletedTask;
        if (_picked.Any(c => c.Key == key)) { Pick(key, false); _pickNote = null; return Task.CompletedTask; }
        var why = PickWhy(key, asClientId: null);
        if (why is null) { Pick(key, false); _grouping = true; _pickNote = null; }
        // Already open and this one still would not fit: say why, where the click was.
        else if (Grouping) _pickNote = why;
        return Task.CompletedTask;
    }

    private string? PickWhy(string key, int? asClientId) => RosterSlides.PickRefusal(
        key, CanPick, asClientId, _roster?.Shifts.FirstOrDefault(s => s.Key == key), _visits, _ctx);

    /// <summary>
    /// Unknown keys are ignored; RosterSlides.Toggle decides whether the shift is added or removed.
    /// </summary>
    private void Pick(string key, bool addOnly)
    {
        if (_roster?.Shifts.FirstOrDefault(s => s.Key == key) is { } shift)
            _picked = RosterSlides.Toggle(_picked, shift, addOnly);
    }

    /// <summary>
    /// Grouping is refused while the pick bar reports a reason. The picks are copied so later
    /// changes to _picked do not alter the slide.
    /// </summary>
    private Task GroupAsync()
        => Grid.RosterPickBar.DoneWhy(_picked) is not null
            ? Task.CompletedTask
            : SlideAsync(new GroupSlide(_picked.ToList(), null));

    private async Task ChangedAsync()
    {
        // A parent handler, when bound, replaces the local reload entirely.
        if (OnChanged.HasDelegate) { await OnChanged.InvokeAsync(); return; }
        await LoadSummaryAsync();
        if (Review) await LoadWorkersAsync();
    }

    /// <summary>
    /// Any view other than variance or timesheet uses the roster labels.
    /// </summary>
    private RosterPane.HeaderWords Words => View switch
    {
        "variance" => DayWords(),
        "timesheet" => TimesheetWords(),
        _ => RosterWords(),
    };

    private RosterPane.HeaderWords RosterWords()
    {
        var (near, far) = RosterWidth.SideLabels(Range, _anchor, WidthPx);
        // The visit count in the caption is left out while _windowReading is set.
        return new(RosterWidth.Label(Range, _anchor, WidthPx), near, far,
            RosterWidth.Caption(Range, _anchor, WidthPx, Today, _windowReading ? null : RosterWidth.VisitsIn(VisitsOnView, Shown, _ctx)),
            RosterWidth.AwayFromToday(Range, _anchor, WidthPx, Today));
    }

    private RosterPane.HeaderWords DayWords()
    {
        var (near, far) = ShellWindow.DaySideLabels(_anchor);
        return new(ShellWindow.DayLabel(_anchor), near, far, ShellWindow.DayCaption(_anchor, Today), _anchor != Today);
    }

    private RosterPane.HeaderWords TimesheetWords()
    {
        var (from, to) = TsSpan;
        // away is true when today falls outside the timesheet span. The caption is hidden then,
        // except for a custom span, and an empty caption becomes null.
        var away = Today < from || Today > to;
        var (near, far) = _unit == TimesheetUnit.Custom
            ? CustomSideLabels(from, to)
            : TimesheetSpans.SideLabels(_unit, _anchor, _summary?.PayRun);
        var caption = away && _unit != TimesheetUnit.Custom ? null : TimesheetSpans.Caption(_unit, from, to, Today);
        return new(TimesheetSpans.Label(_unit, from, to), near, far, string.IsNullOrEmpty(caption) ? null : caption, away);
    }

    private static (string Near, string Far) CustomSideLabels(DateTime from, DateTime to)
        => ShellWindow.CustomSideLabels(from, to);

    /// <summary>
    /// A custom unit with both dates set uses them directly. Any other case asks TimesheetSpans,
    /// passing the current pay run and custom dates.
    /// </summary>
    private (DateTime From, DateTime To) TsSpan
        => _unit is TimesheetUnit.Custom && _customFrom is { } cf && _customTo is { } ct
            ? (cf, ct)
            : TimesheetSpans.Span(_unit, _anchor, _summary?.PayRun, _customFrom, _customTo);

    /// <summary>
    /// Non-pay-run spans are clipped by ShellWindow. Pay runs read from the summary's run, and the
    /// result is null when ShellWindow yields none.
    /// </summary>
    private (DateTime From, DateTime To)? TsRead
        => _unit is not TimesheetUnit.PayRun
            ? ShellWindow.Clip(TsSpan.From, TsSpan.To)
            : ShellWindow.RunRead(_summary?.PayRun);

    private DateTime? TsFrom => TsRead?.From;

    private DateTime? TsTo => TsRead?.To;

    // Onto today from the view to either side. Of a pinned timesheet span it is a span the same
    // length ending today, not today's own fortnight or week.
    private async Task TodayAsync()
    {
        if (View == "timesheet" && _unit is TimesheetUnit.Custom)
        {
            var (from, to) = TsSpan;
            // Example: a custom span from the 1st to the 14th is 13 days, so it becomes Today
            // minus 13 through Today.
            _customFrom = Today.AddDays(-(to - from).Days);
            _customTo = Today;
        }
        _anchor = Today;
        await AnchorMovedAsync();
    }

    private async Task GoToAsync(DateTime day)
    {
        // Days outside the supported range are ignored without moving the anchor.
        if (!RosterDates.Supported(day)) return;
        _anchor = day.Date;
        await AnchorMovedAsync();
    }

    private async Task CustomAsync((DateTime From, DateTime To) span)
    {
        // Spans that ShellWindow rejects leave everything unchanged. Accepted spans are
        // normalised, and the anchor moves to their start.
        if (!ShellWindow.Takes(span.From, span.To) || ShellWindow.CustomRefusal(span.From, span.To) is not null) return;
        var (from, to) = ShellWindow.CustomSpan(span.From, span.To);
        _customFrom = from;
        _customTo = to;
        _anchor = _customFrom.Value;
        await AnchorMovedAsync();
    }

    /// <summary>
    /// The roster view always reloads. Other views reload the roster only when none is loaded or
    /// the anchor has left its range.
    /// </summary>
    private async Task AnchorMovedAsync()
    {
        var reads = new List<Task>();
        if (View is "roster" || _roster is null
            || _anchor < _roster.From || _anchor > _roster.To) reads.Add(LoadAsync());
        // The summary reloads when it has no pay run or the anchor is outside it. A summary that
        // had a run is dropped first, so the stale run is not used meanwhile. Cars load only after
        // both reads finish.
        if (_summary?.PayRun is not { } were || _anchor < were.Start || _anchor > were.End)
        {
            if (_summary?.PayRun is not null) _summary = null;
            reads.Add(LoadSummaryAsync());
        }
        await Task.WhenAll(reads);
        await LoadCarsAsync();
    }

    private async Task AnchorFromViewAsync(DateTime day)
    {
        // Reporting the same day again does nothing, so no reload starts.
        if (day.Date == _anchor) return;
        _anchor = day.Date;
        await AnchorMovedAsync();
    }

    private async Task GoToDayAsync(DateTime d)
    {
        _anchor = d.Date;
        // Opening a day switches to the one-day range and asks for a fresh measure and open after
        // the next render.
        _range = RosterView.Range.D1;
        _openPending = _measurePending = true;
        await AnchorMovedAsync();
    }

    private async Task SetViewAsync(string view)
    {
        if (View == view) return;
        // Changing view closes any pop and the menu. Only the roster view reloads roster and cars
        // here.
        _view = view;
        _pop = Pop.None;
        _menu = null;
        if (view is "roster")
        {
            _openPending = _measurePending = true;
            await LoadAsync();
            await LoadCarsAsync();
        }
    }

    private async Task SetRangeAsync(RosterView.Range r)
    {
        if (_range == r) return;
        _range = r;
        _pop = Pop.None;
        _openPending = _measurePending = true;
        await LoadAsync();
        await LoadCarsAsync();
    }

    private async Task SetUnitAsync(TimesheetUnit unit)
    {
        if (_unit == unit) return;
        // Switching to custom seeds the custom dates from the current span and opens the custom
        // picker.
        if (unit is TimesheetUnit.Custom)
        {
            var (from, to) = TsSpan;
            _customFrom = from;
            _customTo = to;
            _pop = Pop.Custom;
        }
        _unitPicked = unit;
        await LoadSummaryAsync();
    }

    private void SetPop(Pop pop, bool open)
    {
        // Opening a pop closes the menu. Closing affects only the pop that is currently open.
        if (open) { _pop = pop; _menu = null; return; }
        if (_pop == pop) _pop = Pop.None;
    }

    /// <summary>
    /// Sizes are always stored, but changes under 1px return false and skip the rebuild. If the
    /// scroll width now maps to a different day count, a reload starts without awaiting. The roster
    /// itself is refetched only when the loaded range no longer holds Shown.
    /// </summary>
    private bool Apply(double rosterPx, double scrollPx, double availPx)
    {
        var was = RosterWidth.DaysFor(_scrollPx);
        var changed = Math.Abs(rosterPx - _rosterPx) >= 1 || Math.Abs(scrollPx - _scrollPx) >= 1 || Math.Abs(availPx - _availPx) >= 1;
        (_rosterPx, _scrollPx, _availPx) = (rosterPx, scrollPx, availPx);
        if (!changed) return false;
        Rebuild();
        if (RosterWidth.DaysFor(_scrollPx) != was)
        {
            var roster = _roster;
            _ = ReloadShownAsync(roster is not null && !ShellWindow.Holds(roster.From, roster.To, Shown));
        }
        return true;
    }

    private async Task ReloadShownAsync(bool roster)
    {
        if (roster) await LoadAsync();
        await LoadCarsAsync();
        await InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public Task Measured(double rosterPx, double scrollPx, double availPx, double laneAt, double puts)
        => InvokeAsync(() => { if (Apply(rosterPx, scrollPx, availPx)) StateHasChanged(); });

    [JSInvokable]
    public Task Zoomed(double deltaY, double x, double y, double scrollTop, double scrollLeft, double gridTop, double laneWidth)
        => InvokeAsync(() =>
        {
            switch (ZoomKind)
            {
                case ShellZoom.Time:
                    // Time zoom changes the quarter-hour height. Changes under 0.01px are dropped,
                    // and the vertical scroll is recomputed so the point under the pointer stays
                    // put.
                    var before = _ctx.QuarterPx;
                    var after = RosterGeometry.Zoom(before, deltaY, _availPx);
                    if (Math.Abs(after - before) < 0.01) return;
                    _zoomQp = after;
                    _scrollAfter = (RosterGeometry.ScrollKeepingPointer(scrollTop, y, gridTop, before, after), null);
                    break;
                case ShellZoom.Width:
                    // Width zoom needs a positive lane width. A positive hourPx gives a day width
                    // of hourPx × 24 (40px gives 960px); otherwise the scroll width minus 368,
                    // floored at 0, is used.
                    if (laneWidth <= 0) return;
                    var hourPx = RosterTeamLayout.Zoom(laneWidth, deltaY, _scrollPx);
                    var hourWidth = hourPx <= 0 ? Math.Max(0, _scrollPx - 368) : hourPx * 24;
                    _hourPx = hourPx;
                    _scrollAfter = (null, RosterTeamLayout.ScrollKeepingPointer(scrollLeft, x, laneWidth, hourWidth));
                    break;
                default:
                    return;
            }
            Rebuild();
            StateHasChanged();
        });

    /// <summary>
    /// Clearing both zoom values returns to the default layout, and the view is reopened after the
    /// next render.
    /// </summary>
    private void ResetZoom()
    {
        _zoomQp = _hourPx = null;
        _openPending = true;
        Rebuild();
    }

    private async Task<bool> AfterRenderMeasureAsync(IJSObjectReference watch)
    {
        if (View != "roster" || _roster is null) return false;
        // A change of zoom kind since the last layout forces a fresh open.
        if (ZoomKind != _laidOutAs) { _laidOutAs = ZoomKind; _openPending = true; }
        if (_measurePending)
        {
            _measurePending = false;
            // Measuring happens once per request and needs at least three values. If it changed
            // the layout, true is returned, and scrolling and opening wait for a later pass.
            var m = await watch.InvokeAsync<double[]>("measure");
            if (m.Length >= 3 && Apply(m[0], m[1], m[2])) return true;
        }
        if (_scrollAfter is { } v)
        {
            _scrollAfter = null;
            // The tuple carries vertical then horizontal scroll; the unused axis is null.
            await watch.InvokeVoidAsync("scrollTo", v.Item1, v.Item2);
        }
        if (_openPending && ZoomKind is not ShellZoom.None)
        {
            _openPending = false;
            await watch.InvokeVoidAsync("open", ZoomKind is ShellZoom.Width, RosterGeometry.OpenScrollTop(_ctx.QuarterPx));
        }
        else if (ZoomKind is not ShellZoom.None)
            await watch.InvokeVoidAsync("keep");
        return false;
    }

    /// <summary>
    /// The two-day range disables picking and grouping.
    /// </summary>
    private bool Grouping => _grouping && CanPick && View == "roster" && Range is not RosterView.Range.D2;
    private bool CanPickHere => CanPick && Range is not RosterView.Range.D2;

    private bool BodyCanCreate => CanCreate && !Grouping;

    /// <summary>
    /// Moves need change rights or own-books access, a roster range other than two days (or the
    /// chart timeline), no active grouping and no busy move note.
    /// </summary>
    private RosterMoveScope? MoveScope
        => (Centre.Viewer.CanChange || OwnBooksHere)
           && (View == "roster" ? Range is not RosterView.Range.D2 : ChartTimeline)
           && !Grouping && _moveNote is not { Busy: true } ? _moveScope : null;

    private bool ChartTimeline => View == "variance" && Layout == "timeline" && !IsClientRoster;

    private IReadOnlyList<LayoutVisit> PersonVisits
        => GridVisits.Of(_visits, Person, _ctx);

    /// <summary>
    /// Uses ordinal keys of this person's visits that are in the move scope and whose chart card
    /// Moves.Movable accepts.
    /// </summary>
    private IReadOnlySet<string>? ChartMoveKeys
        => MoveScope is not null && ChartTimeline
            ? PersonVisits.Where(v => MoveScope.Keys.Contains(v.Key) && ChartCard(v) is { } c && Moves.Movable(c, _ctx)).Select(v => v.Key).ToHashSet(StringComparer.Ordinal)
            : null;
}

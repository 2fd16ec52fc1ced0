using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The right-hand drawer for the spare time the roster shows, kept
/// alongside the grid rather than over it: you read the day around it as
/// you work the gap. The same slideout as the shift, and the same drawer:
/// the shell and its safety rails, dirty guard, focus trap, Escape, now
/// live in <c>DsDrawer</c>.
///
/// Work it to zero: a gap that is too tight for the drive simply cannot
/// carry a reason (the server refuses), and is made to fit instead by
/// closing it as a move, end to end, checked by the same rules a shift's
/// move is checked by.
/// </summary>
public partial class TravelGapSlideout
{
    private TravelGapSlide? _for; // the slide already loaded, to spot a new one
    private TravelGapAt? _at;
    private int _seq; // ignores an answer the route has moved past
    private ApptSpareDto? _gap;
    private IReadOnlyList<TravelGapFix.Fix> _fixes = [];
    private bool _loading;
    private bool _busy;
    private bool _changing; // to give a new reason while one is on

    private string? _failure;
    private string? _notice;
    private string? _gone;

    // The reason being drafted. A string, as the note's "" and a picked
    // reason's name are one form either way.
    private string? _reason;
    private string? _note;

    // The gap asking before a shift is shortened. One move asks once.
    private TravelGapFix.Fix? _asking;

    [Parameter] public TravelGapSlide? Request { get; set; }
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    // The roster's stepping and least-gap rule the move is checked by.
    private int StepMinutes =>
        Centre.Settings.DurationStepMinutes <= 0 ? 15 : Centre.Settings.DurationStepMinutes;

    /// <summary>
    /// A least gap of zero or less falls back to the step. For example, with both settings at 0,
    /// the step is 15 and the least gap is 15.
    /// </summary>
    private int LeastMinutes =>
        Centre.Settings.GroupMinMinutesPerClient <= 0
            ? StepMinutes
            : Centre.Settings.GroupMinMinutesPerClient;

    private string Kicker => _at is { } at ? $"Travel gap · {at.Day.ToString("ddd d MMM", RosterView.En)}" : "Travel gap";
    private string Head => _gap is { } g ? GridSpare.FitHead(g.Fit) : "Travel gap";
    private string? Sub => _gap is { } g ? GridSpare.Words(g) : null;

    // The reasons the picker offers, in the words the register shows.
    private static readonly IReadOnlyList<DsPick.Group> ReasonGroups =
    [
        new(null, [.. TravelGapRules.All.Select(r => new DsPick.Option(r.ToString(), TravelGapRules.Words(r)))]),
    ];

    private static string ChipWords(ApptSpareDto g) => g.Explained ? "Explained"
        : g.Fit switch { TravelFit.OnTime => "Right", TravelFit.TooTight => "Too tight", _ => "Spare time" };

    private static string ChipTone(ApptSpareDto g) => g.Explained ? "neutral"
        : g.Fit switch { TravelFit.OnTime => "good", TravelFit.TooTight => "bad", _ => "warn" };

    // Whether "Save reason" shows: while giving a new one. An explained gap
    // is shown the reason standing on it, with "Change reason" to begin
    // giving another.
    private bool Giving => _gap is { Fit: TravelFit.Spare, CanExplain: true } && (!_gap.Explained || _changing);

    private string? SaveLabel => Giving ? "Save reason" : null;

    // What "Save reason" would send differs from the saved reason: with
    // Other the note is the reason, and changing it is a change.
    private bool Dirty => Giving && _gap is { } g
        && (_reason != g.Reason?.ToString() || (_note ?? "") != (g.ReasonNote ?? ""));

    /// <summary>
    /// Save is only enabled for a known reason name. A reason that needs a note, such as Other,
    /// also needs a note that is not blank or whitespace.
    /// </summary>
    private bool CanSave =>
        Enum.TryParse<TravelGapReason>(_reason, out var reason)
        && (!TravelGapRules.NeedsNote(reason) || !string.IsNullOrWhiteSpace(_note));

    private static string Span(System.DateTime from, System.DateTime to) =>
        RosterView.Clock(from) + " to " + RosterView.Clock(to);

    // The drive, named beside what is counted on when the two differ.
    private static string TravelWords(ApptSpareDto g) =>
        g.DriveMinutes is { } m && m > 0 && m < g.TravelMinutes
            ? $"{DayChain.Minutes(g.TravelMinutes)} · a {DayChain.Minutes(m)} drive, counted as {DayChain.Minutes(g.TravelMinutes)}"
            : DayChain.Minutes(g.TravelMinutes);

    private static string GivenWords(ApptSpareDto g)
    {
        // The date is turned to NZ time before it is shown, so a reason given late in the evening
        // shows the local day.
        var when = g.ReasonAt is { } at ? " · " + NzClock.ToNz(at).ToString("d MMM", RosterView.En) : "";
        return (g.ReasonBy is { Length: > 0 } by ? $"Given by {by}" : "Given") + when;
    }

    /// <summary>
    /// What a fix moves, in the roster's words: shortening the shift
    /// before, or moving the shift after whole.
    /// </summary>
    private static string What(TravelGapFix.Fix f) =>
        f.Shortens ? "Shortens the shift before. Its start stays."
            : "Moves the shift after, keeping its length.";

    // Previous and Next step along the gaps the day still has that are
    // not Right, in reading order. A gap fixed or reasoned drops out, and
    // the route moves on to the one that followed it.
    private int StepAt(IReadOnlyList<TravelGapAt> steps)
    {
        if (Request is null)
        {
            return -1;
        }
        // This gives -1 when the open gap is not among the steps, and the footer then hides
        // Previous and Next.
        return steps.ToList().FindIndex(s => s.Key == Request.At.Key);
    }

    protected override async Task OnParametersSetAsync()
    {
        // The same roster gap, told again because something under it
        // changed: a fix, a reason given elsewhere. Reload without losing
        // where the reader has got to. A new position is a new gap, read
        // fresh too.
        if (ReferenceEquals(Request, _for))
        {
            return;
        }
        _for = Request;
        _failure = null;
        _notice = null;
        _changing = false;
        _asking = null;

        if (Request is null)
        {
            _gap = null;
            return;
        }

        _at = Request.At;
        await LoadAsync();
    }

    /// <summary>
    /// Reads the worker's roster for the gap's day, fresh, and lands on
    /// the gap by its key. Gone, it says so rather than keeping a fiction
    /// of a gap that is no longer there.
    /// </summary>
    private async Task LoadAsync()
    {
        if (Request is not { } request || _at is not { } at)
        {
            return;
        }

        // Each load takes a new number. SendReasonAsync and MoveAsync only read the current number
        // and never raise it, so a load started after them makes their late answers stale.
        var seq = ++_seq;
        _loading = true;
        _gone = null;
        try
        {
            // The worker's whole day is asked for, from that day to the same day. TravelGapFix.For
            // needs the neighbouring gaps as well as this one.
            var day = await Api.GetApptSpareAsync([request.WorkerId], at.Day, at.Day);
            if (seq != _seq)
            {
                return;
            }
            _day = day;
            // A key that is no longer in the day leaves _gap null and _gone null, so the default
            // "not on the roster any more" text shows.
            Show(day.FirstOrDefault(g => g.Key == at.Key));
        }
        catch (Exception ex)
        {
            if (seq != _seq)
            {
                return;
            }
            _gap = null;
            _gone = "The gap did not load: " + ex.ToUserMessage();
        }
        finally
        {
            // Only the newest load clears the spinner. An older load that finishes after a newer
            // one has started must not hide the newer one's loading state.
            if (seq == _seq)
            {
                _loading = false;
            }
        }
    }

    /// <summary>And the day it was read from, kept to work a fix out against.</summary>
    private List<ApptSpareDto> _day = [];

    private void Show(ApptSpareDto? gap)
    {
        _gap = gap;
        // Fixes are worked out against _day, so _day must be set before Show is called.
        _fixes = gap is null ? [] : TravelGapFix.For(gap, _day, StepMinutes);
        _reason = gap?.Reason?.ToString();
        _note = gap?.ReasonNote;
    }

    // The drawer's close discards any unsaved note after the shared guard;
    // routing away ends it.
    private Task CloseAsync() => OnClose.InvokeAsync();

    // To the shift on the other side, in its own slideout, as any shift
    // on the roster opens: this is how to inspect it before moving it.
    private Task OpenShiftAsync(string key) =>
        OnSlide.InvokeAsync(RosterSlides.Visit(key, openOn: VisitStart.None));

    // The previous or next gap the day still needs, the same slideout
    // reloaded with its key. The route's slide seam: the URL carries the
    // gap and two gaps cannot share a page.
    private Task StepAsync(TravelGapAt at) =>
        Request is { } request ? OnSlide.InvokeAsync(request with { At = at }) : Task.CompletedTask;

    // The same gap, shown on the roster: a day view of the worker's roster
    // at the gap's day, the gap found by its key. The page's existing day
    // route restores the day and the gap from the URL, so this needs no
    // parameters on the page and no state-service handoff.
    private void ShowOnRoster()
    {
        if (Request is not { } request || _at is not { } at)
        {
            return;
        }
        // The key is escaped because it goes into the query string as it stands. The date uses the
        // invariant culture so the route parses it the same way everywhere.
        Nav.NavigateTo($"/people/{request.WorkerId}?tab=roster&date={at.Day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}&gap={Uri.EscapeDataString(at.Key)}");
    }

    /// <summary>Begins giving a new reason in place of the one the gap has.</summary>
    private void StartChange()
    {
        _changing = true;
        _failure = null;
    }

    /// <summary>
    /// Saves the reason the panel shows. Gives one or changes one.
    /// </summary>
    private async Task SaveReasonAsync()
    {
        // A reason name that does not parse sends nothing. CanSave already keeps the button off in
        // that case.
        if (_gap is not { } g || !Enum.TryParse<TravelGapReason>(_reason, out var reason))
        {
            return;
        }
        await SendReasonAsync(
            new ApptTravelGapReasonRequest { WorkerId = g.WorkerId, Key = g.Key, Reason = reason, Note = _note },
            "Reason saved. The gap has no car on the roster now.");
    }

    /// <summary>
    /// Removes the reason: the gap counts as spare time again.
    /// </summary>
    private Task RemoveAsync() =>
        _gap is { } g
            ? SendReasonAsync(
                new ApptTravelGapReasonRequest { WorkerId = g.WorkerId, Key = g.Key },
                "Reason removed. The gap counts as spare time again.")
            : Task.CompletedTask;

    /// <summary>
    /// Sends a reason change. The server's answer comes back as the gap
    /// now, and it is what is shown, not a recomputation of the page's.
    /// </summary>
    private async Task SendReasonAsync(ApptTravelGapReasonRequest ask, string done)
    {
        var seq = _seq;
        _busy = true;
        _failure = null;
        _notice = null;
        try
        {
            var result = await Api.SetTravelGapReasonAsync(ask);
            if (seq != _seq)
            {
                return;
            }
            if (result.Problem is { } problem)
            {
                _failure = problem;
                return;
            }
            _changing = false;
            if (result.Gap is { } changed)
            {
                // The changed gap replaces its entry in _day, so later fixes are worked out
                // against the server's answer and not the old copy.
                _day = [.. _day.Select(d => d.Key == changed.Key ? changed : d)];
            }
            // A reason change with no gap in the answer leaves _gap null, and the drawer shows it
            // as gone.
            Show(result.Gap);
            _notice = done;
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            if (seq == _seq)
            {
                _failure = "The reason was not saved: " + ex.ToUserMessage();
            }
        }
        finally
        {
            // Busy is always cleared, even for a stale answer, so the buttons never stay locked.
            _busy = false;
        }
    }

    // A fix that shortens asks first, and says which shift before it; a
    // move asks nothing and is safe to press at once.
    private Task FixAsync(TravelGapFix.Fix f)
    {
        // A move of the shift after keeps its length, so it asks nothing. Shortening the shift
        // before waits for the confirm dialog.
        if (!f.Shortens)
        {
            return MoveAsync(f);
        }
        _asking = f;
        return Task.CompletedTask;
    }

    private Task ShortenAsync()
    {
        // The question is cleared before the move runs. The dialog closes at once, and a second
        // confirm finds nothing to move.
        var fix = _asking;
        _asking = null;
        return fix is not null ? MoveAsync(fix) : Task.CompletedTask;
    }

    /// <summary>
    /// Closes the gap by moving one of the two shifts, checked by the
    /// roster's own move, through the seam every roster change runs by:
    /// this worker, saved so nothing else the page holds is touched. A
    /// move that needs a guard yes is handed to the shift's edit so the
    /// guard is said and asked once.
    /// </summary>
    private async Task MoveAsync(TravelGapFix.Fix f)
    {
        if (Request is null || _at is not { } at)
        {
            return;
        }

        var seq = _seq;
        _busy = true;
        _failure = null;
        _notice = null;
        try
        {
            var done = await RosterMoveSave.RunAsync(
                Api, new RosterMoveRequest(f.Key, f.Start, f.End), StepMinutes, LeastMinutes, () => seq == _seq);
            // A null result means the answer came back after the route had moved on. Nothing is
            // shown for it.
            if (done is null)
            {
                return;
            }
            if (!done.Saved)
            {
                // A guard, or a time that would trip one: the shift's edit
                // asks once, with the guard said, and the route is then
                // the one to reload this gap.
                await OnSlide.InvokeAsync(new BookSlide(new BookSeed { Key = f.Key, Start = f.Start, End = f.End, Moved = true }));
                // Here the drawer does not reload. The shift's edit takes over, and the route
                // reloads this gap once that edit is done.
                return;
            }

            // The gap is now a revised thing the server's seam decides, not
            // one this page computes, so the drawer reloads it rather than
            // re-with-ing _gap into a fiction. A moved shift after comes
            // back under a new key, and the gap is followed by it.
            _notice = (f.Shortens
                ? $"The shift before now ends at {RosterView.Clock(f.End)}"
                : $"The shift after now starts at {RosterView.Clock(f.Start)}") + "." + done.Warned;
            await OnChanged.InvokeAsync();
            // The notice is kept across the reload. OnChanged can make the parent pass a new
            // Request, and OnParametersSetAsync then clears _notice.
            var notice = _notice;
            // The gap's key is the key of the shift after it. Moving that shift gives it a new
            // key, so the gap is followed by done.Key. Shortening the shift before keeps the gap's
            // key.
            _at = at with { Key = f.Key == at.Key ? done.Key : at.Key };
            await LoadAsync();
            _notice = notice;
        }
        catch (ApiException ex) when (ex.StatusCode is HttpStatusCode.NotFound)
        {
            // A 404 on a move is read as a shift outside this leader's reach, not as a missing
            // shift.
            _failure = "That shift is not one you can change, so it was not moved.";
        }
        catch (Exception ex)
        {
            _failure = "Not moved: " + ex.ToUserMessage();
        }
        finally
        {
            // Busy is always cleared, even for a stale answer, so the buttons never stay locked.
            _busy = false;
        }
    }
}

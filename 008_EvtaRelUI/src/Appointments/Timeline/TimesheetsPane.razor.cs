/*
 * Shows the roster's timesheets for one span of dates, with a team filter, stepping controls and a
 * choice of span unit. It reloads when the span, unit, team or Version changes, or when the
 * cascaded freshness tracker asks. A move outside the pay run in hand goes through RunAsync, which
 * fetches the run for the anchor date and then calls LoadAsync. A move inside the run calls
 * LoadAsync directly. LoadAsync works out the span, reads it in chunks and pages, shows partial
 * sheets while rows arrive, and settles the full sheet through a kept load. Every load takes a new
 * number in _seq, and each callback checks it, so only the latest load, and none after Dispose,
 * changes the state.
 */
using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Timeline;

/// <summary>
/// Renders by hand through BuildRenderTree, and renders and loads nothing when the viewer cannot
/// see timesheets.
/// </summary>
public class TimesheetsPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Centre supplies the viewer's rights, the teams for the filter and Now, whose date is what
    /// counts as today.
    /// </summary>
    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = default!;
    /// <summary>
    /// A change of Version after the first one seen reloads the timesheets; the value is also
    /// passed on to the grid.
    /// </summary>
    [Parameter] public int Version { get; set; }
    /// <summary>
    /// Both callbacks are only handed on to the grid; this component does not raise them itself.
    /// </summary>
    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }
    [Parameter] public EventCallback OnReview { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    /// <summary>
    /// Built on first use from the service provider and used for the timesheet loads, while KeptRun
    /// is used for the pay-run loads.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private KeptLoad? _kept;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Registered once in OnInitializedAsync, told Loaded when a full sheet settles, and disposed
    /// with the component.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    private DateTime Today => Centre.Now.Date;

    /// <summary>
    /// The unit decides how the span is worked out from the anchor; it starts at pay runs.
    /// </summary>
    private TimesheetUnit _unit = TimesheetUnit.PayRun;
    /// <summary>
    /// _anchor is the date the span is built around; _from and _to are the span LoadAsync last
    /// worked out, set before its read returns so the header moves at once.
    /// </summary>
    private DateTime _anchor;
    private DateTime _from;
    private DateTime _to;
    /// <summary>
    /// Only read while the unit is Custom; seeded from the shown span when Custom is picked.
    /// </summary>
    private DateTime? _customFrom;
    private DateTime? _customTo;
    /// <summary>
    /// Null means every team the viewer can see.
    /// </summary>
    private int? _teamId;

    /// <summary>
    /// Null when fetching the run for the anchor failed.
    /// </summary>
    private ApptPayRunDto? _run;
    private ApptTimesheetsDto? _sheet;
    private string? _failure;
    /// <summary>
    /// Set when the API answers not found; the body then shows neither grid, error nor loading
    /// state.
    /// </summary>
    private bool _absent;
    /// <summary>
    /// Bumped by every load and by Dispose; a callback whose captured number no longer matches
    /// drops its result.
    /// </summary>
    private int _seq;
    /// <summary>
    /// int.MinValue marks that no Version has been seen yet, so the first parameter set does not
    /// load a second time after OnInitializedAsync.
    /// </summary>
    private int _versionSeen = int.MinValue;
    private int? _queue;
    private bool _customOpen;
    private bool _loading;
    /// <summary>
    /// True while _sheet holds only the rows gathered so far; _shown records which span and team
    /// _sheet belongs to.
    /// </summary>
    private bool _partial;
    private TimesheetShown? _shown;
    private (int Leave, int Away)? _leave;
    /// <summary>
    /// _reading is set only when the span is read in more than one chunk, and _readTo holds how far
    /// the read has got, for the progress words.
    /// </summary>
    private (DateTime From, DateTime To)? _reading;
    private DateTime? _readTo;

    /// <summary>
    /// Custom spans take their labels from their own dates; other units take them from the unit,
    /// the anchor and the pay run.
    /// </summary>
    private (string Prev, string Next) Sides =>
        _unit == TimesheetUnit.Custom
            ? ShellWindow.CustomSideLabels(_from, _to)
            : TimesheetSpans.SideLabels(_unit, _anchor, _run);

    /// <summary>
    /// The counts are told they are loading while the sheet is stale or partial, and whether the
    /// sheet matches the picked span.
    /// </summary>
    private string Caption =>
        TimesheetSpans.Caption(_unit, _from, _to, Today)
        + TimesheetSpans.HeaderCounts(Stale || _partial, SheetIsForSpan, _sheet?.Rows.Count, LeaveDays, AwayDays);

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Nothing at all is rendered for a viewer without the timesheet right.
        if (!Centre.Viewer.CanSeeTimesheets) return;

        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tsg");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "rost rsh-contents");
        __builder.OpenComponent<RosterHeaderCard>(4);
        __builder.AddComponentParameter(5, "Subject", TeamPick);
        __builder.AddComponentParameter(6, "DateLabel", TimesheetSpans.Label(_unit, _from, _to));
        __builder.AddComponentParameter(7, "PrevLabel", Sides.Prev);
        __builder.AddComponentParameter(8, "NextLabel", Sides.Next);
        __builder.AddComponentParameter(9, "Caption", Caption);
        // Set when today lies outside the span, e.g. a span of days 1 to 14 while today is day 20.
        __builder.AddComponentParameter(10, "AwayFromToday", Today < _from || Today > _to);
        __builder.AddComponentParameter(11, "OnStep", EventCallback.Factory.Create<int>(this, StepAsync));
        __builder.AddComponentParameter(12, "OnToday", EventCallback.Factory.Create(this, TodayAsync));
        // Dates can only be chosen while the unit is Custom.
        __builder.AddComponentParameter(13, "CanChangeDates", _unit == TimesheetUnit.Custom);
        __builder.AddComponentParameter(14, "CustomOpen", _customOpen);
        // The picker's open state is held here so that a unit change or a chosen span can close
        // it.
        __builder.AddComponentParameter(15, "CustomOpenChanged", EventCallback.Factory.Create<bool>(this, o => _customOpen = o));
        __builder.AddComponentParameter(16, "CustomFrom", _from);
        __builder.AddComponentParameter(17, "CustomTo", _to);
        __builder.AddComponentParameter(18, "OnCustom", EventCallback.Factory.Create<(DateTime, DateTime)>(this, CustomAsync));
        __builder.AddComponentParameter(19, "PayRun", _run);
        __builder.CloseComponent();
        __builder.AddMarkupContent(20, "\r\n        ");
        __builder.OpenElement(21, "div");
        __builder.AddAttribute(22, "class", "dks");
        __builder.AddAttribute(23, "data-compact", "1");
        // The note on staff left out is hidden while the sheet is stale or the load failed, since
        // its count may belong to another span.
        if (_sheet is { LeftOut: > 0 } left && _failure is null && !Stale)
        {
            __builder.OpenElement(24, "p");
            __builder.AddAttribute(25, "class", "tsh-left");
            // A count of one gets the singular wording; any higher count is written out, e.g. "3
            // staff are not shown".
            __builder.AddContent(26, left.LeftOut == 1
                ? "1 staff member is not shown: you cannot open them"
                : left.LeftOut.ToString() + " staff are not shown: you cannot open them");
            __builder.CloseElement();
        }
        __builder.OpenElement(27, "div");
        __builder.AddAttribute(28, "class", "dks-end");
        __builder.OpenComponent<RosterStepBy>(29);
        __builder.AddComponentParameter(30, "Unit", _unit);
        __builder.AddComponentParameter(31, "OnUnit", EventCallback.Factory.Create<TimesheetUnit>(this, SetUnitAsync));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(32, "\r\n    ");
        __builder.OpenElement(33, "span");
        __builder.AddAttribute(34, "class", "tsg-sr");
        __builder.AddAttribute(35, "role", "status");
        // Screen readers hear the loading words through this status region while a load is stale
        // or partial.
        __builder.AddContent(36, Stale || _partial ? "Loading the timesheets" : "");
        __builder.CloseElement();
        __builder.AddMarkupContent(37, "\r\n    ");
        __builder.OpenElement(38, "div");
        __builder.AddAttribute(39, "class", "tsg-b");
        // While stale, the old sheet stays visible but is marked busy and made inert, so it cannot
        // be acted on.
        __builder.AddAttribute(40, "aria-busy", Stale ? "true" : null);
        __builder.AddAttribute(41, "inert", Stale);
        // A failure takes precedence over any sheet in hand; its retry button runs LoadAsync again
        // for the current span.
        if (_failure is { } failure)
        {
            __builder.OpenComponent<DsStateInlineError>(42);
            __builder.AddComponentParameter(43, "Title", "The timesheets did not load");
            __builder.AddComponentParameter(44, "Message", failure);
            __builder.AddAttribute(45, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(46, "button");
                retry.AddAttribute(47, "class", "pctl");
                retry.AddAttribute(48, "type", "button");
                retry.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(50, "Try again");
                retry.CloseElement();
            }));
            __builder.CloseComponent();
        }
        else if (_sheet is { } sheet)
        {
            __builder.OpenComponent<TimesheetGrid>(51);
            __builder.AddComponentParameter(52, "Centre", Centre);
            __builder.AddComponentParameter(53, "WorkerId", 0);
            __builder.AddComponentParameter(54, "Run", _run);
            __builder.AddComponentParameter(55, "All", sheet);
            __builder.AddComponentParameter(56, "Partial", _partial);
            __builder.AddComponentParameter(57, "CanReview", Centre.Viewer.CanReview);
            __builder.AddComponentParameter(58, "ReviewCount", _queue);
            __builder.AddComponentParameter(59, "OnReview", EventCallback.Factory.Create(this, OnReview));
            __builder.AddComponentParameter(60, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, OnSlide));
            __builder.AddComponentParameter(61, "Version", Version);
            // Only a partial sheet tells the grid where its rows end; a full sheet passes null.
            __builder.AddComponentParameter(62, "SheetTo", _partial ? _shown?.To : null);
            // The note appears only for chunked reads, adding the read progress ahead of the words
            // about the rest.
            __builder.AddComponentParameter(63, "PartialNote", _reading is { } reading
                ? TimesheetSpanRules.ProgressWords(reading.From, reading.To, _readTo) + " The rest are being added, and its actions return once they are in."
                : null);
            __builder.CloseComponent();
        }
        else if (!_absent)
        {
            // Loading shows while nothing is in hand; the chunked label and progress appear only
            // for multi-chunk spans.
            __builder.OpenComponent<DsStateLoading>(64);
            __builder.AddComponentParameter(65, "Label", _reading is { } span
                ? TimesheetSpanRules.ReadingWords(span.From, span.To)
                : "Loading the timesheets");
            __builder.AddComponentParameter(66, "Progress", _reading is { } progress
                ? TimesheetSpanRules.ProgressWords(progress.From, progress.To, _readTo)
                : null);
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    private RenderFragment TeamPick => pick =>
    {
        pick.OpenElement(67, "label");
        pick.AddAttribute(68, "class", "tsh-dd");
        pick.OpenElement(69, "select");
        pick.AddAttribute(70, "aria-label", "Team");
        // With no team picked the empty value matches the first option, which stands for every
        // team.
        pick.AddAttribute(71, "value", _teamId is { } id ? id.ToString(RosterView.En) : "");
        pick.AddAttribute(72, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, TeamAsync));
        pick.OpenElement(73, "option");
        // An empty value, which TeamAsync turns into a null team id.
        pick.AddAttribute(74, "value");
        pick.AddContent(75, "Everyone you can see");
        pick.CloseElement();
        foreach (var team in Centre.Teams)
        {
            pick.OpenElement(76, "option");
            pick.AddAttribute(77, "value", team.Id.ToString(RosterView.En));
            pick.AddContent(78, team.Name);
            pick.CloseElement();
        }
        pick.CloseElement();
        pick.CloseElement();
    };

    /// <summary>What the range being gathered right now is for.</summary>
    private TimesheetShown Picked => new(_from.Date, _to.Date, _teamId);

    /// <summary>Whether the sheet in hand no longer belongs to the control.</summary>
    private bool Stale => TimesheetShown.IsStale(_loading, _shown, Picked);

    /// <summary>Whether the sheet in hand is the one asked for, and complete.</summary>
    private bool SheetIsForSpan => _shown == Picked;

    /// <summary>
    /// Both stay null until a sheet, full or partial, has supplied its absences.
    /// </summary>
    private int? LeaveDays => _leave is { } x ? x.Leave : null;
    private int? AwayDays => _leave is { } x ? x.Away : null;

    public void Dispose()
    {
        // Bumping the sequence makes any load still out drop its results instead of touching a
        // disposed component.
        _seq++;
        _freshnessSource?.Dispose();
    }

    protected override async Task OnInitializedAsync()
    {
        // The anchor starts at the centre's today.
        _anchor = Today;
        if (!Centre.Viewer.CanSeeTimesheets) return;
        // The tracker's refresh reloads, then renders through InvokeAsync so the render runs on
        // the component's dispatcher.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // The first load fetches the pay run and then the timesheets.
        await RunAsync();
    }

    protected override async Task OnParametersSetAsync()
    {
        if (!Centre.Viewer.CanSeeTimesheets || _versionSeen == Version) return;
        // The first parameter set only records the Version, because OnInitializedAsync has already
        // loaded.
        var isFirst = _versionSeen == int.MinValue;
        _versionSeen = Version;

        if (!isFirst) await LoadAsync();
    }

    /// <param name="Sheet">The timesheets read for the span.</param>
    /// <param name="Waiting">What was in the review queue then, if asked.</param>
    private sealed record SheetRead(ApptTimesheetsDto? Sheet, int? Waiting);

    private async Task RunAsync()
    {
        // The anchor is captured; if _anchor moves while the run is out, this result is dropped
        // and no load follows from here.
        var anchor = _anchor;
        try
        {
            // The cache key names the anchor day as yyyyMMdd, so each day's run is kept apart.
            await KeptRun.ShowAsync(KeptScreens.Key("roster.payrun", anchor.ToString("yyyyMMdd")),
                () => Api.GetApptPayRunAsync(anchor),
                p => { if (anchor == _anchor) _run = p.PayRun; },
                null);
        }
        catch (Exception)
        {
            // A failed run fetch leaves no run, and the timesheets still load below with a span
            // worked out without one.
            if (anchor == _anchor) _run = null;
        }
        if (anchor != _anchor) return;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        // Which gathering this is: a control moved on from while one is out
        // turns the other's readings away, so that the one which belongs is
        // the one left standing.
        var seq = ++_seq;
        // The span is fixed here from the unit, anchor, run and custom dates; every later step of
        // this load uses these values.
        var (from, to) = TimesheetSpans.Span(_unit, _anchor, _run, _customFrom, _customTo);
        _from = from;
        _to = to;
        _failure = null;
        // _loading feeds Stale while this load is out.
        _loading = true;

        try
        {
            // Team and review right are captured, so a change made mid-load cannot mix into this
            // read.
            var teamId = _teamId;
            var review = Centre.Viewer.CanReview;
            // Tags the span and team these reads are for; partial sheets carry it to ShowPartial.
            var shown = new TimesheetShown(from.Date, to.Date, teamId);

            // Progress is shown only when TimesheetRead splits the span into more than one chunk.
            _reading = TimesheetRead.Chunks(from, to).Count > 1 ? (from, to) : null;
            _readTo = null;

            Task<ApptTimesheetsDto?> ReadSpan()
            {
                // Holds the chunks already finished, so each page of the next chunk is shown
                // merged with them.
                var done = new List<ApptTimesheetsDto>();
                return TimesheetRead.SheetAsync(
                    from, to,
                    async (a, b) =>
                    {
                        // Each chunk is read page by page; the seq check stops paging once a newer
                        // load begins, and each batch of pages is shown as a partial sheet.
                        var chunk = await TimesheetPages.ReadAsync(
                            (skip, take) => Api.GetApptTimesheetsAsync(a, b, teamId, skip, take),
                            () => seq == _seq,
                            25, 4,
                            pages => InvokeAsync(() =>
                                ShowPartial(seq, TimesheetRead.MergeSheets([.. done, pages]), shown)));
                        // A null chunk is returned as is but not kept for merging.
                        if (chunk is not null) done.Add(chunk);
                        return chunk;
                    },
                    () => seq == _seq,
                    readTo => InvokeAsync(() =>
                    {
                        // Progress from a load that is no longer current is ignored.
                        if (seq != _seq) return;
                        _readTo = readTo;
                        StateHasChanged();
                    }),
                    soFar => InvokeAsync(() => ShowPartial(seq, soFar, shown)));
            }

            // The key covers span, team and review right; the last callbacks apply a result and
            // then clear _loading for this load and render.
            await Kept.RunAsync<SheetRead>(
                KeptScreens.Key("roster.timesheets", from.ToString("yyyyMMdd"), to.ToString("yyyyMMdd"), teamId, review),
                async () =>
                {
                    // The queue count is started before the sheet is read, so both requests run
                    // together; it is asked for only when the viewer can review.
                    var waiting = review ? QueueAsync() : Task.FromResult<int?>(null);
                    var sheet = await ReadSpan();
                    return new SheetRead(sheet, await waiting);
                },
                read =>
                {
                    // A settled result from an older load, or one without a sheet, changes
                    // nothing.
                    if (seq != _seq || read.Sheet is not { } settled) return;
                    _reading = null;
                    _sheet = settled;
                    _partial = false;
                    // Recording the span and team makes SheetIsForSpan true for the picked span.
                    _shown = new(from.Date, to.Date, teamId);
                    _leave = TimesheetSpans.LeaveAndAway(settled.Absences, settled.From, settled.To);
                    _queue = read.Waiting;
                    _absent = false;
                    _freshnessSource?.Loaded();
                },
                () =>
                {
                    // Only the current load may clear _loading; the render happens either way.
                    if (seq == _seq) _loading = false;
                    StateHasChanged();
                },
                null);
        }
        catch (ApiException x) when (x.StatusCode == System.Net.HttpStatusCode.NotFound)
        {
            // Not found clears everything shown and marks the span absent, so the body stays empty
            // rather than showing an error.
            if (seq != _seq) return;
            _reading = null;
            _sheet = null;
            _partial = false;
            _shown = null;
            _leave = null;
            _absent = true;
        }
        catch (Exception x)
        {
            // If the sheet in hand was partial, it stops counting as partial and loses its span
            // tag, so it cannot pass for the picked span.
            if (seq != _seq) return;
            _reading = null;
            _failure = x.ToUserMessage();
            if (_partial) { _partial = false; _shown = null; }
        }
        finally
        {
            // Also reached after either catch, so the current load clears _loading on every path.
            if (seq == _seq) _loading = false;
        }
    }

    /// <summary>
    /// Kept apart from Kept, so the pay-run load has its own instance.
    /// </summary>
    private KeptLoad KeptRun => _keptRun ??= KeptLoad.For(Provider);
    private KeptLoad? _keptRun;

    /// <summary>
    /// How many entries are waiting in the review queue. Nothing if the count
    /// could not be read: the sheet itself stands without it.
    /// </summary>
    private async Task<int?> QueueAsync()
    {
        try
        {
            var pile = await Api.GetReviewWorkersAsync();
            // The count is the sum of each worker's ToCheck, e.g. 2 and 3 give 5.
            return pile.Workers.Sum(w => w.ToCheck);
        }
        catch (Exception)
        {
            // Any failure gives null, and the grid gets no count.
            return null;
        }
    }

    /// <summary>Changes the unit, and reloads for the span it names.</summary>
    private async Task SetUnitAsync(TimesheetUnit unit)
    {
        // Picking the unit already in force does nothing.
        if (unit == _unit) return;
        // Switching to Custom starts from the span now shown, so the view stays put until the
        // dates are changed.
        if (unit == TimesheetUnit.Custom) { _customFrom = _from; _customTo = _to; }
        _customOpen = false;
        _unit = unit;
        await LoadAsync();
    }

    private async Task StepAsync(int dir)
    {
        if (_unit == TimesheetUnit.Custom)
        {
            // The length counts both ends: days 1 to 7 give 7, so a step of +1 moves to days 8 to
            // 14.
            var length = (_to - _from).Days + 1;
            var from = _from.AddDays(length * dir);
            var to = _to.AddDays(length * dir);

            // A span the window will not take leaves everything as it was.
            if (!ShellWindow.Takes(from, to)) return;
            _customFrom = from; _customTo = to;
            // The anchor follows the custom start, which AnchorMovedAsync checks against the run
            // in hand.
            _anchor = from;
        }
        else
        {
            // Other units step through TimesheetSpans from the anchor and run; a date RosterDates
            // does not support is refused.
            var candidate = TimesheetSpans.Step(_unit, _anchor, _run, dir);

            if (!RosterDates.Supported(candidate)) return;
            _anchor = candidate;
        }
        await AnchorMovedAsync();
    }

    /// <summary>Back to today's run or span, whichever unit is in force.</summary>
    private async Task TodayAsync()
    {
        if (_unit == TimesheetUnit.Custom)
        {
            // Custom keeps its length and ends on today: a span of days 1 to 7 becomes today less
            // six days through today.
            _customFrom = Today.AddDays(-(_to - _from).Days); _customTo = Today;
        }
        _anchor = Today;
        await AnchorMovedAsync();
    }

    /// <summary>
    /// Decides how the move is fetched: inside the run already in hand only the
    /// timesheets are read again; outside it the run is fetched first.
    /// </summary>
    private Task AnchorMovedAsync() =>
        _run is { } r && _anchor >= r.Start.Date && _anchor <= r.End.Date ? LoadAsync() : RunAsync();

    private async Task CustomAsync((DateTime From, DateTime To) dates)
    {
        // A range the window will not take, or one CustomRefusal objects to, is ignored.
        if (!ShellWindow.Takes(dates.From, dates.To) || ShellWindow.CustomRefusal(dates.From, dates.To) is not null) return;

        // The chosen dates are passed through CustomSpan before they are stored.
        var (from, to) = ShellWindow.CustomSpan(dates.From, dates.To);
        _customFrom = from; _customTo = to;

        _anchor = _customFrom!.Value;
        _customOpen = false;
        await AnchorMovedAsync();
    }

    private async Task TeamAsync(ChangeEventArgs e)
    {
        // The empty option fails to parse and gives null, meaning every team; any number becomes
        // the team id.
        _teamId = int.TryParse(e.Value?.ToString(), NumberStyles.Integer, RosterView.En, out var id) ? id : null;
        // A change of the team is a change of the data, so the page follows it
        // rather than sitting with the other team still in view.
        await LoadAsync();
    }

    /// <summary>
    /// What has been gathered across a long span while its rows are still
    /// coming in: shown as answered while the rest of it follows.
    /// </summary>
    private void ShowPartial(int seq, ApptTimesheetsDto partial, TimesheetShown shown)
    {
        // Dropped when a newer load has begun, when loading has ended, or when Kept reports
        // ShownKept.
        if (seq != _seq || !_loading || Kept.ShownKept) return;
        // A full sheet already shown for the same span and team is not replaced by part of it.
        if (_shown == shown && !_partial && _sheet is not null) return;
        _sheet = partial;
        _partial = true;
        _shown = shown;
        // Leave and away days are counted over the partial sheet's own From and To.
        _leave = TimesheetSpans.LeaveAndAway(partial.Absences, partial.From, partial.To);
        _absent = false;
        StateHasChanged();
    }
}

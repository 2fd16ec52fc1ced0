using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// The timeline at full width - its own chain, centred on one shift's day, growing
/// backwards and forwards as the reviewer scrolls, beside the shift it is. Each day
/// is its own chain; the roster strip and the shift's detail sit either side of it.
/// </summary>
public class VarianceReviewPane : ComponentBase, IAsyncDisposable
{
    /// How far a jump may reach back: a lapsed shift more than this long before
    /// today is not what anybody is going back for.
    const int JumpDaysBack = 28;

	[Inject] IJSRuntime Js { get; set; } = null!;
	[Inject] IRaldalioApiClient Api { get; set; } = null!;

	/// <summary>The period and the people in it - the controls' and every route's age.</summary>
	[Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = null!;
	/// <summary>Whose stretch this is.</summary>
	[Parameter, EditorRequired] public int WorkerId { get; set; }
	/// <summary>The day shown until something points a shift - the roster's own cell.</summary>
	[Parameter, EditorRequired] public DateTime Date { get; set; }
	/// <summary>
	/// The reviewer stepped to another day - scrolling, a jump, or a shift picked
	/// on another day. The page follows.
	/// </summary>
	[Parameter] public EventCallback<DateTime> OnDate { get; set; }

	/// <summary>A decision was taken here - what the page does about it is the page's.</summary>
	[Parameter] public EventCallback OnChanged { get; set; }

	/// The page's review generation. A change re-reads everything.
	[Parameter] public int Version { get; set; }

	/// <summary>A shift's rows were opened in the page's slider.</summary>
	[Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>The page's own navigation section, where the jump control is shown.</summary>
    [Parameter] public object? NavSection { get; set; }

    /// <summary>
    /// Passed through to the roster strip, with the move and menu requests.
    /// </summary>
    [Parameter] public IReadOnlySet<string>? MoveKeys { get; set; }
    [Parameter] public EventCallback<RosterMoveRequest> OnMove { get; set; }
    [Parameter] public EventCallback<RosterMenuRequest> OnContext { get; set; }

    /// <summary>
    /// The ghosts below the lane, shown in the roster strip.
    /// </summary>
    [Parameter] public bool ShowSpare { get; set; }

    /// <summary>The page's freshness tracker - everything is re-read when it says so.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    FreshnessSource? _freshnessSource;

	readonly SortedDictionary<DateTime, ApptReviewDayDto> _days = new();
	readonly Dictionary<DateTime, TimelineRoute.Day> _routes = new();
	bool _showRoster = true, _showDetail = true;
	int _moreDir = 1;
	Dictionary<int, ApptKindDto> _kinds = new();

	/// The available range reading, the day being shown, and when they were reported.
	(DateTime From, DateTime To) _range;
	DateTime _view;
	DateTime? _reported;

	/// The worker, version and date last seen from the page.
	int? _workerSeen, _versionSeen;
	DateTime? _dateSeen;

	/// The shown shift, and what the detail is known to be about.
	string? _sel, _detailFor;
	string? _failure, _moreFailure, _detailFailure;
	/// Which row a shift was opened from, so its rows are coloured as that cell's.
	int? _focusClient;
    ApptShiftDetailDto? _detail;
    ApptReviewListDto? _jumpList;
    bool _busy;
	bool _absent;

	/// The controls' zoom, or the area's own, while the owner has not set one.
	int? _zoom;

	int _seq, _detailSeq;

	ElementReference _route;
	ElementReference _detailPane;
	string? _routeId;
	Timeline.ChartRosterStrip? _strip;
	IJSObjectReference? _js, _chart;
	DotNetObjectReference<VarianceReviewPane>? _self;
	DateTime? _toDay;
	string? _reveal;
	object? _held;
	bool _tellView;
	bool _focusHead;
	bool _stripPending = true;
	const string JumpNoun = "shift to check";

	/// The popover listing the shifts awaiting review, for the jump control.
	bool _listOpen, _listWasOpen;
	ElementReference _listTrigger;
	ElementReference _listMenu;
	ShellPopover? _listDismiss;
	IJSObjectReference? _shellJs;

	static string On(bool on) => on ? "1" : "0";

	ApptReviewDayDto? ViewDay => _days.GetValueOrDefault(_view.Date);

	protected override void BuildRenderTree(RenderTreeBuilder b)
	{
		b.OpenElement(0, "div");
		b.AddAttribute(1, "class", "rost arv");
		if (!_absent)
		{
			if (_failure is { } failure)
			{
				b.OpenComponent<DsStateInlineError>(2);
				b.AddComponentParameter(3, "Title", "The timeline did not load");
				b.AddComponentParameter(4, "Message", failure);
				b.AddAttribute(5, "ChildContent", (RenderFragment)(c =>
				{
					c.OpenElement(6, "button");
					c.AddAttribute(7, "class", "pctl");
					c.AddAttribute(8, "type", "button");
					c.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAllAsync));
					c.AddContent(10, "Try again");
					c.CloseElement();
				}));
				b.CloseComponent();
			}
			else if (_days.Count == 0)
			{
				b.OpenComponent<DsStateLoading>(11);
				b.AddComponentParameter(12, "Label", "Loading the timeline");
				b.CloseComponent();
			}
			else
			{
				b.OpenElement(13, "div");
				b.AddAttribute(14, "class", "arv-body");
				b.AddAttribute(15, "data-roster", On(_showRoster));
				b.AddAttribute(16, "data-detail", On(_showDetail));

				if (_showRoster)
				{
					b.OpenComponent<Timeline.ChartRosterStrip>(17);
					b.AddComponentParameter(18, "Centre", Centre);
					b.AddComponentParameter(19, "Day", ViewDay);
					b.AddComponentParameter(20, "SelectedKey", _sel);
					b.AddComponentParameter(21, "ShowSpare", ShowSpare);
					b.AddComponentParameter(22, "Zoom", Zoom);
					b.AddComponentParameter(23, "ZoomChanged", EventCallback.Factory.Create<int>(this, ZoomTo));
					b.AddComponentParameter(24, "OnPick", EventCallback.Factory.Create<string>(this, StripPickAsync));
					b.AddComponentParameter(25, "OnOpenGhost", EventCallback.Factory.Create<string>(this, OpenAsync));
					b.AddComponentParameter(26, "MoveKeys", MoveKeys);
					b.AddComponentParameter(27, "RosterVisits", RosterVisits);
					b.AddComponentParameter(28, "OnMove", EventCallback.Factory.Create<RosterMoveRequest>(this, OnMove));
					b.AddComponentParameter(29, "OnContext", EventCallback.Factory.Create<RosterMenuRequest>(this, OnContext));
					b.AddComponentReferenceCapture(30, strip => _strip = (Timeline.ChartRosterStrip)strip);
					b.CloseComponent();

					b.AddMarkupContent(31, "\n                ");

					b.OpenElement(32, "span");
					b.AddAttribute(33, "class", "arv-seam");
					b.OpenElement(34, "button");
					b.AddAttribute(35, "type", "button");
					b.AddAttribute(36, "class", "arv-eh");
					b.AddAttribute(37, "title", "Hide the roster");
					b.AddAttribute(38, "aria-label", "Hide the roster");
					b.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideRoster));
					b.AddMarkupContent(40, "‹");
					b.CloseElement();
					b.CloseElement();
				}
				else
				{
					b.OpenElement(41, "button");
					b.AddAttribute(42, "type", "button");
					b.AddAttribute(43, "class", "arv-rl");
					b.AddAttribute(44, "title", "Show the roster");
					b.AddAttribute(45, "aria-label", "Show the roster");
					b.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowRoster));
					b.AddMarkupContent(47, "<span aria-hidden=\"true\">›</span>");
					b.AddMarkupContent(48, "<span class=\"vt\">Roster</span>");
					b.CloseElement();
				}

				if (NavSection is not null)
				{
					b.OpenComponent<SectionContent>(49);
					b.AddComponentParameter(50, "SectionId", NavSection);
					b.AddAttribute(51, "ChildContent", (RenderFragment)(c => c.AddContent(52, JumpNav)));
					b.CloseComponent();
				}

				b.OpenElement(53, "div");
				b.AddAttribute(54, "class", "arv-pane arv-cpane");
				b.OpenElement(55, "div");
				b.AddAttribute(56, "class", "arv-chain");
				b.AddElementReferenceCapture(57, __value => _route = __value);

				foreach (var (date, day) in _days)
				{
					b.OpenComponent<Timeline.ChartRouteDay>(58);
					b.AddComponentParameter(59, "Centre", Centre);
					b.AddComponentParameter(60, "Day", day);
					b.AddComponentParameter(61, "Route", _routes[date]);
					b.AddComponentParameter(62, "SelectedKey", _sel);
					b.AddComponentParameter(63, "FocusClientId", _focusClient);
					b.AddComponentParameter(64, "Continuous", true);
					b.AddComponentParameter(65, "Fill", false);
					b.AddComponentParameter(66, "OnPick", EventCallback.Factory.Create<string>(this, PickAsync));
					b.AddComponentParameter(67, "OnPickClient", EventCallback.Factory.Create<(string, int)>(this, PickClientAsync));
					b.AddComponentParameter(68, "OnOpenGhost", EventCallback.Factory.Create<string>(this, OpenAsync));
					b.SetKey(date);
					b.CloseComponent();
				}

				b.OpenElement(69, "div");
				b.AddAttribute(70, "class", "arv-more");
				if (_moreFailure is { } moreFailure)
				{
					b.OpenElement(71, "span");
					b.AddAttribute(72, "role", "alert");
					b.AddContent(73, moreFailure);
					b.CloseElement();
					b.AddContent(74, " ");
					b.OpenElement(75, "button");
					b.AddAttribute(76, "type", "button");
					b.AddAttribute(77, "class", "tlink");
					b.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryMoreAsync));
					b.AddContent(79, "Try again");
					b.CloseElement();
				}
				else
					b.AddMarkupContent(80, "<span>Scroll for more days</span>");
				b.CloseElement();

				b.CloseElement();
				b.CloseElement();

				if (_showDetail)
				{
					b.OpenElement(81, "span");
					b.AddAttribute(82, "class", "arv-seam");
					b.OpenElement(83, "button");
					b.AddAttribute(84, "type", "button");
					b.AddAttribute(85, "class", "arv-eh");
					b.AddAttribute(86, "title", "Hide the detail");
					b.AddAttribute(87, "aria-label", "Hide the detail");
					b.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, HideDetail));
					b.AddMarkupContent(89, "›");
					b.CloseElement();
					b.CloseElement();

					b.AddMarkupContent(90, "\n                ");

					b.OpenElement(91, "div");
					b.AddAttribute(92, "class", "arv-pane arv-detail");
					b.AddElementReferenceCapture(93, __value => _detailPane = __value);

					if (_sel is null)
					{
						b.AddMarkupContent(94, "<div class=\"arv-empty\"><b>Pick a shift</b><span>Its check-in, check-out and what to decide show here.</span></div>");
					}
					else if (_detailFailure is { } detailFailure)
					{
						b.OpenComponent<DsStateInlineError>(95);
						b.AddComponentParameter(96, "Title", "The shift did not load");
						b.AddComponentParameter(97, "Message", detailFailure);
						b.AddAttribute(98, "ChildContent", (RenderFragment)(c =>
						{
							c.OpenElement(99, "button");
							c.AddAttribute(100, "class", "pctl");
							c.AddAttribute(101, "type", "button");
							c.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadDetailAsync(_sel!)));
							c.AddContent(103, "Try again");
							c.CloseElement();
						}));
						b.CloseComponent();
					}
					else if (_detail is { } detail && _detailFor == _sel)
					{
						b.OpenElement(104, "div");
						b.AddAttribute(105, "class", "arv-ph");
						b.OpenElement(106, "h2");
						b.AddAttribute(107, "class", "arv-dt");
						b.AddAttribute(108, "tabindex", "-1");
						b.OpenElement(109, "b");
						b.AddContent(110, TitleOf(detail.Card));
						b.CloseElement();
						b.OpenElement(111, "span");
						b.AddAttribute(112, "class", "k");
						b.AddContent(113, detail.Card.Start.ToString("ddd d MMM", Raldalio.Client.Appointments.RosterView.En));
						b.AddMarkupContent(114, " · ");
						b.AddContent(115, Raldalio.Client.Appointments.RosterView.Span(detail.Card.Start, detail.Card.End));
						b.CloseElement();
						b.CloseElement();
						b.OpenComponent<DsRecordId>(116);
						b.AddComponentParameter(117, "Kind", "Shift");
						b.AddComponentParameter(118, "Id", detail.Card.ShiftId);
						b.AddComponentParameter(119, "Label", Raldalio.Client.AppFeedback.FeedbackBugForm.ShiftLabel(TitleOf(detail.Card), detail.Card.Start, detail.Card.End));
						b.CloseComponent();
						b.CloseElement();

						b.AddMarkupContent(120, "\n                        ");

						b.OpenElement(121, "div");
						b.AddAttribute(122, "class", "arv-dslot");
						b.OpenComponent<VisitDetailBody>(123);
						b.AddComponentParameter(124, "Detail", detail);
						b.AddComponentParameter(125, "Centre", Centre);
						b.AddComponentParameter(126, "FocusClientId", _focusClient);
						b.AddComponentParameter(127, "OnChanged", EventCallback.Factory.Create<ApptShiftDetailDto>(this, ChangedAsync));
						b.AddComponentParameter(128, "OnSlide", EventCallback.Factory.Create<RosterSlide>(this, OnSlide));
						b.AddComponentParameter(129, "OnReread", EventCallback.Factory.Create(this, RereadDetailAsync));
						b.AddComponentParameter(130, "OnGone", EventCallback.Factory.Create(this, DetailGoneAsync));
						b.CloseComponent();
						b.CloseElement();
					}
					else
					{
						b.OpenComponent<DsStateLoading>(131);
						b.AddComponentParameter(132, "Label", "Loading the shift");
						b.CloseComponent();
					}

					b.CloseElement();
				}
				else
				{
					b.OpenElement(133, "button");
					b.AddAttribute(134, "type", "button");
					b.AddAttribute(135, "class", "arv-rl");
					b.AddAttribute(136, "title", "Show the detail");
					b.AddAttribute(137, "aria-label", "Show the detail");
					b.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowDetailAsync));
					b.AddMarkupContent(139, "<span aria-hidden=\"true\">‹</span>");
					b.AddMarkupContent(140, "<span class=\"vt\">Detail</span>");
					b.CloseElement();
				}

				b.CloseElement();
			}
		}
		b.CloseElement();
	}

	public async ValueTask DisposeAsync()
	{
		_freshnessSource?.Dispose();

		try
		{
			if (_listDismiss is not null) await _listDismiss.DisposeAsync();
			if (_shellJs is not null) await _shellJs.DisposeAsync();
			if (_chart is not null)
			{
				await _chart.InvokeVoidAsync("dispose");
				await _chart.DisposeAsync();
			}
			if (_js is not null) await _js.DisposeAsync();
		}
		catch (JSDisconnectedException) { }
		catch (JSException) { }
		catch (ObjectDisposedException) { }

		_self?.Dispose();
	}

	protected override async Task OnParametersSetAsync()
	{
        _kinds = Centre.Kinds.ToDictionary(k => k.Id);

        // Everything is re-read when the page's freshness check says so.
        _freshnessSource ??= Freshness?.Register(async () =>
            {
                await ReloadAllAsync();
                await InvokeAsync(StateHasChanged);
            });

        var date = Date.Date;

        // A new worker starts from nothing. The selection, detail, jump list and cached days all
        // belong to the previous worker. The early return skips the version and date checks,
        // because this open already uses the current values.
        if (_workerSeen != WorkerId)
		{
			_workerSeen = WorkerId;
			// The version and date are recorded here so the next parameter pass does not treat
			// them as changes and read everything a second time.
			_versionSeen = Version;
			_dateSeen = date;
			_sel = null;
            _detail = null;
            _focusClient = null;
            _jumpList = null;
            _days.Clear();
			_routes.Clear();
			await OpenOnAsync(date);
			return;
		}

		if (_versionSeen != Version)
		{
			_versionSeen = Version;
			_jumpList = null;
			await ReloadAllAsync();
		}

        // The reviewer's day, not the date the page echoes back after a report.
        // That echo arrives as a parameter like any other, and re-opening the
        // centre on it would blank the timeline on every jump.
        if (_dateSeen != date)
        {
            _dateSeen = date;
            // The page hands back the day this pane just reported. Re-opening on that echo would
            // re-read the whole range after every scroll or jump.
            if (_reported == date) return;
            // The page moved to a day of its own, so the last report no longer stands.
            _reported = null;
            // The timeline only scrolls when the day is both inside the range and already read.
            // Otherwise the range is rebuilt around the new day.
            if (TimelineScroll.Holds(_range, date) && _days.ContainsKey(date))
            {
                _view = date;
                _toDay = date;
            }
            else
                await OpenOnAsync(date);
        }
	}

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The shift-list popover's light-dismiss follows its open state.
        try { await SyncListAsync(); }
        catch (JSDisconnectedException) { }
        catch (JSException) { }

        if (_days.Count == 0 || _failure is not null || _absent) return;

        try
		{
			// The chain's element is a new one - the chart is attached to it again.
			if (_chart is not null && _routeId != _route.Id)
			{
				await _chart.InvokeVoidAsync("dispose");
				await _chart.DisposeAsync();
				_chart = null;
			}

			if (_chart is null)
			{
				_js ??= await Js.InvokeAsync<IJSObjectReference>(
					"import", "./_content/EvtaRel.UI/roster-timeline.js");
				_self ??= DotNetObjectReference.Create(this);
				_chart = await _js.InvokeAsync<IJSObjectReference>("attachChart", _route, _self);
				_routeId = _route.Id;
                // A new chart has no strip yet, so the strip's scroller and lens are handed to it
                // again further down.
                _stripPending = true;
            }

            // The roster strip's scroller and lens are handed to the chart
            // whenever the strip or the chart is new.
            if (_chart is null) return;

            if (_stripPending)
            {
                _stripPending = false;
                if (_strip is not null)
                    await _chart.InvokeVoidAsync("strip", _strip.ScrollElement, _strip.LensElement);
                else
                    await _chart.InvokeVoidAsync("strip", null, null);
            }

            // Before the refresh, or its streams arrive with no scroll to
            // restore and the reading jumps to the top.
            if (_held is not null)
			{
				var held = _held;
				_held = null;
				await _chart.InvokeVoidAsync("restore", held);
			}

			// After the render that drew the route: the bars it scrolls to.
			if (_toDay is { } toDay)
			{
				_toDay = null;
				await _chart.InvokeVoidAsync("toDay", toDay.ToString("yyyy-MM-dd"));
			}

			// Toward a cue the last refresh drew, before its view says.
			if (_reveal is { } reveal)
			{
				_reveal = null;
				_tellView = false;

				await _chart.InvokeVoidAsync("reveal", reveal);
			}

			if (_tellView)
			{
				_tellView = false;
				await _chart.InvokeVoidAsync("view", _view.ToString("yyyy-MM-dd"));
			}

			await _chart.InvokeVoidAsync("refresh");

            // The heading says which shift it now is - and the keyboard is
            // moved to it.
            if (_focusHead && _showDetail && _detail is not null && _detailFor == _sel)
			{
				_focusHead = false;
                // _js is always set here, because _chart only exists after _js was imported above.
                await _js!.InvokeVoidAsync("focusIn", _detailPane, ".arv-dt");
			}
		}
		catch (JSDisconnectedException) { }
		catch (InvalidOperationException) { }
		catch (JSException) { }
	}

    [JSInvokable]
	public Task Viewed(string day)
		=> InvokeAsync(async () =>
		{
			if (!DateTime.TryParseExact(day, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
				System.Globalization.DateTimeStyles.None, out var d)) return;
			// An unchanged day from the chart is ignored, so scrolling within one day does not
			// report to the page again.
			if (d == _view) return;
			_view = d;
			await ReportAsync(d);
			StateHasChanged();
		});

	[JSInvokable]
	public Task Edge(int dir)
		=> InvokeAsync(async () =>
		{
			// A growth already running, or one that failed and is showing its retry, blocks
			// further edge growth. The reviewer has to press Try again first.
			if (_busy || _moreFailure is not null) return;
			await GrowAsync(dir);
		});

	async Task ReportAsync(DateTime d)
	{
		// A day is reported only once in a row. _dateSeen is set before the callback so the page's
		// echo matches and is ignored.
		if (_reported == d) return;
		_reported = d;
		_dateSeen = d;
		await OnDate.InvokeAsync(d);
	}

	/// <summary>
    /// Build the range centred on a day and read it - at open, and again when the
    /// reviewer goes to a day outside the range already read.
    /// </summary>
    async Task OpenOnAsync(DateTime date)
	{
		// The range is rebuilt around the day and every read in it uses replace, so days from the
		// old range are all cleared.
		_range = TimelineScroll.Opening(date);
		_view = date;
		_moreFailure = null;

		if (await ReadAsync(TimelineScroll.Reads(_range.From, _range.To), replace: true))
		{
			// The scroll to the day is only queued once the read succeeded; after a failure the
			// error state shows instead of the chain.
			_toDay = date;
			await LoadJumpsAsync();
		}
	}

    /// <summary>
    /// Everything re-read: the days cached are replaced, the chain is kept, and
    /// the open shift's detail is asked again.
    /// </summary>
    async Task ReloadAllAsync()
	{
		// With nothing cached, a reload is the same as an open. _view is default before the first
		// open, so the page's date is used then.
		if (_days.Count == 0)
		{
			await OpenOnAsync(_view == default ? Date.Date : _view);
			return;
		}

		// The scroll position is captured before the read so the chain can be restored to the same
		// place after the days are replaced.
		_held = await HoldAsync();
		await ReadAsync(TimelineScroll.Reads(_range.From, _range.To), replace: true);
        await LoadJumpsAsync();
        if (_sel is { } all && _showDetail)
            await LoadDetailAsync(all);
    }

    /// <summary>
    /// The range grown toward one end - the days already read are kept where the
    /// grown range still holds them, the rest are dropped.
    /// </summary>
    async Task GrowAsync(int dir)
	{
		var want = TimelineScroll.Grown(_range, dir);
		// Only the days the grown range lacks are fetched. If none are missing, _busy is never set
		// and nothing renders.
		var missing = TimelineScroll.Missing(want, _days.Keys.ToHashSet());

		if (missing.Count == 0) return;

		_moreDir = dir;
		_busy = true;
		try
		{
			_held = await HoldAsync();
			// On failure the range is left as it was, and _moreFailure holds the message for the
			// retry at the end of the chain.
			if (!await ReadAsync(missing, replace: false, more: true)) return;

			_range = want;
			// Days the grown range no longer holds are dropped, so the cache stays within _range.
			foreach (var dropped in _days.Keys.Where(d => !TimelineScroll.Holds(want, d)).ToList())
			{
				_days.Remove(dropped);
				_routes.Remove(dropped);
			}
		}
		finally
		{
			_busy = false;
		}

		StateHasChanged();
	}

	/// The failed growth's second attempt, toward the same end.
	async Task RetryMoreAsync()
	{
		_moreFailure = null;
		await GrowAsync(_moreDir);
	}

	/// <summary>
	/// Reads the named ranges, in parallel, and folds them in. Returns whether
	/// everything arrived; a failure while growing (<c>more</c>) is shown at the
	/// end of the chain rather than over it. A read overtaken by a newer one is
	/// dropped whole.
	/// </summary>
	async Task<bool> ReadAsync(IReadOnlyList<(DateTime From, DateTime To)> reads, bool replace, bool more = false)
	{
		// Each read takes a new sequence number; a response that returns after a newer read has
		// started is dropped whole, so an older range never overwrites a newer one.
		var seq = ++_seq;
		// A growth failure leaves the main error and absent state alone. The chain stays visible
		// with its own message at the end.
		if (!more) { _failure = null; _absent = false; }

		try
		{
			var responses = await Task.WhenAll(
				reads.Select(r => Api.GetApptTimelineAsync(WorkerId, r.From, r.To)));
			// The check comes before anything is cleared, so an overtaken replace leaves the days
			// already shown as they were.
			if (seq != _seq) return false;

			if (replace)
			{
				_days.Clear();
				_routes.Clear();
			}
			foreach (var day in responses.SelectMany(t => t.Days))
				Put(day);
			_freshnessSource?.Loaded();
			return true;
		}
		catch (ApiException x) when (x.StatusCode == HttpStatusCode.NotFound && !more)
        {
			// Nothing for this worker to see.
			if (seq == _seq) _absent = true;
			return false;
		}
		catch (Exception x)
		{
			if (seq != _seq) return false;
			if (more) _moreFailure = "More days did not load. " + x.ToUserMessage();
			else _failure = x.ToUserMessage();
			return false;
		}
	}

	void Put(ApptReviewDayDto day)
	{
		var d = day.Date.Date;

		_days[d] = day;
		// The route is built whenever the day is stored, so _days and _routes always hold the same
		// keys. The render looks up _routes[date] for every day in _days.
		_routes[d] = TimelineRoute.Build(day, Centre.Now, false, true, _kinds, TitleOf);
	}

    /// A day re-read with its neighbours, within the range already read - the
    /// day a decision shows on.
    async Task ReloadAroundAsync(DateTime day)
    {
        // For example, a decision on the 10th re-reads the 9th to the 11th, clamped to the range
        // already read. If clamping leaves nothing, there is no read.
        var from = day.Date.AddDays(-1);
        var to = day.Date.AddDays(1);
        if (from < _range.From) from = _range.From;
        if (to > _range.To) to = _range.To;
        if (to < from) return;

        _held = await HoldAsync();
        await ReadAsync([(from, to)], replace: false);
    }

    async Task<object?> HoldAsync()
    {
        // Before the chart is attached there is nothing to hold. A null hold makes the restore
        // step skip.
        try { return _chart is null ? null! : await _chart.InvokeAsync<object>("hold"); }
        catch (JSDisconnectedException) { return null!; }
        catch (JSException) { return null!; }
    }

    /// <summary>
    /// The shift list a jump walks - the worker's, from <see cref="JumpDaysBack"/>
    /// days back to today.
    /// </summary>
    async Task LoadJumpsAsync()
	{
		try
		{
			var today = Centre.Now.Date;
            // For example, with JumpDaysBack at 28 the window runs from 27 days before today
            // through today, which is 28 days including today.
            _jumpList = await Api.GetReviewListAsync(WorkerId, today.AddDays(-(JumpDaysBack - 1)), today);
		}
		catch (Exception)
		{
			_jumpList = null;
		}
	}

    async Task LoadDetailAsync(string key)
    {
        if (key is null) return;

        // Only the newest detail request can set the detail or its error. If the reviewer picks a
        // shift and then another, the first answer is discarded.
        var seq = ++_detailSeq;
        _detailFailure = null;

        try
        {
            var fresh = await Api.GetApptShiftAsync(key);
            if (seq != _detailSeq) return;

            _detail = fresh;
            _detailFor = key;
        }
        catch (Exception x)
        {
            if (seq == _detailSeq)
                _detailFailure = x.ToUserMessage();
        }
    }

    async Task PickAsync(string key) { _focusClient = null; await SelectAsync(key); }

    /// A shift picked in the roster strip - the chain is brought to it as well.
    async Task StripPickAsync(string key)
    {
        _reveal = key;
        await PickAsync(key);
    }

    async Task PickClientAsync((string Key, int ClientId) pick)
    {
        _focusClient = pick.ClientId;
        await SelectAsync(pick.Key, keepFocus: true);
    }

    async Task SelectAsync(string key, bool keepFocus = false)
    {
        _sel = key;
        if (!keepFocus) _focusClient = null;

        // A shift picked on another day moves the view there and tells the page. _tellView sends
        // that day to the chart after the render.
        if (DayOf(key) is { } d && d != _view)
        {
            _view = d;
            _tellView = true;
            await ReportAsync(d);
        }

        // With the detail pane hidden, a pick opens the page's slider instead.
        if (_showDetail)
            await LoadDetailAsync(key);
        else
            await OpenAsync(key);
    }

    /// The shift opened in the page's slider.
    Task OpenAsync(string key)
        => OnSlide.InvokeAsync(new VisitSlide(
            key, AsClientId: null, VisitStart.None,
            FocusClientId: _sel == key ? _focusClient : null));

    /// The detail asked again for the same shift.
    Task RereadDetailAsync() => LoadDetailAsync(_sel!);

    /// The shift is gone: the selection clears, and its day and the jumps are
    /// re-read.
    async Task DetailGoneAsync()
    {
        // The day is taken before _detail is cleared, because the re-read needs it.
        var day = _detail?.Card.Start.Date;

        _detail = null;
        _detailFor = null;
        _sel = null;
        _focusClient = null;

        if (day is { } d) await ReloadAroundAsync(d);
        await LoadJumpsAsync();
        await OnChanged.InvokeAsync();
    }

    /// The day a shift happens on, for keeping the chain where it is.
    DateTime? DayOf(string key)
		=> _days.Values.SelectMany(d => d.Shifts.Select(s => s.Card)).Concat(_days.Values.SelectMany(d => d.Ghosts)).FirstOrDefault(c => c.Key == key)?.Start.Date
           ?? _jumpList?.Rows.Select(r => r.Shift.Card).FirstOrDefault(c => c.Key == key)?.Start.Date;

	async Task ChangedAsync(ApptShiftDetailDto fresh)
	{
		var day = fresh.Card.Start.Date;

		// A move changed things this chain has already read - the days around
		// only. An answer changed pieces in place; the days around are re-read
		// behind it.
        if (DetailReview.MovesOn(_detail, fresh))
        {
            await ReloadAroundAsync(day);
            await LoadJumpsAsync();

            // The next open lands on the day's next shift to decide at or
            // after this one, wrapping to the first. Failing that, the decided
            // shift stays open.
            var days = _days.GetValueOrDefault(day)?.Shifts ?? [];
            // For example, with shifts to decide at 9:00 and 14:00 and this one deciding at 11:00,
            // the 14:00 shift opens next. If this one were at 15:00, it wraps round to 9:00.
            var next = days.FirstOrDefault(s => s.CanDecide && s.Card.Start >= fresh.Card.Start)
                       ?? days.FirstOrDefault(s => s.CanDecide);
            if (next is not null && next.Card.Key != fresh.Card.Key)
            {
                var open = next.Card.Key;
                await LoadDetailAsync(open);
                // _sel is set after the fetch, so the detail pane keeps showing the decided shift
                // until the next one has loaded.
                _sel = open;
                _focusClient = null;
                // Focus the heading only when the fetch produced a page for it.
                if (_detailFor == open && _detailFailure == null)
                    _focusHead = true;
            }
            else
            {
                // Nothing left to decide on the day: the decided shift stays open.
                _detail = fresh;
                _detailFor = fresh.Card.Key;
                _sel = fresh.Card.Key;
            }
        }
        else
        {
            _detail = fresh;
            _detailFor = fresh.Card.Key;
            _sel = fresh.Card.Key;
            // The answer is shown at once, and the re-read runs without awaiting it. The page is
            // told from there, so the early return skips the OnChanged call below.
            _ = InvokeAsync(() => RereadBehindAsync(day));
            return;
        }

        await OnChanged.InvokeAsync();
	}

    /// The days around an answer and the jumps, re-read without holding the
    /// answer up; the page is told once they are in.
    async Task RereadBehindAsync(DateTime day)
    {
        try
        {
            await ReloadAroundAsync(day);
            await LoadJumpsAsync();
            StateHasChanged();
            await OnChanged.InvokeAsync();
        }
        catch (ObjectDisposedException) { }
        catch (JSDisconnectedException) { }
    }

    // -- the jump ------------------------------------------------------------

    IReadOnlyList<ApptShiftCardDto> Jumps => TimelineScroll.Jumps(_jumpList, variances: false);

    ApptShiftCardDto? Jump(int dir)
    {
        // The selected shift is looked up in the cached days first, then in the jump list, so a
        // jump can start from a shift outside the range already read.
        var at = _sel is { } selected
            ? _days.Values.SelectMany(d => d.Shifts).Select(s => s.Card).FirstOrDefault(c => c.Key == selected)
              ?? _jumpList?.Rows.Select(r => r.Shift.Card).FirstOrDefault(c => c.Key == selected)
            : null;

        // With nothing selected, one tick before the view day is used as the start, so a shift
        // starting at that day's midnight still counts as next.
        return TimelineScroll.Next(Jumps, at?.Start ?? _view.AddTicks(-1), at?.Key, dir);
    }

    Task JumpAsync(int dir) => JumpToAsync(Jump(dir));

    async Task JumpToAsync(ApptShiftCardDto? to)
    {
        if (to is null) return;

        var day = to.Start.Date;
        // A shift outside the days read re-opens the range centred on its day before it is
        // selected.
        if (!_days.ContainsKey(day))
            await OpenOnAsync(day);

        _view = day;
        _sel = to.Key;
        _focusClient = null;
        // Toward the shift once the chain has it drawn.
        _reveal = to.Key;
        // The page is told about the day before the detail loads, so its own date follows the jump
        // straight away.
        await ReportAsync(day);

        if (_showDetail)
            await LoadDetailAsync(to.Key);
        else
            await OpenAsync(to.Key);
    }
    
    // -- zoom ----------------------------------------------------------------
    
    int Zoom => _zoom ?? DayChain.AutoZoom(ViewDay?.Shifts.Count + ViewDay?.Ghosts.Count is { } n ? n : 0);
    
    void ZoomTo(int hours) => _zoom = hours;
    
    // -- panel carets --------------------------------------------------------
    //
    // Hide collapses a pane; the caret beside the closed area is the way back.
    void HideRoster()
    {
        _showRoster = false;
        // The hidden strip's reference is dropped, and the chart is handed nulls on the next
        // render. Showing the strip again hands it the new one.
        _strip = null;
        _stripPending = true;
    }

    void ShowRoster()
    {
        _showRoster = true;
        _stripPending = true;
    }

    void HideDetail() => _showDetail = false;

    async Task ShowDetailAsync()
    {
        _showDetail = true;
        // The selection may have arrived while the detail was closed - then
        // there is nothing loaded, and nothing will ask for it.
        if (_sel is { } sel && _detailFor != sel) await LoadDetailAsync(sel);
    }

    /// <summary>
    /// The jump control, served by the review list already loaded for the jumps.
    /// </summary>
	RenderFragment JumpNav => b =>
	{
		var all = Jumps;
		var prev = Jump(-1);
		var next = Jump(1);
		// -1 means the selected shift is not one awaiting review, and the position is then left
		// out.
		var i = _sel is { } selected
			? all.Select(c => c.Key).ToList().IndexOf(selected)
			: -1;

		b.OpenElement(0, "span");
		b.AddAttribute(1, "class", "rvn");
		b.AddAttribute(2, "role", "group");
		b.AddAttribute(3, "aria-label", "Jump to a " + JumpNoun);

		b.OpenElement(4, "button");
		b.AddAttribute(5, "type", "button");
		b.AddAttribute(6, "class", "rvn-e");
		b.AddAttribute(7, "disabled", all.Count == 0);
		b.AddAttribute(8, "title", "The earliest " + JumpNoun);
		b.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(
			this, () => JumpToAsync(all.FirstOrDefault())));
		b.AddContent(10, "Earliest");
		b.CloseElement();

		b.AddMarkupContent(11, "\n            ");

		b.OpenElement(12, "button");
		b.AddAttribute(13, "type", "button");
		b.AddAttribute(14, "class", "rvn-a");
		b.AddAttribute(15, "aria-label", "Previous " + JumpNoun + SaidOf(prev));
		b.AddAttribute(16, "title", "Previous " + JumpNoun);
		b.AddAttribute(17, "disabled", prev is null);
		b.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => JumpAsync(-1)));
		b.AddMarkupContent(19, "‹");
		b.CloseElement();

		b.AddMarkupContent(20, "\n            ");

		b.OpenElement(21, "button");
		b.AddAttribute(22, "type", "button");
		b.AddAttribute(23, "class", "rvn-c");
        b.AddAttribute(24, "aria-haspopup", "dialog");
        b.AddAttribute(25, "aria-expanded", _listOpen ? "true" : "false");
        b.AddAttribute(26, "disabled", all.Count == 0);
        b.AddAttribute(27, "aria-label", "Shifts awaiting review, " + all.Count + (i >= 0 ? ", this is " + (i + 1) + " of " + all.Count : ""));
        b.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
            () => _listOpen = !_listOpen));
        b.AddElementReferenceCapture(29, __value => _listTrigger = __value);

        b.OpenElement(30, "b");
		b.AddMarkupContent(31, "Awaiting review · ");
		b.AddContent(32, all.Count);
		b.CloseElement();

        if (i >= 0)
		{
			b.OpenElement(33, "i");
			b.AddContent(34, i + 1);
			b.AddContent(35, " of ");
			b.AddContent(36, all.Count);
			b.CloseElement();
		}

        b.AddMarkupContent(37, "<span class=\"chev\" aria-hidden=\"true\">▾</span>");
        b.CloseElement();

        b.AddMarkupContent(38, "\n            ");

		b.OpenElement(39, "button");
		b.AddAttribute(40, "type", "button");
		b.AddAttribute(41, "class", "rvn-a");
		b.AddAttribute(42, "aria-label", "Next " + JumpNoun + SaidOf(next));
		b.AddAttribute(43, "title", "Next " + JumpNoun);
		b.AddAttribute(44, "disabled", next is null);
		b.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => JumpAsync(1)));
		b.AddMarkupContent(46, "›");
		b.CloseElement();

		b.AddMarkupContent(47, "\n            ");

		b.OpenElement(48, "button");
		b.AddAttribute(49, "type", "button");
		b.AddAttribute(50, "class", "rvn-e");
		b.AddAttribute(51, "disabled", all.Count == 0);
		b.AddAttribute(52, "title", "The latest " + JumpNoun);
		b.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(
			this, () => JumpToAsync(all.LastOrDefault())));
		b.AddContent(54, "Latest");
		b.CloseElement();

        if (_listOpen)
        {
            // The shifts awaiting review, across all their days - off the
            // _jumpList the jump control already serves. aria-current is the
            // selected one, wherever it sits.
            b.OpenElement(55, "div");
            b.AddAttribute(56, "class", "rvn-pop");
            b.AddAttribute(57, "role", "dialog");
            b.AddAttribute(58, "aria-label", "Shifts awaiting review");
            b.AddElementReferenceCapture(59, __value => _listMenu = __value);
            foreach (var row in ToCheckRows)
            {
                var card = row.Shift.Card;
                b.OpenElement(60, "button");
                b.AddAttribute(61, "type", "button");
                b.AddAttribute(62, "aria-current", card.Key == _sel ? "true" : null);
                b.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickFromListAsync(card)));
                b.OpenElement(64, "span"); b.AddAttribute(65, "class", "w"); b.AddContent(66, card.Start.ToString("ddd d MMM", Raldalio.Client.Appointments.RosterView.En)); b.CloseElement();
                b.OpenElement(67, "span"); b.AddAttribute(68, "class", "t"); b.AddContent(69, TitleOf(card)); b.CloseElement();
                b.AddMarkupContent(70, "\n                            ");
                b.OpenElement(71, "span"); b.AddAttribute(72, "class", "s"); b.AddContent(73, Raldalio.Client.Appointments.RosterView.Span(card.Start, card.End)); b.CloseElement();
                b.OpenElement(74, "span"); b.AddAttribute(75, "class", "x"); b.AddContent(76, row.Type ?? ""); b.CloseElement();
                b.CloseElement();
            }
            // all.Count is checked, not the rows, so the empty note follows the jump list the
            // buttons use.
            if (all.Count == 0)
                b.AddMarkupContent(77, "<span class=\"rvn-none\">Nothing awaits review.</span>");
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>The list's rows still to check, in time order.</summary>
    IEnumerable<ApptReviewRowDto> ToCheckRows
        => (_jumpList?.Rows ?? [])
            .Where(Raldalio.Client.Appointments.ReviewList.ToCheck)
            .OrderBy(r => r.Shift.Card.Start)
            .ThenBy(r => r.Shift.Card.Key, StringComparer.Ordinal);

    static string SaidOf(ApptShiftCardDto? c)
        => c is null ? "" : ", " + c.Start.ToString("ddd d MMM", Raldalio.Client.Appointments.RosterView.En) + " " + Raldalio.Client.Appointments.RosterView.Span(c.Start, c.End);

    async Task PickFromListAsync(ApptShiftCardDto c)
    {
        _listOpen = false;
        await JumpToAsync(c);
    }

    /// <summary>Light dismiss and keyboard for the open popover - outside click closes, Escape closes and returns focus to the trigger, focus moves into the menu, resize re-flips (shared module).</summary>
    async Task SyncListAsync()
    {
        // Focus moves into the menu only on the render where it changes from closed to open, not
        // on every render while it stays open.
        var opened = _listOpen && !_listWasOpen;
        _listWasOpen = _listOpen;
        _listDismiss ??= new ShellPopover(Js, () => { _listOpen = false; StateHasChanged(); return Task.CompletedTask; }, InvokeAsync);
        await _listDismiss.SyncAsync(_listOpen, _listMenu, _listTrigger);
        if (!opened) return;
        _shellJs ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/roster-shell.js");
        await _shellJs.InvokeVoidAsync("focusIn", _listMenu);
    }
    string TitleOf(ApptShiftCardDto c) => Raldalio.Client.Appointments.ReviewList.Title(c, _kinds.GetValueOrDefault(c.KindId)?.Name);

#region Nav

    /// The roster's visits, passed through to the roster strip.
    [Parameter] public IReadOnlyList<LayoutVisit> RosterVisits { get; set; } = [];

#endregion
}

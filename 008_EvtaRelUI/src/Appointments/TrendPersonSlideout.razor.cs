/*
 * Shows one staff member's variance trends inside a drawer, with the render tree built by hand in
 * C# rather than in Razor markup. The parent supplies Row and Read. OnParametersSetAsync turns the
 * person and the date range into a key and calls LoadAsync only when that key changes. LoadAsync
 * fetches the person's detail through the API client and drops any answer that arrives after the
 * key has moved on. Until that detail arrives, Body shows the tiles, which come from Row alone,
 * followed by a loading or error state; after it arrives, it shows the chart and the lists.
 * Clicking a tile sets _measure, which Chart reads on the next render, and the freshness tracker
 * can call ReloadAsync to fetch the same person again.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using static Raldalio.Core.Roster.TrendRules;

namespace EvtaRel.UI.Appointments;

/// <summary>
/// One person's variance trends in a drawer: a tile for each measure, the chart by week, when it
/// happens, by client, what their clients said and their flagged shifts, each shift opening into the shift itself.
/// </summary>
public class TrendPersonSlideout : ComponentBase, IDisposable
{
    /// <summary>
    /// Day and month names in the chart labels and the shift lists are formatted with this culture,
    /// so they come out the same whatever culture the app runs under.
    /// </summary>
    private static readonly System.Globalization.CultureInfo Nz =
        System.Globalization.CultureInfo.GetCultureInfo("en-NZ");

    /// <summary>The row the click came from: who they are and the standing shown.</summary>
    [Parameter] public ApptTrendStaffDto? Row { get; set; }
    /// <summary>The whole page's read, which carries the range, the weeks and the limits actually used.</summary>
    [Parameter] public ApptTrendsDto? Read { get; set; }

    /// <summary>
    /// Passed straight to the drawer's own close parameter.
    /// </summary>
    [Parameter] public EventCallback OnClose { get; set; }
    /// <summary>The key of a shift, for the parent to open the shift window.</summary>
    [Parameter] public EventCallback<string> OnShift { get; set; }
    /// <summary>A staff member whose roster is to be opened, with the end of the range read here.</summary>
    [Parameter] public EventCallback<(int Person, DateTime? On)> OnRoster { get; set; }

    /// <summary>Tells this drawer when what it shows may be stale, so that it reads again.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Created on the first load and kept for the component's lifetime; it stays null when no
    /// tracker cascades in.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Null both while a fetch is under way and after one has failed; _failure tells the two apart.
    /// </summary>
    private ApptTrendPersonDto? _person;
    /// <summary>
    /// When set, its message replaces every section below the tiles.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Shown as the drawer's notice after a copy attempt, and cleared on each load.
    /// </summary>
    private string? _copied;

    /// <summary>What has been asked for, so a redraw for the same person and range is not fetched again.</summary>
    private string _readKey = "";

    /// <summary>
    /// The measure the week chart plots. It is reset whenever the person or range changes and set
    /// by clicking a tile.
    /// </summary>
    private Measure _measure = Measure.Times;

    /// <summary>
    /// Null while either parameter is missing; otherwise the range is phrased against today's date,
    /// followed by the row's own line.
    /// </summary>
    private string? SubLine
    {
        get
        {
            var row = Row;
            var read = Read;
            if (row is null || read is null)
            {
                return null;
            }

            return TrendWords.Dates(read.From, read.To, NzClock.Today) + " · " + TrendWords.Line(row);
        }
    }

    /// <summary>
    /// Tiles are judged with the limits carried in the page's read, so the drawer marks the same
    /// things the list page marks.
    /// </summary>
    private static Limits Limits(ApptTrendsDto r) => new(r.Times, r.Percent, r.MinShifts, r.CountFar);

    /// <summary>The measures shown as tiles: client ratings only when they were read, far shifts only when they count.</summary>
    private static IEnumerable<Measure> Measures(ApptTrendsDto read)
    {
        // Keeps the order of TrendRules.Shown, drops the client-rating measure unless ratings were
        // read, and appends far shifts last only when they count.
        var ways = TrendRules.Shown.Where(m => m != Measure.ClientTrend || read.ClientSaid);
        return ways.Concat(read.CountFar ? new[] { Measure.FarShifts } : Array.Empty<Measure>());
    }

    /// <summary>
    /// Releases the freshness registration if one was made.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// The drawer is open exactly when Row is set, so the parent closes it by clearing Row. The
    /// sequence numbers are fixed literals, as Blazor's diffing needs them to stay the same from
    /// one render to the next.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<DsDrawer>(0);
        builder.AddComponentParameter(1, "Open", Row is not null);
        builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(3, "Kicker", "Trends");
        builder.AddComponentParameter(4, "Title", Row?.Name ?? "");
        builder.AddComponentParameter(5, "Subtitle", SubLine);
        builder.AddComponentParameter(6, "ShowClose", true);
        builder.AddComponentParameter(7, "Wide", 1);
        builder.AddComponentParameter(8, "CloseLabel", "Close");
        builder.AddComponentParameter(9, "Notice", _copied);
        // Reads Row at the moment the fragment renders and draws nothing without it.
        builder.AddAttribute(10, "HeadActions", (RenderFragment)(head =>
        {
            var row = Row;
            if (row is null)
            {
                return;
            }

            head.OpenComponent<DsChip>(11);
            head.AddComponentParameter(12, "Label", TrendWords.Standing(row.Standing));
            head.AddComponentParameter(13, "Tone", TrendWords.Tone(row.Standing));
            head.CloseComponent();
        }));
        builder.AddAttribute(14, "FootLeft", (RenderFragment)(foot =>
        {
            var row = Row;
            if (row is null)
            {
                return;
            }

            foot.OpenElement(15, "button");
            foot.AddAttribute(16, "type", "button");
            foot.AddAttribute(17, "class", "pctl");
            // Because the callback is created with this component as receiver, the component
            // re-renders after CopyAsync finishes, and that render shows the _copied notice.
            foot.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyAsync));
            foot.AddContent(19, "Copy for a staff review");
            foot.CloseElement();
            foot.AddMarkupContent(20, " ");
            foot.OpenElement(21, "button");
            foot.AddAttribute(22, "type", "button");
            foot.AddAttribute(23, "class", "dlink");
            foot.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => OnRoster.InvokeAsync((row.PersonId, Read?.To))));
            foot.AddContent(25, "Open their roster");
            foot.CloseElement();
        }));
        // Body is handed to the drawer as its content, so it renders inside the drawer's frame.
        builder.AddAttribute(26, "ChildContent", (RenderFragment)Body);
        builder.CloseComponent();
    }

    /// <summary>
    /// The tiles need only Row and Read, so they draw even while the detail is loading or has
    /// failed. After them comes the error, the loading state or the sections, in that order of
    /// precedence.
    /// </summary>
    private void Body(RenderTreeBuilder body)
    {
        var row = Row;
        var read = Read;
        if (row is null || read is null)
        {
            return;
        }

        body.OpenElement(27, "div");
        body.AddAttribute(28, "class", "trn-tiles");
        body.OpenElement(29, "div");
        body.AddAttribute(30, "class", "trn-tile");
        // The shift count tile is a plain div, not a button, so it cannot be chosen for the chart.
        body.AddMarkupContent(31, "<span class=\"trn-tile-l\">Shifts</span>");
        body.OpenElement(32, "b");
        body.AddAttribute(33, "class", "trn-tile-n");
        body.AddContent(34, row.Shifts);
        body.CloseElement();
        body.AddMarkupContent(35, "<span class=\"trn-tile-s\">in the period</span>");
        body.CloseElement();

        foreach (var m in Measures(read))
        {
            var (count, of) = TrendWords.Of(row, m);
            // A tile is marked only when the person has enough shifts to be judged, the measure
            // counts under the limits in use, and the count is over those limits.
            var over = row.Standing != Standing.TooFew
                       && TrendRules.Counts(m, Limits(read))
                       && TrendRules.Over(count, of, Limits(read));

            body.OpenElement(36, "button");
            body.AddAttribute(37, "type", "button");
            body.AddAttribute(38, "class", "trn-tile");
            // A null attribute value is left out of the markup, so data-over appears only on tiles
            // that are over.
            body.AddAttribute(39, "data-over", over ? "1" : null);
            body.AddAttribute(40, "aria-pressed", m == _measure ? "true" : "false");
            body.AddAttribute(41, "title", "Show on the chart");
            // Only the chart changes. The read key stays the same, so no fetch follows, and the
            // re-render after the click redraws the chart for this measure.
            body.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _measure = m; }));
            // The client-rating tile cannot be chosen, and OnParametersSetAsync never picks that
            // measure either, so the chart never plots it. A false value omits the attribute.
            body.AddAttribute(43, "disabled", m == Measure.ClientTrend);
            body.OpenElement(44, "span");
            body.AddAttribute(45, "class", "trn-tile-l");
            body.AddContent(46, TrendRules.Words(m));
            body.CloseElement();
            body.AddMarkupContent(47, " ");
            body.OpenElement(48, "b");
            body.AddAttribute(49, "class", "trn-tile-n");
            body.AddContent(50, count);
            body.CloseElement();
            body.AddMarkupContent(51, " ");
            body.OpenElement(52, "span");
            body.AddAttribute(53, "class", "trn-tile-s");
            // Client ratings are counted against the number rated; every other measure is shown as
            // a share of shifts.
            body.AddContent(54, m == Measure.ClientTrend
                ? $"low of {of} rated"
                : $"{TrendRules.Percent(count, of)}% of shifts");
            body.CloseElement();
            body.CloseElement();
        }

        body.CloseElement();

        // A failure ends the body here, so no section renders with partial data.
        if (_failure is not null)
        {
            body.OpenComponent<DsStateInlineError>(55);
            body.AddComponentParameter(56, "Title", "Their trends did not load");
            body.AddComponentParameter(57, "Message", _failure);
            body.CloseComponent();
            return;
        }

        var person = _person;
        // No failure and no person means the fetch is still running.
        if (person is null)
        {
            body.OpenComponent<DsStateLoading>(58);
            body.AddComponentParameter(59, "Label", "Reading their shifts");
            body.CloseComponent();
            return;
        }

        body.OpenElement(60, "section");
        body.AddAttribute(61, "class", "trn-sec");
        body.AddAttribute(62, "aria-label", "Week by week");
        body.OpenComponent<DsCardHead>(63);
        body.AddComponentParameter(64, "Title", "Week by week");
        body.AddComponentParameter(65, "Level", 3);
        body.AddComponentParameter(66, "Hint",
            TrendRules.Words(_measure) + " as a share of their shifts each week, against everyone on the list");
        body.CloseComponent();
        body.AddMarkupContent(67, " ");
        // The chart reads _measure when it renders, so a tile click redraws it without a new
        // fetch.
        body.AddContent(68, Chart(person, read));
        body.CloseElement();

        // The day and time table appears only when there is something to place in it; the flagged
        // list below renders either way.
        if (person.Flagged.Count > 0)
        {
            body.OpenElement(69, "section");
            body.AddAttribute(70, "class", "trn-sec");
            body.AddAttribute(71, "aria-label", "When it happens");
            body.OpenComponent<DsCardHead>(72);
            body.AddComponentParameter(73, "Title", "When it happens");
            body.AddComponentParameter(74, "Level", 3);
            body.AddComponentParameter(75, "Hint", "Flagged shifts by the day and the time they started");
            body.CloseComponent();
            body.AddMarkupContent(76, " ");
            body.AddContent(77, When(person));
            body.CloseElement();
        }

        if (person.Clients.Count > 0)
        {
            body.OpenElement(78, "section");
            body.AddAttribute(79, "class", "trn-sec");
            body.AddAttribute(80, "aria-label", "By client");
            body.OpenComponent<DsCardHead>(81);
            body.AddComponentParameter(82, "Title", "By client");
            body.AddComponentParameter(83, "Level", 3);
            body.AddComponentParameter(84, "Count", (int?)person.Clients.Count);
            body.CloseComponent();
            body.AddMarkupContent(85, " ");
            body.OpenElement(86, "ul");
            body.AddAttribute(87, "class", "trn-rows");
            foreach (var client in person.Clients)
            {
                var flagged = client.Flagged;
                body.OpenElement(88, "li");
                body.AddAttribute(89, "class", "trn-row");
                body.OpenElement(90, "span");
                body.AddAttribute(91, "class", "trn-row-t");
                body.AddContent(92, client.Name);
                body.CloseElement();
                body.AddMarkupContent(93, " ");
                body.OpenElement(94, "span");
                body.AddAttribute(95, "class", "trn-row-s");
                body.AddContent(96, TrendWords.Shifts(client.Shifts));
                body.CloseElement();
                body.AddMarkupContent(97, " ");
                body.OpenElement(98, "span");
                body.AddAttribute(99, "class", "trn-row-v");
                // Unlike the tiles, a client row is marked when its share is at or above the
                // read's percent. For example, if Percent gives 30 and read.Percent is 30, the row
                // is marked.
                body.AddAttribute(100, "data-over",
                    flagged > 0 && TrendRules.Percent(flagged, client.Shifts) >= read.Percent ? "1" : null);
                // A client with no flagged shifts gets words instead of a zero percentage.
                body.AddContent(101, flagged == 0
                    ? "Nothing flagged"
                    : $"{flagged} flagged · {TrendRules.Percent(flagged, client.Shifts)}%");
                body.CloseElement();
                body.CloseElement();
            }

            body.CloseElement();
            body.CloseElement();
        }

        // Shown only when ratings were read for this person and at least one was given.
        if (person.ClientSaid && person.Said.Count > 0)
        {
            body.OpenElement(102, "section");
            body.AddAttribute(103, "class", "trn-sec");
            body.AddAttribute(104, "aria-label", "What clients said");
            body.OpenComponent<DsCardHead>(105);
            body.AddComponentParameter(106, "Title", "What clients said");
            body.AddComponentParameter(107, "Level", 3);
            body.AddComponentParameter(108, "Count", (int?)person.Said.Count);
            body.AddComponentParameter(109, "Hint", "Only managers read these; the staff member never does");
            body.CloseComponent();
            body.AddMarkupContent(110, " ");
            body.OpenElement(111, "ul");
            body.AddAttribute(112, "class", "trn-rows");
            foreach (var said in person.Said)
            {
                body.OpenElement(113, "li");
                body.AddAttribute(114, "class", "trn-row");
                body.OpenElement(115, "button");
                body.AddAttribute(116, "type", "button");
                body.AddAttribute(117, "class", "dlink trn-row-t");
                body.AddAttribute(118, "title", "Open the shift");
                body.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => OnShift.InvokeAsync(said.ShiftKey)));
                body.AddContent(120, said.At.ToString("ddd d MMM", Nz));
                body.CloseElement();
                body.AddMarkupContent(121, " ");
                body.OpenElement(122, "span");
                body.AddAttribute(123, "class", "trn-row-s");
                body.AddContent(124, said.ClientName);
                // The comment and its colon are added only when the comment has visible text.
                body.AddContent(125, string.IsNullOrWhiteSpace(said.Comment) ? "" : ": " + said.Comment);
                body.CloseElement();
                body.AddMarkupContent(126, " ");
                body.OpenComponent<DsChip>(127);
                body.AddComponentParameter(128, "Label", TrendWords.Rating(said));
                // Low ratings are toned as bad and every other rating as neutral.
                body.AddComponentParameter(129, "Tone", TrendWords.Low(said) ? "bad" : "neutral");
                body.CloseComponent();
                body.CloseElement();
            }

            body.CloseElement();
            body.CloseElement();
        }

        body.OpenElement(130, "section");
        body.AddAttribute(131, "class", "trn-sec");
        body.AddAttribute(132, "aria-label", "Flagged shifts");
        body.OpenComponent<DsCardHead>(133);
        body.AddComponentParameter(134, "Title", "Flagged shifts");
        body.AddComponentParameter(135, "Level", 3);
        body.AddComponentParameter(136, "Count", (int?)person.Flagged.Count);
        body.AddComponentParameter(137, "Hint", "As Variance review flagged them, newest first");
        body.CloseComponent();
        // This section always renders, and it falls back to a note when the list is empty.
        if (person.Flagged.Count == 0)
        {
            body.AddMarkupContent(138, "<p class=\"dnote\">Nothing flagged in this period.</p>");
        }
        else
        {
            body.OpenElement(139, "ul");
            body.AddAttribute(140, "class", "trn-rows");
            foreach (var shift in person.Flagged)
            {
                body.OpenElement(141, "li");
                body.AddAttribute(142, "class", "trn-row");
                body.OpenElement(143, "button");
                body.AddAttribute(144, "type", "button");
                body.AddAttribute(145, "class", "dlink trn-row-t");
                body.AddAttribute(146, "title", "Open the shift");
                body.AddAttribute(147, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => OnShift.InvokeAsync(shift.Key)));
                body.AddContent(148, shift.Start.ToString("ddd d MMM", Nz));
                body.AddMarkupContent(149, " · ");
                body.AddContent(150, RosterView.Clock(shift.Start));
                body.AddMarkupContent(151, "–");
                body.AddContent(152, RosterView.Clock(shift.End));
                body.CloseElement();
                body.AddMarkupContent(153, " ");
                body.OpenElement(154, "span");
                body.AddAttribute(155, "class", "trn-row-s");
                // The clients text and its separator appear only when the text is not empty.
                body.AddContent(156, shift.Clients.Length > 0 ? shift.Clients + " · " : "");
                body.AddContent(157, string.Join(", ", shift.Words));
                body.CloseElement();
                body.AddMarkupContent(158, " ");
                body.OpenComponent<DsChip>(159);
                // Shifts still waiting for a decision are toned as a warning; decided ones are
                // muted.
                body.AddComponentParameter(160, "Label", shift.Waiting ? "Waiting" : "Decided");
                body.AddComponentParameter(161, "Tone", shift.Waiting ? "warn" : "muted");
                body.CloseComponent();
                body.CloseElement();
            }

            body.CloseElement();
        }

        body.CloseElement();
    }

    /// <summary>
    /// Runs on every parameter set, but it fetches only when the person or range has changed.
    /// Redraws for the same pair keep the loaded detail and the chosen measure.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        var row = Row;
        var read = Read;
        if (row is null || read is null)
        {
            // Clearing the key while the drawer is closed means that reopening it, even for the
            // same person and range, fetches again.
            _readKey = "";
            _person = null;
            return;
        }

        // The key is the person id, then From and To as yyyyMMdd, joined by colons. Times of day
        // are ignored, so two reads that differ only in time share a key.
        var key = $"{row.PersonId}:{read.From:yyyyMMdd}:{read.To:yyyyMMdd}";
        if (key == _readKey)
        {
            return;
        }

        _readKey = key;
        // Starts on the row's main measure unless that is client ratings, which cannot be charted;
        // otherwise it starts on times.
        _measure = row.Main is { } main && main != Measure.ClientTrend ? main : Measure.Times;
        // While this await is pending, Blazor renders once and shows the loading state, then
        // renders again when it completes.
        await LoadAsync(row, read);
    }

    private async Task LoadAsync(ApptTrendStaffDto row, ApptTrendsDto read)
    {
        // The ??= keeps the registration to one. With no tracker it stays null, and later loads
        // try again.
        _freshnessSource ??= Freshness?.Register(ReloadAsync);
        // Clearing first means the previous person's detail, error or copy notice never shows
        // under a new row.
        _person = null;
        _failure = null;
        _copied = null;
        // Captured before the await so that an answer can be checked against the key current when
        // it comes back.
        var key = _readKey;

        try
        {
            var person = await Api.GetTrendPersonAsync(row.PersonId, read.From, read.To);
            // An answer for a person or range no longer asked for is dropped.
            if (key != _readKey)
            {
                return;
            }

            _person = person;
            // A null answer is taken to mean that the person is no longer in the caller's reviews.
            if (_person is null)
            {
                _failure = "They are not someone you review any more.";
            }
            else
            {
                // The tracker is told the data is fresh only after a successful read.
                _freshnessSource?.Loaded();
            }
        }
        catch (Exception e)
        {
            // A failure from a request that has since been superseded is ignored, just like a
            // stale answer.
            if (key == _readKey)
            {
                _failure = e.Message;
            }
        }
    }

    /// <summary>
    /// The tracker calls this from outside Blazor's event handling, so nothing else would trigger a
    /// render. InvokeAsync runs StateHasChanged on the renderer's context, and it does so even when
    /// there was nothing to reload.
    /// </summary>
    private async Task ReloadAsync()
    {
        var row = Row;
        if (row is not null)
        {
            var read = Read;
            if (read is not null)
            {
                await LoadAsync(row, read);
            }
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The summary is built from the row, the read and whatever detail has loaded, which may still
    /// be null.
    /// </summary>
    private async Task CopyAsync()
    {
        var row = Row;
        var read = Read;
        if (row is null || read is null)
        {
            return;
        }

        try
        {
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", TrendWords.Summary(row, read, _person));
            _copied = "Copied. Paste it into their staff review.";
        }
        catch (JSException)
        {
            _copied = "The summary could not be copied here.";
        }
    }

    /// <summary>
    /// Reads _measure and Row while rendering. The team's weeks are matched to the person's weeks
    /// by start date, and ToDictionary throws if two team weeks start on the same date.
    /// </summary>
    private RenderFragment Chart(ApptTrendPersonDto p, ApptTrendsDto read) => __builder =>
    {
        var weeks = p.Weeks;
        var team = read.Team.ToDictionary(w => w.From.Date);

        var points = weeks.Select(w => w.From.ToString("d MMM", Nz)).ToList();
        var names = weeks.Select(w => "Week of " + w.From.ToString("d MMMM", Nz)).ToList();

        var series = new List<DsChartSeries>
        {
            new("them", Row?.Name ?? "Them", "brand", weeks.Select(w => Pct(TrendWords.Of(w, _measure), w.Shifts)).ToList()),
            new("list", "Everyone on the list", "neutral",
                weeks.Select(w => team.TryGetValue(w.From.Date, out var t) ? Pct(TrendWords.Of(t, _measure), t.Shifts) : null)
                    .ToList())
                { Faint = true },
        };

        // Draws its own legend from the series and turns off the chart's built-in one below.
        __builder.OpenElement(162, "ul");
        __builder.AddAttribute(163, "class", "dsc-legend trn-keys");
        __builder.AddAttribute(164, "aria-label", "Lines on the chart");
        foreach (var s in series)
        {
            __builder.OpenElement(165, "li");
            __builder.AddAttribute(166, "class", "dsc-lk");
            __builder.OpenElement(167, "i");
            __builder.AddAttribute(168, "class", "dsc-lsw");
            __builder.AddAttribute(169, "data-tone", s.Tone);
            __builder.AddAttribute(170, "data-faint", s.Faint ? "1" : null);
            __builder.AddAttribute(171, "aria-hidden", "true");
            __builder.CloseElement();
            __builder.AddContent(172, s.Label);
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.AddMarkupContent(173, " ");
        __builder.OpenComponent<DsChartLines>(174);
        __builder.AddComponentParameter(175, "Points", (IReadOnlyList<string>)points);
        __builder.AddComponentParameter(176, "PointNames", (IReadOnlyList<string>)names);
        __builder.AddComponentParameter(177, "Series", (IReadOnlyList<DsChartSeries>)series);
        __builder.AddComponentParameter(178, "Label", TrendRules.Words(_measure) + " week by week");
        // Values are shown as whole percentages; for example, 33.3 shows as 33%.
        __builder.AddComponentParameter(179, "Format", (Func<double, string>)(v => $"{v:0}%"));
        __builder.AddComponentParameter(180, "Height", 150);
        __builder.AddComponentParameter(181, "Legend", false);
        __builder.CloseComponent();
    };

    /// <summary>Flagged shifts by the weekday they start and the time band, as a little table read at a glance.</summary>
    private static RenderFragment When(ApptTrendPersonDto p) => __builder =>
    {
        // Columns run Monday to Sunday, unlike DayOfWeek, whose numbering starts at Sunday.
        var days = new[]
        {
            DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday,
            DayOfWeek.Friday, DayOfWeek.Saturday, DayOfWeek.Sunday,
        };
        // Cells are keyed by weekday and band index. The table looks up each index from 0 to
        // Bands.Count minus one, so a shift whose band falls outside that range is counted here
        // but never shown.
        var counts = p.Flagged
            .GroupBy(f => (f.Start.DayOfWeek, TrendRules.BandOf(f.Start)))
            .ToDictionary(g => g.Key, g => g.Count());
        // The largest cell count, used only to grade the shading. It defaults to 1 when there is
        // nothing to count.
        var most = counts.Count == 0 ? 1 : counts.Values.Max();

        __builder.OpenElement(182, "table");
        __builder.AddAttribute(183, "class", "trn-when");
        __builder.OpenElement(184, "thead");
        __builder.OpenElement(185, "tr");
        __builder.AddMarkupContent(186, "<td></td>");
        foreach (var day in days)
        {
            __builder.OpenElement(187, "th");
            __builder.AddAttribute(188, "scope", "col");
            // The header is the first three letters of the English enum name, whatever the
            // culture.
            __builder.AddContent(189, day.ToString().Substring(0, 3));
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(190, " ");
        __builder.OpenElement(191, "tbody");
        for (var band = 0; band < TrendRules.Bands.Count; band++)
        {
            __builder.OpenElement(192, "tr");
            __builder.OpenElement(193, "th");
            __builder.AddAttribute(194, "scope", "row");
            __builder.AddContent(195, TrendRules.Bands[band]);
            __builder.CloseElement();
            foreach (var day in days)
            {
                var n = counts.GetValueOrDefault((day, band));
                __builder.OpenElement(196, "td");
                // Shading uses integer thirds of the busiest cell. With most at 6, a cell of 5
                // gives 15 > 12 and level 3, a cell of 3 gives 9 > 6 and level 2, a cell of 2
                // gives 6, not above 6, and level 1, and an empty cell gives level 0.
                __builder.AddAttribute(197, "data-n", n == 0 ? "0" : n * 3 > most * 2 ? "3" : n * 3 > most ? "2" : "1");
                __builder.AddContent(198, n == 0 ? "" : n.ToString());
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// For example, 3 of 12 gives 25. A week with no shifts gives null rather than dividing by
    /// zero.
    /// </summary>
    internal static double? Pct(int count, int of) => of != 0 ? 100d * count / of : null;
}

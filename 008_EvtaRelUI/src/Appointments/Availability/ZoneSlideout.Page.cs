/*
 * Renders the side pane for one availability zone of a person, or the form for a new zone, from a
 * ZoneSlide request. When the Request parameter changes, OnParametersSetAsync clears the old state
 * and ReloadAsync reads the person's availability and then, for a weekly block, the visits booked
 * on its day; a shared sequence counter drops replies from reads that a newer read has replaced.
 * Find maps the request's key to a weekly block, day block, away or leave, and its result drives
 * the header, hold notice, facts, visit rows and footer buttons. Every footer action goes through
 * WriteAsync, which allows one write at a time, shows any problem and then either closes the pane
 * or reloads it. A freshness registration and a script helper attached after the first render are
 * released on dispose.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Sections;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Net;

namespace EvtaRel.UI.Appointments.Availability;

/// <summary>The side pane for one availability zone, or the form for a new one.</summary>
public class ZoneSlideout : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Null means the pane is closed; a change in this value, compared with == against the last one
    /// seen, is what starts a reload.
    /// </summary>
    [Parameter] public ZoneSlide? Request { get; set; }

    [Parameter, EditorRequired] public ApptCentreDto Centre { get; set; } = default!;

    [Parameter] public EventCallback OnClose { get; set; }

    [Parameter] public EventCallback OnChanged { get; set; }

    [Parameter] public EventCallback<RosterSlide> OnSlide { get; set; }

    /// <summary>
    /// Supplied by an ancestor; the pane registers with it only once a request is open, and may
    /// work without it.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Exists only while a request is open: created on the first open request, disposed when
    /// Request turns null or the component is disposed.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>
    /// Both objects serve only as section identities shared with the form component, so the form's
    /// own header and footer render into this pane's SectionOutlets.
    /// </summary>
    private readonly object _footSection = new();
    private readonly object _headSection = new();
    /// <summary>
    /// The last Request acted on, so parameter sets that leave the request unchanged do not reload.
    /// </summary>
    private ZoneSlide? _request;
    /// <summary>
    /// Null while loading, after a failed load, or when the person is not shown to the viewer.
    /// </summary>
    private ApptAvailabilityDto? _availability;
    /// <summary>
    /// Visits booked over the weekly block's day; null when no check applies, the check reported a
    /// problem, or it threw.
    /// </summary>
    private List<ApptZoneVisitDto>? _dayRows;
    /// <summary>
    /// Set when the availability read answers 404, which the pane shows as not shown rather than as
    /// a failure.
    /// </summary>
    private bool _notShown;
    /// <summary>
    /// True while a write runs; it blocks a second write and disables every action button.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// _failure holds the load error message; _problem holds the last write's message and is shown
    /// in the footer instead.
    /// </summary>
    private string? _failure;
    private string? _problem;
    /// <summary>
    /// Incremented by each ReadAsync; a reply is used only if the counter still has the value taken
    /// when that read began.
    /// </summary>
    private int _loadSeq;
    private ElementReference _panel;
    /// <summary>
    /// Remembers whether the pane was open at the last render, so focus moves only when it opens.
    /// </summary>
    private bool _wasOpen;
    /// <summary>
    /// Makes the script helper attach only once, after the first render.
    /// </summary>
    private bool _attached;
    private AvailabilityScript? _script;

    private bool IsOpen => Request is not null;

    /// <summary>
    /// Taken from the centre's clock, not the browser's, so "today" matches the centre's own day.
    /// </summary>
    private DateTime Today => Centre.Now.Date;

    /// <summary>A request without a key opens the form for a new zone, once the person has loaded and may be changed.</summary>
    private bool FormShown => Request is { Key: null } && _availability is { CanChange: true } && !_notShown && _failure is null;

    /// <summary>Where a new place starts, kept over every reload of the same request.</summary>
    private AvailabilityPrefill? Prefill => Request is { } r ? new(r.Zone, r.Start, r.End, false) : null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The wrapper is always rendered; data-open tells the styling whether to show it, so a
        // closed pane stays in the DOM with an empty body.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "dwrap");
        builder.AddAttribute(2, "data-open", IsOpen ? "1" : "0");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "dscrim");
        // Clicking the scrim behind the pane closes it, the same as the close button.
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.CloseElement();

        builder.OpenElement(6, "aside");
        builder.AddAttribute(7, "class", "drw azn-drw");
        builder.AddAttribute(8, "role", "dialog");
        builder.AddAttribute(9, "aria-modal", "true");
        builder.AddAttribute(10, "aria-label", DialogLabel);
        builder.AddAttribute(11, "tabindex", "-1");
        // A closed pane is inert, so its hidden buttons cannot take focus or clicks.
        builder.AddAttribute(12, "inert", !IsOpen);
        builder.AddAttribute(13, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeydownAsync));
        // The captured element is used both to attach the script helper and to move focus when the
        // pane opens.
        builder.AddElementReferenceCapture(14, value => _panel = value);

        builder.OpenElement(15, "div");
        builder.AddAttribute(16, "class", "dhead");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "dhead-t");
        // While the new-zone form shows, the form supplies the title through the head section;
        // otherwise the pane builds it from Head.
        if (FormShown)
        {
            builder.OpenComponent<SectionOutlet>(19);
            builder.AddComponentParameter(20, "SectionId", _headSection);
            builder.CloseComponent();
        }
        else
        {
            var head = Head;
            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "dhead-k");
            builder.AddContent(23, head.Eyebrow);
            builder.CloseElement();
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "dhead-n");
            builder.AddContent(26, head.Title);
            builder.CloseElement();
            if (head.Sub is { Length: > 0 } sub)
            {
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "dhead-s");
                builder.AddContent(29, sub);
                builder.CloseElement();
            }
        }

        // The Id is filled only for an absence key, passed with its first character dropped;
        // otherwise it is null.
        builder.OpenComponent<DsRecordId>(30);
        builder.AddComponentParameter(31, "Kind", Request?.IsClient == true ? "Client away" : "Availability block");
        builder.AddComponentParameter(32, "Id", AvailabilityKeys.IsAbsence(Request?.Key) ? Request!.Key!.Substring(1) : null);
        builder.CloseComponent();
        // SeriesOf gives the weekly series id named by the key, or null when the key is not a
        // series key.
        builder.OpenComponent<DsRecordId>(33);
        builder.AddComponentParameter(34, "Kind", "Weekly availability block");
        builder.AddComponentParameter(35, "Id", AvailabilityKeys.SeriesOf(Request?.Key));
        builder.CloseComponent();
        builder.CloseElement();

        // The tag is hidden while the form shows, because the form then owns the header.
        if (!FormShown && Head.Tag is { } tag)
        {
            builder.OpenElement(36, "span");
            builder.AddAttribute(37, "class", "abl-tag");
            builder.AddAttribute(38, "data-t", tag.Tone);
            builder.AddContent(39, tag.Text);
            builder.CloseElement();
        }

        builder.OpenElement(40, "button");
        builder.AddAttribute(41, "type", "button");
        builder.AddAttribute(42, "class", "dhead-x");
        builder.AddAttribute(43, "aria-label", "Close");
        builder.AddAttribute(44, "title", "Close");
        builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddMarkupContent(46, "✕");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "dbody");
        // The body shows exactly one state, in this order of precedence: not shown, failed load
        // with retry, loading, new-zone form, or the details of the found zone.
        if (_notShown)
        {
            builder.AddMarkupContent(49, "<p class=\"abl-k abl-none\">Not shown: you cannot open this person.</p>");
        }
        else if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(50);
            builder.AddComponentParameter(51, "Title", "Availability did not load");
            builder.AddComponentParameter(52, "Message", failure);
            builder.AddAttribute(53, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(54, "button");
                retry.AddAttribute(55, "class", "pctl");
                retry.AddAttribute(56, "type", "button");
                retry.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
                retry.AddContent(58, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_availability is not { } availability)
        {
            // With no request the body stays empty, so the closed pane shows no spinner.
            if (IsOpen)
            {
                builder.OpenComponent<DsStateLoading>(59);
                builder.AddComponentParameter(60, "Label", "Loading");
                builder.CloseComponent();
            }
        }
        else if (FormShown)
        {
            // A client gets the time-away form, anyone else the block form; both take the same parameters.
            builder.OpenComponent(61, availability.IsClient ? typeof(ClientAwayForm) : typeof(BlockForm));
            // Only the id parameter's name differs between the two forms; both receive the
            // person's id.
            builder.AddComponentParameter(62, availability.IsClient ? "ClientId" : "PersonId", availability.PersonId);
            builder.AddComponentParameter(63, "Availability", availability);
            builder.AddComponentParameter(64, "Centre", Centre);
            builder.AddComponentParameter(65, "InZone", true);
            builder.AddComponentParameter(66, "Prefill", Prefill);
            builder.AddComponentParameter(67, "FootSection", _footSection);
            builder.AddComponentParameter(68, "HeadSection", _headSection);
            builder.AddComponentParameter(69, "OnSaved", EventCallback.Factory.Create<ApptBlockResultDto>(this, NewSavedAsync));
            builder.AddComponentParameter(70, "OnBack", EventCallback.Factory.Create(this, CloseAsync));
            builder.CloseComponent();
        }
        else
        {
            // Find runs again for each part of the render that needs it; it only reads the loaded
            // data and the request.
            var found = Find(availability);
            if (found.Hold is { } hold)
            {
                builder.OpenElement(71, "div");
                builder.AddAttribute(72, "class", "azn-hold");
                // An empty data-t gives the plain style; "warn" is used for a leave with a
                // requested cancellation.
                builder.AddAttribute(73, "data-t", hold.Warn ? "warn" : "");
                builder.OpenElement(74, "span");
                builder.AddAttribute(75, "class", "azn-holdt");
                builder.OpenElement(76, "b");
                builder.AddContent(77, hold.Title);
                builder.CloseElement();
                builder.OpenElement(78, "span");
                builder.AddAttribute(79, "class", "abl-k");
                builder.AddContent(80, hold.Line);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            if (found.Facts.Count > 0)
            {
                builder.OpenElement(81, "div");
                builder.AddAttribute(82, "class", "azn-fl");
                // Each fact renders as a name and value pair; wide facts, such as notes, are
                // flagged through data-wide.
                foreach (var (name, value, wide) in found.Facts)
                {
                    builder.OpenElement(83, "div");
                    builder.AddAttribute(84, "class", "azn-fr");
                    builder.AddAttribute(85, "data-wide", wide ? "1" : "0");
                    builder.OpenElement(86, "span");
                    builder.AddAttribute(87, "class", "abl-k");
                    builder.AddContent(88, name);
                    builder.CloseElement();
                    builder.OpenElement(89, "span");
                    builder.AddAttribute(90, "class", "azn-v");
                    builder.AddContent(91, value);
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Visit rows appear only when the zone supplies them: weekly and day blocks with
            // bookings over them, and always for an away.
            if (found.Rows is { } rows)
            {
                builder.OpenComponent<AvailabilityVisits>(92);
                builder.AddComponentParameter(93, "Head", rows.Head);
                builder.AddComponentParameter(94, "Visits", rows.Visits);
                builder.AddComponentParameter(95, "Empty", rows.Empty);
                builder.AddComponentParameter(96, "WithDay", rows.WithDay);
                builder.CloseComponent();
            }
        }

        builder.CloseElement();

        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "dfoot");
        if (FormShown)
        {
            builder.OpenComponent<SectionOutlet>(99);
            builder.AddComponentParameter(100, "SectionId", _footSection);
            builder.CloseComponent();
        }
        else
        {
            // With nothing loaded, a hidden person or a failed load there are no actions, so only
            // the Close button appears below.
            var acts = _availability is { } shown && !_notShown && _failure is null ? Find(shown).Acts : new List<Act>();
            if (_problem is { } problem)
            {
                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "derr");
                builder.AddAttribute(103, "role", "alert");
                builder.AddContent(104, problem);
                builder.CloseElement();
            }

            // The notify note appears only when some action tells clients, which here is only the
            // away's cancel-visits action.
            if (acts.Any(x => x.Tells))
            {
                builder.OpenComponent<NotifyNote>(105);
                builder.AddComponentParameter(106, "Centre", Centre);
                builder.CloseComponent();
            }

            builder.OpenElement(107, "div");
            builder.AddAttribute(108, "class", "dfoot-row");
            builder.OpenElement(109, "span");
            builder.AddAttribute(110, "class", "dstat");
            builder.AddContent(111, _availability is { } noted && !_notShown ? Find(noted).Note : "");
            builder.CloseElement();

            // Offered whenever a person has loaded, next to any zone actions, to move on to that
            // person's full availability.
            if (_availability is not null && !_notShown && _failure is null)
            {
                builder.OpenElement(112, "button");
                builder.AddAttribute(113, "type", "button");
                builder.AddAttribute(114, "class", "dcancel");
                builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAvailabilityAsync));
                builder.AddContent(116, "Open availability");
                builder.CloseElement();
            }

            // Close is added only when there is no action, since each zone's actions stand in for
            // it.
            if (acts.Count == 0)
            {
                builder.OpenElement(117, "button");
                builder.AddAttribute(118, "type", "button");
                builder.AddAttribute(119, "class", "dcancel");
                builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                builder.AddContent(121, "Close");
                builder.CloseElement();
            }

            foreach (var act in acts)
            {
                builder.OpenElement(122, "button");
                builder.AddAttribute(123, "type", "button");
                builder.AddAttribute(124, "class", act.Primary ? "dsave" : "dcancel");
                // Every action button is disabled while any write runs, matching the _busy guard
                // in WriteAsync.
                builder.AddAttribute(125, "disabled", _busy);
                builder.AddAttribute(126, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, act.Run));
                builder.AddContent(127, act.Label);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // A re-render of the parent with the same request keeps the loaded data and fetches
        // nothing.
        if (Request == _request)
        {
            return;
        }

        _request = Request;
        if (Request is null)
        {
            // Closing drops the freshness registration, so the tracker stops asking a closed pane
            // to refresh.
            _freshnessSource?.Dispose();
            _freshnessSource = null;
            return;
        }

        // Cleared before loading so the previous request's person, visits or error never show
        // under the new request.
        _availability = null;
        _dayRows = null;
        _problem = null;
        // ??= registers only once per open period; switching from one request to another keeps the
        // same registration.
        _freshnessSource ??= Freshness?.Register(RefreshAsync);
        await ReloadAsync();
    }

    /// <summary>Reloads the open zone when the freshness tracker asks for it.</summary>
    private async Task RefreshAsync()
    {
        // A tracker call that reaches a closed pane does nothing.
        if (!IsOpen)
        {
            return;
        }

        await ReloadAsync();
        // The wait ran outside any event of its own, so the render has to be asked for.
        await InvokeAsync(StateHasChanged);
    }

    private async Task ReloadAsync()
    {
        // The order matters: ReadDayRowsAsync needs the freshly read availability and the sequence
        // value ReadAsync just set.
        await ReadAsync();
        await ReadDayRowsAsync();
    }

    /// <summary>Loads the requested person's availability; an older load that ends late is dropped.</summary>
    private async Task ReadAsync()
    {
        if (Request is not { } request)
        {
            return;
        }

        // Example: reads 1 and 2 start and read 1 ends last; _loadSeq is then 2, so read 1's reply
        // is dropped and read 2's data stays.
        var seq = ++_loadSeq;
        // The earlier failure and hidden flags are cleared so the loading state shows during the
        // retry.
        _failure = null;
        _notShown = false;
        try
        {
            var availability = await Api.GetRosterAvailabilityAsync(request.PersonId);
            if (seq != _loadSeq)
            {
                return;
            }

            _availability = availability;
            // Tells the tracker a fresh load completed; it is not called on failure.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            if (seq != _loadSeq)
            {
                return;
            }

            _availability = null;
            // Only a 404 counts as not shown; any other error becomes a message with a retry
            // button.
            if (ex is ApiException { StatusCode: HttpStatusCode.NotFound })
            {
                _notShown = true;
            }
            else
            {
                _failure = ex.ToUserMessage();
            }
        }
    }

    /// <summary>For a weekly block, the visits booked on the one day it covers, from today on.</summary>
    private async Task ReadDayRowsAsync()
    {
        // Cleared first, so each early return below leaves no rows from an earlier key.
        _dayRows = null;
        // The check runs only when the person may be changed, the key names a known weekly series,
        // a day resolves for it and that day is not before today.
        if (_availability is not { CanChange: true } all || Request?.Key is not { } key
            || AvailabilityKeys.SeriesOf(key) is not { } series || all.Weekly.FirstOrDefault(w => w.SeriesId == series) is not { } one
            || DateOf(one, key) is not { } date || date < Today)
        {
            return;
        }

        // The block's version in force on that day supplies the reason and the times; a reason id
        // of zero or less skips the check.
        var version = AvailabilityVersions.On(one, date);
        if (version.ReasonId <= 0)
        {
            return;
        }

        // The check is tied to the current read, so a reply that arrives after a newer read began
        // is dropped.
        var seq = _loadSeq;
        // The call's start and end are the resolved day plus the version's start and end times.
        try
        {
            var result = await Api.CheckDayBlockAsync(new()
            {
                PersonId = all.PersonId,
                ReasonId = version.ReasonId,
                Start = date + version.StartTime,
                End = date + version.EndTime
            });
            if (seq != _loadSeq)
            {
                return;
            }

            // A reply that names a problem yields no rows, and a thrown error below does the same,
            // so this check never shows an error of its own.
            _dayRows = result.Problem is null ? result.Visits : null;
        }
        catch
        {
            if (seq != _loadSeq)
            {
                return;
            }

            _dayRows = null;
        }
    }

    /// <summary>The day a weekly block key names, or else the day of the block's next occurrence.</summary>
    private static DateTime? DateOf(ApptWeeklyBlockDto weekly, string key) =>
        AvailabilityKeys.DateOf(key) ?? AvailabilityKeys.DateOf(weekly.NextKey);

    /// <summary>The pane's header, with placeholders while the person loads, is hidden or failed.</summary>
    private HeadWords Head => _availability is { } a && !_notShown && _failure is null
        ? Find(a).Head
        : _notShown ? new("Availability", "Not shown")
        : new("Availability", _failure is null ? "Loading" : Request?.Zone is { } z ? AvailabilityWords.ZoneWord(z) : "Not loaded");

    /// <summary>A new request names what it is, before the person loads.</summary>
    private string DialogLabel => Request is { Key: null } r
        ? r.IsClient || r.Zone is AbsenceZone.ClientAway || _availability?.IsClient == true ? "New time away" : "New zone"
        : Head.Title;

    /// <summary>What the pane shows for the request's key: a weekly block, a day block, an away or leave.</summary>
    private Found Find(ApptAvailabilityDto a)
    {
        // With no key, the pane shows only a generic header with the person's name and no actions.
        if (Request?.Key is not { } key)
        {
            return new(new("Availability", a.Name), null, new(), null, new());
        }

        // Keys are tried in a fixed order: weekly series first, then day blocks, aways and leave;
        // if none matches, the header reads "Not found".
        if (AvailabilityKeys.SeriesOf(key) is { } series && a.Weekly.FirstOrDefault(w => w.SeriesId == series) is { } one)
        {
            var date = DateOf(one, key);
            // The date may be null here; WeeklyZone then shows the block's own line instead of a
            // day.
            return WeeklyZone(a, AvailabilityVersions.On(one, date), date);
        }

        if (a.Days.FirstOrDefault(d => d.Key == key) is { } day)
        {
            return DayZone(a, day);
        }

        if (a.Away.FirstOrDefault(d => d.Key == key) is { } away)
        {
            return AwayZone(a, away);
        }

        return a.Leave.FirstOrDefault(d => d.Key == key) is { } leave
            ? LeaveZone(a, leave)
            : new(new("Availability", "Not found", a.Name), null, new(), null, new());
    }

    /// <summary>A weekly block as it stands on one day, with what can be done to that day or the series.</summary>
    private Found WeeklyZone(ApptAvailabilityDto a, ApptWeeklyBlockDto w, DateTime? date)
    {
        var zone = AvailabilityWords.WeeklyZone(w, Centre.BlockReasons, a.IsClient);
        // Example: with a resolved day, when is the long day name, " · ", then the block's time
        // span; without a day it is the block's own line.
        var when = date is { } d ? AvailabilityWords.LongDay(d) + " · " + BlockRules.Span(w.StartTime, w.EndTime) : w.Line;
        // A client's weekly block reads as time away; anyone else's is labelled from its zone and
        // label.
        var head = a.IsClient ? new HeadWords("Client away", a.Name, when, new("Away", ""))
            : new(AvailabilityWords.BlockEyebrow(zone, w.Label, a.Name), w.Label, when, new(AvailabilityWords.BlockTag(zone), ""));
        var facts = BlockFacts(AvailabilityWords.RepeatsOf(w), w.Recorded, w.Enforcement, w.Note);

        // Rows come from the separate day check, so they appear only after ReadDayRowsAsync found
        // bookings.
        var also = _dayRows is { Count: > 0 } v ? new RowsWords("Booked over it", v, "", false) : null;

        var acts = new List<Act>();
        // Day and series actions need change rights and a resolved day that is today or later;
        // both close the pane after a successful write.
        if (a.CanChange && date is { } day && day >= Today)
        {
            // The day's own key is built from the series id and the day, so only that occurrence
            // is removed.
            var dayKey = AvailabilityKeys.BlockDay(w.SeriesId, day);
            acts.Add(new("Remove this day", () => WriteAsync(() => Api.RemoveBlockAsync(AvailabilityRequests.Remove(dayKey)), close: true)));
            acts.Add(new("Stop it from " + AvailabilityWords.Day(day), () => WriteAsync(() => Api.StopBlockSeriesAsync(AvailabilityRequests.Stop(w.SeriesId, day)), close: true)));
        }

        return new(head, null, facts, also, acts);
    }

    private Found DayZone(ApptAvailabilityDto a, ApptAbsenceDto d)
    {
        var head = new HeadWords(AvailabilityWords.BlockEyebrow(d.Zone, d.Label, a.Name), d.Label,
            AvailabilityWords.DayLine(d.Start, d.End), new(AvailabilityWords.BlockTag(d.Zone), ""));
        // A day block with no enforcement of its own is shown as warning on booking.
        var facts = BlockFacts("This day only", d.Recorded, d.Enforcement ?? BlockEnforcement.WarnOnBook, d.Note);
        var over = d.BookedInside is { Count: > 0 } v ? new RowsWords("Booked over it", v, "", false) : null;

        var acts = new List<Act>();
        // A day block can be removed only while its end is still after the centre's current time.
        if (a.CanChange && d.End > Centre.Now)
        {
            acts.Add(new("Remove", () => WriteAsync(() => Api.RemoveBlockAsync(AvailabilityRequests.Remove(d.Key)), close: true)));
        }

        return new(head, null, facts, over, acts);
    }

    /// <summary>An away: its why, its dates, the visits it covers, and what can be asked of it.</summary>
    private Found AwayZone(ApptAvailabilityDto a, ApptAbsenceDto away)
    {
        var when = AvailabilityWords.AwayLine(away.Start, away.End);
        var facts = new List<(string Name, string Value, bool Wide)>();
        // The why fact appears only when the away has a block reason.
        if (away.BlockReasonId is not null)
        {
            facts.Add(("Why", away.Label, false));
        }

        facts.Add(("Dates", when, false));
        if (away.Note is { Length: > 0 } note)
        {
            facts.Add(("Note", note, true));
        }

        // A missing list counts as no visits, so the rows below show the empty text.
        var visits = away.BookedInside ?? [];
        var acts = new List<Act>();
        if (a.CanChange)
        {
            acts.Add(new("Remove the absence", () => WriteAsync(() => Api.RemoveBlockAsync(AvailabilityRequests.Remove(away.Key)), close: true)));
            // Cancelling is offered only when some visits can be cancelled and a cancel request
            // can be built; it keeps the pane open, so the reload shows what remains.
            if (AvailabilityWords.Cancellable(visits) is int shown and > 0 && AvailabilityRequests.CancelVisits(away) is { } cancel)
            {
                acts.Add(new(AvailabilityWords.CancelVisits(shown), () => WriteAsync(() => Api.SaveClientAwayAsync(AvailabilityCancel.WithShown(cancel, visits)), close: false),
                    Primary: true, Tells: true));
            }
        }

        // An away always shows its rows, with the day on each visit and an empty message when none
        // are booked.
        return new(new("Client away", a.Name, when, new("Away", "")), null, facts,
            new("Their shifts then", visits, "No shifts booked then.", true), acts);
    }

    /// <summary>Leave is decided in Forms: the pane shows it, any open request on it, and links to its form.</summary>
    private Found LeaveZone(ApptAvailabilityDto a, ApptAbsenceDto leave)
    {
        var first = AvailabilityWords.First(a.Name);
        // A proposed leave is not yet decided; this drives the eyebrow, the hold notice, the
        // button label and the footer note.
        var asked = leave.State == AbsenceState.Proposed;
        var masked = GridVisits.Masked(leave);
        // Example: masked and requested gives "Away · requested · " plus the name; neither gives
        // "Leave · " plus the name.
        var head = new HeadWords((masked ? asked ? "Away · requested · " : "Away · " : asked ? "Leave requested · " : "Leave · ") + a.Name,
            leave.Label, AvailabilityWords.LeaveLine(leave.Start, leave.End), AvailabilityWords.LeaveTag(leave));

        // A pending request gets a plain hold notice; a requested cancellation gets a warning one;
        // otherwise there is no notice.
        var hold = asked ? new HoldWords("Not decided", first + " requested it in Forms. The shifts stay as they are until it is approved.", false)
            : leave.CancelAsked ? new HoldWords(first + " requested a cancellation", "It keeps its shifts until it is decided in Forms.", true)
            : (HoldWords?)null;

        var facts = new List<(string Name, string Value, bool Wide)>();
        if (leave.LeaveTypeId is not null)
        {
            facts.Add(("Type", leave.Label, false));
        }

        // When viewers look at their own pending leave, the button reads "Open" rather than
        // "Decide".
        var mine = a.PersonId == Centre.Viewer.UserId;
        var act = leave.FormId is { } form
            ? new Act(asked && !mine ? "Decide on the leave form" : "Open the leave form", () => OpenFormAsync(form), Primary: true)
            : new Act("Open Forms", OpenFormsAsync, Primary: true);
        // The note is empty for a pending request and otherwise says where the leave is cancelled.
        var note = asked ? "" : leave.FormId is not null ? "It is cancelled from its leave form" : masked ? "It is approved and cancelled in Forms" : "Leave is approved and cancelled in Forms";

        // Leave has exactly one action, a link to Forms, and no visit rows.
        return new(head, hold, facts, null, [act], note);
    }

    private static List<(string Name, string Value, bool Wide)> BlockFacts(string repeats, string? recorded, BlockEnforcement enforcement, string note)
    {
        // Repeats, booking over it and approval are always listed; recorded and note only when
        // they have text.
        var list = new List<(string, string, bool)> { ("Repeats", repeats, false) };
        if (recorded is { Length: > 0 })
        {
            list.Add(("Recorded", AvailabilityWords.RecordedFact(recorded), false));
        }

        list.Add(("Booking over it", BlockRules.EnforcementWords(enforcement).Title, false));
        list.Add(("Approval", "Not needed", false));
        if (note is { Length: > 0 })
        {
            list.Add(("Note", note, true));
        }

        return list;
    }

    /// <summary>The pane's writes share one shape: one at a time, name any problem, and reload what changed.</summary>
    private async Task WriteAsync(Func<Task<ApptBlockResultDto>> write, bool close)
    {
        // A second write started while one runs is ignored, not queued.
        if (_busy)
        {
            return;
        }

        _busy = true;
        // The previous problem is cleared so only the current write's outcome shows.
        _problem = null;
        try
        {
            var result = await write();
            // A problem keeps the pane open with the message; the zone is reloaded only when the
            // result reports a change.
            if (result.Problem is { } problem)
            {
                _problem = problem;
                if (AvailabilityCancel.Changed(result))
                {
                    // A write that stopped part way may still have changed something, so the zone is read again.
                    await ReloadAsync();
                }

                return;
            }

            // On success the page is told first, then the pane either closes or reloads to show
            // the new state.
            await OnChanged.InvokeAsync();
            if (close)
            {
                await OnClose.InvokeAsync();
                return;
            }

            await ReloadAsync();
        }
        catch (Exception ex)
        {
            // A thrown error becomes the footer message; the finally block always releases the
            // busy flag.
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    private Task OpenAvailabilityAsync()
    {
        // Hands over to the person's full availability, passing the current key along; with no
        // request nothing happens.
        return Request is { } r ? OnSlide.InvokeAsync(new AvailabilitySlide(r.PersonId, r.Key)) : Task.CompletedTask;
    }

    private Task OpenFormsAsync()
    {
        Nav.NavigateTo("/forms");
        return Task.CompletedTask;
    }

    private Task OpenFormAsync(int form)
    {
        // The leave form is opened by its id as a query parameter of the forms page.
        Nav.NavigateTo($"/forms?form={form}");
        return Task.CompletedTask;
    }

    /// <summary>A saved new zone tells the page and closes the pane.</summary>
    private async Task NewSavedAsync(ApptBlockResultDto saved)
    {
        // The page is told about the change before the pane closes.
        await OnChanged.InvokeAsync();
        await OnClose.InvokeAsync();
    }

    private Task CloseAsync() => OnClose.InvokeAsync();

    /// <summary>
    /// Escape anywhere inside the pane closes it; other keys do nothing.
    /// </summary>
    private Task KeydownAsync(KeyboardEventArgs e) => e.Key == "Escape" ? CloseAsync() : Task.CompletedTask;

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Attaching waits for the first render, because the panel element exists only after it.
        if (!_attached)
        {
            _attached = true;
            _script = new(Js);
            await _script.AttachAsync(_panel);
        }

        bool open = IsOpen;
        // Focus moves only on the change from closed to open, not on every render while open.
        if (open && !_wasOpen)
        {
            try
            {
                await _panel.FocusAsync(preventScroll: true);
            }
            catch
            {
                // The panel is gone again before it could be focused.
            }
        }

        _wasOpen = open;
    }

    public async ValueTask DisposeAsync()
    {
        // The freshness registration and the script helper, if attached, are released here.
        _freshnessSource?.Dispose();
        if (_script is not null)
        {
            await _script.DisposeAsync();
        }
    }

    /// <summary>
    /// Eyebrow and title always show; the subline and the tag only when given.
    /// </summary>
    private sealed record HeadWords(string Eyebrow, string Title, string? Sub = null, (string Text, string Tone)? Tag = null);

    /// <summary>
    /// Title and line of a hold notice; Warn selects the warning style.
    /// </summary>
    private sealed record HoldWords(string Title, string Line, bool Warn);

    /// <summary>
    /// Head is the rows' heading, Empty the text when there are no visits, and WithDay shows each
    /// visit's day.
    /// </summary>
    private sealed record RowsWords(string Head, IReadOnlyList<ApptZoneVisitDto> Visits, string Empty, bool WithDay);

    /// <summary>
    /// Primary picks the save style; Tells makes the footer show the notify note.
    /// </summary>
    private sealed record Act(string Label, Func<Task> Run, bool Primary = false, bool Tells = false);

    /// <summary>
    /// Everything the pane shows for one zone; a null Hold or Rows leaves that part out, and Note
    /// is the footer status text.
    /// </summary>
    private sealed record Found(HeadWords Head, HoldWords? Hold, List<(string Name, string Value, bool Wide)> Facts,
        RowsWords? Rows, List<Act> Acts, string Note = "");
}

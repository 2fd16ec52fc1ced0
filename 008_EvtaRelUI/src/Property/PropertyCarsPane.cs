/*
 * Renders the Cars pane directly into a RenderTreeBuilder. From top to bottom it draws a period
 * bar that moves the shown day, a strip of view and range tabs with an office select, a row of the
 * viewer's pending or booked bookings, and one of four child views picked from the current choice.
 * The pane's state is _choice (view, range, office), the anchor _day, and the _read set of spans
 * already fetched. Every navigation or pick updates these and then calls LoadAsync, which fetches
 * from the API only when no earlier span covers the window. LoadAsync hands the result to the
 * host, and the host passes the merged list back as Bookings, which is all the pane ever draws
 * from. Presses become PropFrame values sent through OnOpen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Property.Drawer;
using Raldalio.Application.DTOs.Property;
using Raldalio.Client;
using Raldalio.Client.Property;
using Raldalio.Core.Property;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Property;

/// <summary>
/// The Cars workbench pane: a period bar, a strip to choose the view, range
/// and office, the viewer's own bookings, and the current view of
/// <see cref="PropertyCarViews"/> filling the rest.
///
/// Passes the bookings it reads, and what a press opens, to the host.
/// </summary>
public class PropertyCarsPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Supplies Today, Offices, Live, Viewer, Item lookup and the IsPoolCar test that nearly every
    /// member below relies on.
    /// </summary>
    [Parameter, EditorRequired] public PropertyIndex Index { get; set; } = null!;
    /// <summary>
    /// Every view and the Mine strip filter this host list, not what LoadAsync fetched, so a fetch
    /// only shows once the host passes its merged list back in.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<PropertyBookingDto> Bookings { get; set; } = Array.Empty<PropertyBookingDto>();

    /// <summary>The bookings the view read, merged into the ones the host
    /// shows.</summary>
    [Parameter] public EventCallback<List<PropertyBookingDto>> OnBookingsRead { get; set; }

    /// <summary>Opens a frame in the drawer - a booking, or the form for a new one.</summary>
    [Parameter] public EventCallback<PropFrame> OnOpen { get; set; }

    /// <summary>The office the view scopes to, or null for every office.</summary>
    [Parameter] public EventCallback<int?> OnOfficeChanged { get; set; }

    /// <summary>
    /// Used with GetService, which returns null for an unregistered type, so GridViewStates and
    /// PersonalPreferences are both optional here.
    /// </summary>
    [Inject] private IServiceProvider Services { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// A placeholder until OnInitializedAsync replaces it with the saved choice, before the first
    /// load.
    /// </summary>
    private PropertyCarChoice _choice = PropertyCarViews.Default();
    /// <summary>
    /// The anchor date the span, days and labels are computed from; GoAsync and ShowDayAsync store
    /// only its date part.
    /// </summary>
    private DateTime _day;
    /// <summary>The spans read already.</summary>
    private readonly HashSet<(DateTime, DateTime)> _read = new();
    /// <summary>
    /// The user message from the last failed load; while set it replaces every view with an error
    /// card, and each LoadAsync call clears it first.
    /// </summary>
    private string? _failure;
    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// The registration with the cascaded tracker, owned by this pane and released in Dispose; null
    /// when no tracker is cascaded.
    /// </summary>
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;

    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>
    /// Sequence numbers are fixed per source position and rise in source order, so loop bodies
    /// reuse theirs on each pass; a new element needs its own unused number for the diff to stay
    /// correct.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pc");

        // The period bar.
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "pc-bar");
        builder.OpenElement(4, "button");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "class", "pc-nav");
        builder.AddAttribute(7, "aria-label", MoveWords(-1));
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveAsync(-1)));
        builder.AddMarkupContent(9, "‹");
        builder.CloseElement();
        builder.AddMarkupContent(10, "\r\n        ");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "type", "button");
        builder.AddAttribute(13, "class", "pc-nav");
        builder.AddAttribute(14, "aria-label", MoveWords(1));
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => MoveAsync(1)));
        builder.AddMarkupContent(16, "›");
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n        ");
        builder.OpenElement(18, "span");
        builder.AddAttribute(19, "class", "pc-date");
        builder.AddContent(20, PropertyCarViews.Label(_day, _choice.Range));
        builder.CloseElement();
        // The Today button appears only when today is outside what InView counts as shown.
        if (!InView(Index.Today))
        {
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "pc-today");
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoAsync(Index.Today)));
            builder.AddContent(25, "Today");
            builder.CloseElement();
        }
        builder.AddMarkupContent(26, "<span class=\"pc-gap\"></span>\r\n        ");
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "pc-k");
        builder.AddContent(29, Hint);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(30, "\r\n\r\n    ");

        // The view strip: views, then office and range.
        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "pcv-strip");
        builder.OpenElement(33, "div");
        builder.AddAttribute(34, "class", "pcv-row");
        builder.AddAttribute(35, "role", "tablist");
        builder.AddAttribute(36, "aria-label", "Views");
        // Each tab builds its choice with a with-expression, so the range and office carry over
        // and PickAsync fits the result.
        foreach (var (view, label, title) in PropertyCarViews.Views)
        {
            var on = view == _choice.View;
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "type", "button");
            builder.AddAttribute(39, "class", "pcv-tab");
            builder.AddAttribute(40, "role", "tab");
            builder.AddAttribute(41, "aria-selected", on ? "true" : "false");
            // Only the selected tab is in the keyboard tab order; the others get -1.
            builder.AddAttribute(42, "tabindex", on ? 0 : -1);
            // A null value makes Blazor omit the attribute, so only the selected tab carries
            // data-on.
            builder.AddAttribute(43, "data-on", on ? "1" : null);
            builder.AddAttribute(44, "title", title);
            builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(_choice with { View = view })));
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, "class", "pcv-lbl");
            builder.AddContent(48, label);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(49, "\r\n        ");
        builder.OpenElement(50, "div");
        builder.AddAttribute(51, "class", "pcv-tools");
        builder.OpenElement(52, "label");
        builder.AddAttribute(53, "class", "pcv-office");
        builder.AddMarkupContent(54, "<span class=\"pc-k\">Office</span>\r\n                ");
        builder.OpenElement(55, "select");
        builder.AddAttribute(56, "class", "pctl");
        builder.AddAttribute(57, "aria-label", "Office");
        // The office id as text, or an empty string for every office, which selects the value-less
        // first option.
        builder.AddAttribute(58, "value", _choice.OfficeId?.ToString() ?? "");
        builder.AddAttribute(59, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetOfficeAsync));
        builder.OpenElement(60, "option");
        // This option has no numeric value, so SetOfficeAsync's TryParse fails on it and the
        // office becomes null, meaning every office.
        builder.AddAttribute(61, "value");
        builder.AddContent(62, "All offices");
        builder.CloseElement();
        foreach (var office in Index.Offices)
        {
            builder.OpenElement(63, "option");
            builder.AddAttribute(64, "value", office.Id);
            builder.AddContent(65, office.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(66, "\r\n            <span class=\"pcv-sep\" aria-hidden=\"true\"></span>\r\n            ");
        builder.OpenElement(67, "div");
        builder.AddAttribute(68, "class", "pcv-row");
        builder.AddAttribute(69, "role", "tablist");
        builder.AddAttribute(70, "aria-label", "Range");
        // The range tabs offered depend on the current view.
        foreach (var range in PropertyCarViews.Ranges(_choice.View))
        {
            var on = range == _choice.Range;
            builder.OpenElement(71, "button");
            builder.AddAttribute(72, "type", "button");
            builder.AddAttribute(73, "class", "pcv-tab");
            builder.AddAttribute(74, "role", "tab");
            builder.AddAttribute(75, "aria-selected", on ? "true" : "false");
            builder.AddAttribute(76, "tabindex", on ? 0 : -1);
            builder.AddAttribute(77, "data-on", on ? "1" : null);
            builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(_choice with { Range = range })));
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "pcv-lbl");
            builder.AddContent(81, PropertyCarViews.RangeLabel(range));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The viewer's own bookings.
        var mine = Mine;
        if (mine.Count > 0)
        {
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "pc-mine");
            builder.AddMarkupContent(84, "<span class=\"pc-k\">Your bookings</span>");
            foreach (var booking in mine)
            {
                builder.OpenElement(85, "button");
                builder.AddAttribute(86, "type", "button");
                builder.AddAttribute(87, "class", "pc-mb");
                builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(booking)));
                builder.OpenElement(89, "b");
                builder.AddAttribute(90, "class", "pc-mono");
                // Item may find no car; a null Ident renders as nothing, not as an error.
                builder.AddContent(91, Index.Item(booking.CarItemId)?.Ident);
                builder.CloseElement();
                builder.OpenElement(92, "span");
                builder.AddContent(93, PropertyRules.DayShort(booking.Start));
                builder.AddMarkupContent(94, " · ");
                builder.AddContent(95, PropertyBookingRules.Span(booking));
                builder.CloseElement();
                var tone = PropertyBookingRules.Tone(booking);
                // Only error and warn tones get a state tag; other bookings show just their car,
                // day and span.
                if (tone is "error" or "warn")
                {
                    builder.OpenElement(96, "span");
                    builder.AddAttribute(97, "class", "pc-mtag");
                    builder.AddAttribute(98, "data-tone", tone);
                    builder.AddContent(99, PropertyBookingRules.StateWord(booking));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The view itself.
        if (_choice.View == PropertyCarView.Sheet && _failure == null && Cars.Count > 0)
        {
            builder.OpenComponent<PropCarsSheet>(100);
            builder.AddComponentParameter(101, "Index", Index);
            builder.AddComponentParameter(102, "Bookings", (IReadOnlyList<PropertyBookingDto>)ShownBookings);
            builder.AddComponentParameter(103, "From", Span.From);
            builder.AddComponentParameter(104, "To", Span.To);
            builder.AddComponentParameter(105, "OnOpen", EventCallback.Factory.Create<PropertyBookingDto>(this, Open));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "class", "pc-card");
            // Captured into a local so the null check and the parameter read the same value.
            var failure = _failure;
            if (failure != null)
            {
                builder.OpenComponent<DsStateInlineError>(108);
                builder.AddComponentParameter(109, "Title", "The bookings did not load");
                builder.AddComponentParameter(110, "Message", failure);
                builder.AddAttribute(111, "ChildContent", (RenderFragment)(retry =>
                {
                    retry.OpenElement(112, "button");
                    retry.AddAttribute(113, "class", "pctl");
                    retry.AddAttribute(114, "type", "button");
                    // Try again goes through ReloadAsync, which forgets the read spans so the
                    // window is fetched even if it was recorded.
                    retry.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReloadAsync));
                    retry.AddContent(116, "Try again");
                    retry.CloseElement();
                }));
                builder.CloseComponent();
            }
            else if (Cars.Count == 0)
            {
                // Tells an office filter that hides the cars apart from having no pool cars at
                // all, e.g. pool cars only at office 2 while office 3 is chosen gives "No pool
                // cars at this office".
                var anyPoolCar = Index.Live.Any(Index.IsPoolCar);
                builder.OpenElement(117, "div");
                builder.AddAttribute(118, "class", "pc-empty");
                builder.OpenElement(119, "b");
                builder.AddContent(120, anyPoolCar ? "No pool cars at this office" : "No pool cars");
                builder.CloseElement();
                builder.AddMarkupContent(121, "\r\n                    ");
                builder.OpenElement(122, "span");
                builder.AddAttribute(123, "class", "pc-k");
                builder.AddContent(124, anyPoolCar
                    ? "Choose All offices, or another office, to see the others."
                    : "A car is a pool car once Tidy up or Edit item says so.");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (_choice.View == PropertyCarView.Calendar && _choice.Range == PropertyCarRange.Month)
            {
                builder.OpenComponent<PropCarsMonth>(125);
                builder.AddComponentParameter(126, "Index", Index);
                builder.AddComponentParameter(127, "Bookings", (IReadOnlyList<PropertyBookingDto>)ShownBookings);
                builder.AddComponentParameter(128, "Day", _day);
                builder.AddComponentParameter(129, "OnOpen", EventCallback.Factory.Create<PropertyBookingDto>(this, Open));
                builder.AddComponentParameter(130, "OnPickDay", EventCallback.Factory.Create<DateTime>(this, ShowDayAsync));
                builder.CloseComponent();
            }
            else if (_choice.View == PropertyCarView.Calendar)
            {
                builder.OpenComponent<PropCarsCalendar>(131);
                builder.AddComponentParameter(132, "Index", Index);
                builder.AddComponentParameter(133, "Bookings", (IReadOnlyList<PropertyBookingDto>)ShownBookings);
                builder.AddComponentParameter(134, "Days", Days);
                builder.AddComponentParameter(135, "OnOpen", EventCallback.Factory.Create<PropertyBookingDto>(this, Open));
                builder.AddComponentParameter(136, "OnBookAt", EventCallback.Factory.Create<DateTime>(this, BookAtAsync));
                builder.CloseComponent();
            }
            else
            {
                // The fallback for every view not caught above, drawn as lanes grouped by office.
                builder.OpenComponent<PropCarsLanes>(137);
                builder.AddComponentParameter(138, "Index", Index);
                builder.AddComponentParameter(139, "Groups", (IReadOnlyList<IGrouping<int?, PropertyItemRowDto>>)Groups);
                builder.AddComponentParameter(140, "Bookings", (IReadOnlyList<PropertyBookingDto>)ShownBookings);
                builder.AddComponentParameter(141, "Days", Days);
                builder.AddComponentParameter(142, "OnOpen", EventCallback.Factory.Create<PropertyBookingDto>(this, Open));
                builder.AddComponentParameter(143, "OnBook", EventCallback.Factory.Create<(PropertyItemRowDto, DateTime)>(this, BookAsync));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Called by the freshness tracker; clearing _read forces a real fetch, and StateHasChanged is
    /// marshalled through InvokeAsync because this call does not come from the pane's own event
    /// handlers.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        _read.Clear();
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The order matters: _day and _choice are set before the host hears the office, and the host
    /// hears the office before the first load. Loaded is reported once at registration and again
    /// after each successful fetch.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _day = Index.Today;
        var store = Services.GetService(typeof(GridViewStates)) as GridViewStates;
        // The saved text is null when no GridViewStates is registered; the viewer's office and the
        // known office ids are passed in as well.
        _choice = PropertyCarViews.Read(store?.Reading("property.cars"), Index.Viewer.OfficeId,
            Index.Offices.Select(o => o.Id));
        _freshnessSource = Freshness?.Register(RefreshForPillAsync);
        _freshnessSource?.Loaded();

        await OnOfficeChanged.InvokeAsync(_choice.OfficeId);
        await LoadAsync();
    }

    /// <summary>What the window shows now.</summary>
    private (DateTime From, DateTime To) Span => PropertyCarViews.Span(_day, _choice.Range);

    /// <summary>The days the view draws.</summary>
    private IReadOnlyList<DateTime> Days => PropertyCarViews.Days(_day, _choice.Range);

    /// <summary>
    /// The span is half-open, from From up to but not including To. In the Day range the day must
    /// also equal _day, so the Today button shows whenever the shown day is not today, even if the
    /// span reaches further.
    /// </summary>
    private bool InView(DateTime day) =>
        day >= Span.From && day < Span.To && !(_choice.Range == PropertyCarRange.Day && day != _day);

    /// <summary>The button's label - what it moves by, in the words of the view.</summary>
    private string MoveWords(int by) =>
        (by < 0 ? "Previous " : "Next ") + PropertyCarViews.RangeLabel(_choice.Range).ToLowerInvariant();

    /// <summary>What a press does, given where the viewer stands.</summary>
    private string Hint => _choice.View switch
    {
        PropertyCarView.Sheet => "Press a booking to open it",
        PropertyCarView.Calendar when _choice.Range == PropertyCarRange.Month => "Press a day to see it by the hour, or a booking to open it",
        _ => Index.Viewer.CanBook ? "Press an empty stretch to book, or a booking to open it" : "Press a booking to open it",
    };

    /// <summary>The pool cars in view, by ident.</summary>
    private List<PropertyItemRowDto> Cars => Index.Live
        .Where(c => Index.IsPoolCar(c) && PropertyCarViews.Shows(c, _choice.OfficeId))
        .OrderBy(c => c.Ident).ToList();

    /// <summary>
    /// Groups cars by office in the order of Index.Offices. An office not in that list, or a null
    /// key, ranks int.MaxValue and sorts last; e.g. with offices [5, 2] and keys 2, null and 5, the
    /// order is 5, 2, null.
    /// </summary>
    private List<IGrouping<int?, PropertyItemRowDto>> Groups => Cars
        .GroupBy(c => c.OfficeId)
        .OrderBy(g => Index.Offices.ToList().FindIndex(o => o.Id == g.Key) is var i && i >= 0 ? i : int.MaxValue)
        .ToList();

    /// <summary>The bookings the current view draws from - the ones on a car in it.</summary>
    private List<PropertyBookingDto> ShownBookings
    {
        // Recomputes Cars on each access and keeps their ids in a set, so each booking needs only
        // one lookup.
        get
        {
            var cars = Cars.Select(c => c.Id).ToHashSet();
            return Bookings.Where(b => cars.Contains(b.CarItemId)).ToList();
        }
    }

    /// <summary>Your own current bookings, from the host's window - the shortcut strip.</summary>
    private List<PropertyBookingDto> Mine => Bookings
        .Where(b => b.BookedByUserId == Index.Viewer.UserId && b.State is PropertyBookingState.Pending or PropertyBookingState.Booked)
        .OrderBy(b => b.Start)
        .ToList();

    /// <summary>
    /// Opens the drawer on an existing booking by its id.
    /// </summary>
    private Task Open(PropertyBookingDto b) =>
        OnOpen.InvokeAsync(new PropFrame("booking", Booking: b.Id));

    /// <summary>
    /// PropertyCarViews.Move computes the new day for the range; GoAsync then stores it and loads.
    /// </summary>
    private async Task MoveAsync(int by)
    {
        await GoAsync(PropertyCarViews.Move(_day, _choice.Range, by));
    }

    private async Task GoAsync(DateTime day)
    {
        // The time of day is dropped so that span and InView comparisons work on whole dates.
        _day = day.Date;
        await LoadAsync();
    }

    /// <summary>A day pressed in the month view opens that day.</summary>
    private async Task ShowDayAsync(DateTime day)
    {
        // Set before PickAsync so the Day-range load already fetches around the pressed day.
        _day = day.Date;
        await PickAsync(_choice with { Range = PropertyCarRange.Day });
    }

    /// <summary>
    /// The office change is checked against the old choice before it is overwritten, and the host
    /// hears of it before the load. The choice is saved only after the load, and a failed save is
    /// swallowed.
    /// </summary>
    private async Task PickAsync(PropertyCarChoice next)
    {
        // Fit adjusts the choice before it is compared or stored.
        next = PropertyCarViews.Fit(next);
        var officeChanged = next.OfficeId != _choice.OfficeId;
        _choice = next;
        if (officeChanged) await OnOfficeChanged.InvokeAsync(next.OfficeId);
        await LoadAsync();

        // Remembered for the viewer. Best-effort like the grids: a choice that
        // does not persist is not a failure to report.
        var preferences = Services.GetService(typeof(PersonalPreferences)) as PersonalPreferences;
        if (preferences != null)
        {
            try { await preferences.SetReadingAsync("property.cars",
                PropertyCarViews.Write(next)); }
            catch (Exception) { /* keep the page working */ }
        }
    }

    /// <summary>The office scope from the filter bar. An empty or non-numeric
    /// value means every office.</summary>
    private Task SetOfficeAsync(ChangeEventArgs e) =>
        PickAsync(_choice with
        {
            OfficeId = int.TryParse(e.Value?.ToString(), out var id) ? id : null,
        });

    /// <summary>
    /// Forgets every read span, so the next load goes to the API.
    /// </summary>
    private async Task ReloadAsync()
    {
        _read.Clear();
        await LoadAsync();
    }

    /// <summary>
    /// There is no StateHasChanged here: event callbacks created with this pane as receiver
    /// re-render after they finish, and RefreshForPillAsync renders on its own.
    /// </summary>
    private async Task LoadAsync()
    {
        var (from, to) = Span;
        // In the Day range the fetch window is widened to seven days from the start of the span.
        if (_choice.Range == PropertyCarRange.Day) to = from.AddDays(7);

        // A hit needs a single recorded span to cover the whole window; e.g. a recorded 1 to 31
        // March covers a window from 8 to 15 March.
        if (_read.Any(r => r.Item1 <= from && r.Item2 >= to))
        {
            _failure = null;
            return;
        }

        _failure = null;
        try
        {
            // The API is asked for one day past to, while only from to to is recorded below, so a
            // recorded span never claims more than was fetched.
            var fetched = await Api.GetPropertyBookingsAsync(from, to.AddDays(1));
            // Recorded only on success, so a failed window stays unrecorded and the next load
            // retries it.
            _read.Add((from, to));
            _freshnessSource?.Loaded();
            await OnBookingsRead.InvokeAsync(fetched);
        }
        catch (Exception ex)
        {
            // ToUserMessage turns the exception into the text the error card shows; nothing is
            // sent to the host.
            _failure = ex.ToUserMessage();
        }
    }

    /// <summary>A day pressed in the lanes: opens the booking form for the car,
    /// from nine on a later day. A day the car is blocked opens nothing.</summary>
    private Task BookAsync((PropertyItemRowDto Car, DateTime Day) at)
    {
        var (car, day) = at;
        // Nothing opens if the day is outside the bookable window or the car stands blocked that
        // day.
        if (!Bookable(day) || PropertyBookingRules.Standing(car, day).Blocked) return Task.CompletedTask;
        // For today no start time is sent; for a later day the form starts at 09:00, e.g. tomorrow
        // 09:00.
        return OnOpen.InvokeAsync(new PropFrame("book", CarId: car.Id, At: day == Index.Today ? null : day.AddHours(9)));
    }

    /// <summary>A moment in the week view - the hour opens the form there.</summary>
    private Task BookAtAsync(DateTime at)
    {
        // Checks only the date, then passes the moment itself.
        if (!Bookable(at.Date)) return Task.CompletedTask;
        // A moment already past on NZ time is sent as null, so pressing an earlier hour today
        // opens the form without a start.
        return OnOpen.InvokeAsync(new PropFrame("book", At: at > Raldalio.Core.Time.NzClock.Now ? at : null));
    }

    /// <summary>
    /// The viewer must be allowed to book, and the day must fall from today up to but not including
    /// today plus 28 days; e.g. if today is the 1st, the 28th is bookable and the 29th is not.
    /// </summary>
    private bool Bookable(DateTime day) =>
        Index.Viewer.CanBook && day >= Index.Today && day < Index.Today.AddDays(28);
}

using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Components;
using Raldalio.Core.Roster;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
namespace EvtaRel.UI.People;
public partial class HoursPane : ComponentBase, IDisposable
{
    [Parameter] public EventCallback<TravelGapSlide> OnGap { get; set; }
    [Inject] private NavigationManager Nav { get; set; } = null!;
    private Task OpenGap(TravelGap g) => OpenGapAsync(g.Person.PersonId, new(g.Gap.Key, g.Gap.NextStart.Date));
    /// <summary>Opens the gap in the slide when one is wired up, otherwise on the person's roster at that day.</summary>
    private Task OpenGapAsync(int personId, TravelGapAt at, IReadOnlyList<TravelGapAt>? steps = null)
    {
        // A parent that handles OnGap gets the slide with the remaining steps; without one the
        // steps are dropped and only the single gap opens on the roster page.
        if (OnGap.HasDelegate) return OnGap.InvokeAsync(new TravelGapSlide(personId, at, steps, true));
        // The date is written in invariant yyyy-MM-dd and the key escaped, so the link reads the
        // same under any culture.
        Nav.NavigateTo($"/people/{personId}?tab=roster&date={at.Day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)}&gap={Uri.EscapeDataString(at.Key)}");
        return Task.CompletedTask;
    }
    /// <summary>The one fit. The shape is the WORD when there is one &mdash; red is never the only sign.</summary>
    private static RenderFragment FitCell(ApptSpareDto g) => __b =>
    {
        __b.OpenComponent<DsStatusDot>(0);
        // Explained wins over the fit, so an explained tight gap shows neutral, not bad.
        __b.AddAttribute(1, nameof(DsStatusDot.Tone), g.Explained ? "neutral" : g.Fit == TravelFit.Tight ? "bad" : "warn");
        __b.AddAttribute(2, nameof(DsStatusDot.Label), FitWord(g));
        __b.CloseComponent();
    };
    private static string FitWord(ApptSpareDto g)
        => g.Explained ? "Explained" : g.Fit == TravelFit.Tight ? "Too tight" : "Spare time";
    /// <summary>Which travel it is: the reason when there is one, and the note that says why this one.</summary>
    private static string ReasonWords(ApptSpareDto g)
        => g.Reason is { } r
            ? TravelGapRules.Words(r) + (g.ReasonNote is { Length: > 0 } n ? ": " + n : "")
            : g.Fit == TravelFit.Tight ? "To be fixed" : "None";
    /// <summary>Who and When, under the reason.</summary>
    private static string? ReasonSub(ApptSpareDto g)
        => g.Reason is null ? null
            : string.Join(" · ", new[] { g.ReasonBy, g.ReasonAt is { } at ? NzClock.ToNz(at).ToString("d MMM", Nz) : null }
                .Where(w => !string.IsNullOrEmpty(w)));
    /// <summary>Which way, as a duration &mdash; &#8220;35 min spare&#8221;, &#8220;15 min short&#8221;. Never &#8220;-15 min&#8221;: a negative number
    /// is not a time. The sign is the word.</summary>
    private static string OffWords(ApptSpareDto g) => g.Fit == TravelFit.Tight
        ? DayChain.Minutes(BookingRules.ShortMinutes(g.GapMinutes, g.TravelMinutes)) + " short"
        : DayChain.Minutes(g.Minutes) + " spare";
    /// <summary>Signed, for the table's <i>sort</i> only &mdash; a short gap is less spare than any spare one.</summary>
    private static int OffMinutes(ApptSpareDto g) => g.Fit == TravelFit.Tight
        ? -BookingRules.ShortMinutes(g.GapMinutes, g.TravelMinutes)
        : g.Minutes;
    /// <summary>The first gap still to fix &mdash; later ones this period can wait their turn.</summary>
    private static ApptSpareDto? NextToFix(ApptHoursTravelRowDto r)
    {
        var now = NzClock.Now;
        // Only gaps whose next shift is still ahead count; an unexplained gap in the past can no
        // longer be fixed here, so a row can have tight gaps and still show none to fix.
        return r.Gaps.FirstOrDefault(g => !g.Explained && g.NextStart > now);
    }
    private static List<TravelGapAt> ToFix(ApptHoursTravelRowDto r)
    {
        var now = NzClock.Now;
        // Same filter as NextToFix, so the first step handed to the slide is the gap NextToFix
        // picks.
        return [.. r.Gaps.Where(g => !g.Explained && g.NextStart > now).Select(g => new TravelGapAt(g.Key, g.NextStart.Date))];
    }
    /// <summary>Travel by person or by shift.</summary>
    private RenderFragment TravelBy => __b =>
    {
        __b.OpenComponent<DsSegmentScope>(0);
        __b.AddAttribute(1, "AriaLabel", "Travel by");
        __b.AddAttribute(2, nameof(DsSegmentScope.Segments), TravelBySegments);
        __b.AddAttribute(3, nameof(DsSegmentScope.Value), _byShift ? ByShiftKey : ByPersonKey);
        __b.AddAttribute(4, nameof(DsSegmentScope.ValueChanged), EventCallback.Factory.Create<string>(this, PickTravelBy));
        __b.CloseComponent();
    };
    /// <summary>Switching axis clears the picked tile.</summary>
    private void PickTravelBy(string v) { _byShift = v == ByShiftKey; _quick = null; Show(); }
    /// <summary>The tiles leave out <i>All</i>; its count still goes in.</summary>
    private GridTiles<T> TilesOf<T>(IReadOnlyList<DsSegmentScope.Segment> segments, string label)
    {
        // All is left out of the tiles but kept in Counts, so the All total still shows.
        var rest = segments.Where(x => x.Key != AllKey).ToList();
        return new()
        {
            Column = "_band", Always = [.. rest.Select(b => b.Key)],
            Labels = rest.ToDictionary(b => b.Key, b => b.Label),
            Counts = segments.ToDictionary(x => x.Key == AllKey ? AllKey : x.Key, x => x.Count ?? 0),
            Attention = [.. rest.Where(b => b.Tone == "bad").Select(b => b.Key)],
            Label = label, Value = _ => _quick ?? "", Order = [.. rest.Select(b => b.Key)], Max = 8,
            Picked = _quick ?? "",
            OnChange = v => { PickBand(v.Length == 0 ? AllKey : v); StateHasChanged(); },
        };
    }
    private async Task LoadTravelAsync()
    {
        // Kept per key, so switching back never asks the server twice.
        var key = ReadKey;
        _travFailure = null;
        if (_travReads.TryGetValue(key, out var cached))
        {
            _trav = cached;
            return;
        }
        // Cleared before the await so a miss shows loading, not the previous key's rows.
        _trav = null;
        try
        {
            // A Period span is read as Shift, so both spans share one travel read; the key still
            // tells them apart in the cache.
            var got = await Api.GetHoursTravelAsync(_span == ApptPeopleHoursSpan.Period ? ApptPeopleHoursSpan.Shift : _span, _date, _to);
            _travReads[key] = got;
            // The await may finish after the user has moved on; the result is cached either way
            // but only shown if its key is still the selected one.
            if (key == ReadKey) _trav = got;
        }
        catch (Exception ex)
        {
            // Only a read that is still the selected one says why it failed.
            if (key == ReadKey) _travFailure = ex.ToUserMessage();
        }
        // The read can finish off the render thread, so the redraw goes through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }
    /// <summary>The gap filters, each with its count over every row's gaps.</summary>
    private List<DsSegmentScope.Segment> GapSegments
    {
        get
        {
            // Counts run over every row's gaps, not only the filtered ones, so the tiles do not
            // change as a tile is picked.
            var all = TravelRows.SelectMany(r => r.Gaps).ToList();
            return
            [
                new(AllKey, "All", all.Count, null, null, null, null),
                new(SpareKey, "Spare time", all.Count(g => GapIn(g, SpareKey)), null, null, null, "warn"),
                new(TightKey, "Too tight", all.Count(g => GapIn(g, TightKey)), null, null, null, "bad"),
                new(ExplainedKey, "Explained", all.Count(g => g.Explained), null, null, null, null),
            ];
        }
    }
    /// <summary>
    /// Availability is loaded before travel, one after the other.
    /// </summary>
    private async Task LoadBehindAsync() { await LoadAvailAsync(); await LoadTravelAsync(); }
    private Task OpenTravel(ApptHoursTravelRowDto row)
    {
        // One sort: to fix first.
        var steps = ToFix(row);
        // With nothing ahead to fix, the row opens the person at the day from OpenOn(true); if
        // that gives no day, nothing opens.
        return NextToFix(row) is not { } g
            ? OpenOn(true) is { } d ? OpenRequested.InvokeAsync((row.PersonId, d)) : Task.CompletedTask
            : OpenGapAsync(row.PersonId, new(g.Key, g.NextStart.Date), steps);
    }
    private string? TravelTail(ApptHoursTravelRowDto r) => string.Join(" · ",
        new[] { r.TightCount > 0 ? r.TightCount + " too tight" : null, r.SpareMinutes > 0 ? DayChain.Minutes(r.SpareMinutes) + " spare" : null, AWeek(r.SpareMinutes) }
            .Where(w => w is not null));
    /// <summary>How many weeks the range spans &mdash; read off the <i>server's</i> dates, and <b>never less than 1</b>.</summary>
    private int TravelWeeks => _trav is null ? 1 : Math.Max(1, (int)Math.Round(((_trav.PeriodTo.Date - _trav.PeriodFrom.Date).Days + 1) / 7d));
    /// <summary>The minutes as a weekly figure, only when the range is more than a week.</summary>
    private string? AWeek(int minutes)
        => TravelWeeks <= 1 || minutes <= 0 ? null : DayChain.Minutes(minutes / TravelWeeks) + " a week";
    private static string GapsWords(int n) => n == 1 ? "1 gap" : n.ToString("N0") + " gaps";
    /// <summary>The spare gaps: the minutes, and under them how many gaps.</summary>
    private RenderFragment SpareCell(ApptHoursTravelRowDto r) => __b =>
    {
        // Returns before the outer span opens, so the sequence numbers after 0 are only used when
        // there are spare gaps.
        if (r.SpareCount == 0) { __b.AddMarkupContent(0, "<span class=\"hrl-none\">None</span>"); return; }
        __b.OpenElement(1, "span"); __b.AddAttribute(2, "class", "hrl-two"); __b.AddAttribute(3, "title",
            $"{GapsWords(r.SpareCount)} 5 to 30 minutes longer than the travel, over {TravelWeeks} {(TravelWeeks == 1 ? "week" : "weeks")}");
        __b.OpenElement(4, "span"); __b.AddAttribute(5, "class", "hrl-h"); __b.AddAttribute(6, "data-strong", "1");
        __b.AddContent(7, DayChain.Minutes(r.SpareMinutes));
        // The whitespace markup keeps the space between the two spans that the markup would have
        // had.
        __b.CloseElement(); __b.AddMarkupContent(8, "\r\n                ");
        __b.OpenElement(9, "span"); __b.AddAttribute(10, "class", "hrl-sub"); __b.AddAttribute(11, "data-tone", "warn");
        __b.AddContent(12, GapsWords(r.SpareCount) + (AWeek(r.SpareMinutes) is { } w ? " · " + w : ""));
        __b.CloseElement(); __b.CloseElement();
    };
    /// <summary>The short gaps, and <i>how</i> short.</summary>
    private static RenderFragment TightCell(ApptHoursTravelRowDto r) => __b =>
    {
        if (r.TightCount == 0) { __b.AddMarkupContent(0, "<span class=\"hrl-none\">None</span>"); return; }
        __b.OpenElement(1, "span"); __b.AddAttribute(2, "class", "hrl-two");
        __b.AddAttribute(3, "title", GapsWords(r.TightCount) + " shorter than the travel");
        __b.OpenElement(4, "span"); __b.AddAttribute(5, "class", "hrl-h"); __b.AddAttribute(6, "data-tone", "bad");
        __b.AddContent(7, GapsWords(r.TightCount));
        __b.CloseElement(); __b.AddMarkupContent(8, "\r\n                ");
        __b.OpenElement(9, "span"); __b.AddAttribute(10, "class", "hrl-sub");
        __b.AddContent(11, DayChain.Minutes(r.ShortMinutes)); __b.AddContent(12, " short");
        __b.CloseElement(); __b.CloseElement();
    };
    /// <summary>The first gap still to fix from now on.</summary>
    private static RenderFragment NextCell(ApptHoursTravelRowDto r) => __b =>
    {
        if (NextToFix(r) is { } n)
        {
            __b.OpenElement(1, "span"); __b.AddAttribute(2, "class", "hrl-two hrl-start");
            __b.OpenElement(5, "span");
            __b.AddAttribute(6, "class", "dsg-v");
            __b.AddContent(7, n.NextStart.ToString("ddd d MMM", Nz)); __b.AddMarkupContent(8, " · before the ");
            __b.AddContent(9, RosterView.Clock(n.NextStart)); __b.AddContent(10, " shift");
            __b.CloseElement(); __b.AddMarkupContent(11, "\r\n                ");
            __b.OpenElement(12, "span"); __b.AddAttribute(13, "class", "hrl-sub");
            __b.AddAttribute(14, "data-tone", n.Fit == TravelFit.Tight ? "bad" : "warn");
            __b.AddContent(15, GridSpare.Words(n));
            __b.CloseElement(); __b.CloseElement();
        }
        else { __b.OpenElement(0, "span"); __b.AddAttribute(1, "class", "hrl-none");
            // AllRight decides between a row with nothing wrong and a row whose gaps to fix are
            // all in the past.
            __b.AddAttribute(2, "title", AllRight(r) ? "Every gap is right for its travel" : "The gaps to fix are behind today");
            __b.AddContent(3, AllRight(r) ? "Nothing to fix" : "None still to come"); __b.CloseElement(); }
    };
    private static string NextWords(ApptHoursTravelRowDto r) => NextToFix(r) is { } n
        ? $"{n.NextStart.ToString("ddd d MMM", Nz)} {RosterView.Clock(n.NextStart)}: {GridSpare.Words(n)}"
        : AllRight(r) ? "Nothing to fix" : "None still to come";
}

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.People;

public partial class HoursPane : ComponentBase, IDisposable
{
    /// <summary>A staffer's <b>Lunch</b> cell: a picker when the lunch can be changed, otherwise the chosen
    /// arrangement in words, with the days still needing a lunch or the pay words beneath.</summary>
    private RenderFragment LunchCell(ApptHoursAvailabilityRowDto r) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "hrl-two hrl-start");
        if (_avail?.CanChange == true)
        {
            builder.OpenComponent<DsPick>(2);
            builder.AddAttribute(3, "Class", "hrl-lunch");
            builder.AddAttribute(4, "Title", "How " + r.Name + " takes their lunch break");
            builder.AddAttribute(5, "Groups", LunchGroups);
            // A lunch that is not chosen is passed to the picker as "0", so the groups need a "0"
            // entry for the picker to show a selection.
            builder.AddAttribute(6, "Value", ((int?)r.Lunch ?? 0).ToString());
            builder.AddAttribute(7, "Text", LunchRules.Words(r.Lunch));
            // The row is captured here, so the change applies to the row this cell was built from.
            builder.AddAttribute(8, "ValueChanged", EventCallback.Factory.Create<string>(this, (string v) => SaveLunchAsync(r, v)));
            builder.CloseComponent();
        }
        else if (r.Lunch == null)
        {
            builder.AddMarkupContent(9, "<span class=\"hrl-none\">Not chosen</span>");
        }
        else
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "dsg-v");
            builder.AddContent(12, LunchRules.Words(r.Lunch));
            builder.CloseElement();
        }
        // Days still needing a lunch take the place of the pay words; both are never shown
        // together.
        if (r.LunchDays.Count > 0)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "hrl-sub");
            builder.AddAttribute(15, "data-tone", "warn");
            builder.AddContent(16, LunchDaysWords(r));
            builder.CloseElement();
        }
        else if (LunchRules.PayWords(r.Lunch) is { } pay)
        {
            builder.OpenElement(17, "span");
            builder.AddAttribute(18, "class", "hrl-sub");
            builder.AddContent(19, pay);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>The steps an availability row offers: accepting an answered request, booking a lunch and
    /// opening the person's times.</summary>
    private RenderFragment AvailStep(ApptHoursAvailabilityRowDto r) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "hrl-steps");
        // Accept: offered to a manager once the request has been answered.
        if (_avail?.CanChange == true && Answered(r))
        {
            builder.OpenComponent<DsButtonOutlinePrimary>(2);
            builder.AddAttribute(3, "Label", "Accept");
            builder.AddAttribute(4, "Size", "band");
            builder.AddAttribute(5, "Title", r.Name + "'s times are entered: the request is done");
            builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create(this, () => AcceptAnswerAsync(r)));
            builder.CloseComponent();
        }
        // Book lunch: for the first day still needing one, while the lunch can be changed.
        if (OnBookLunch.HasDelegate)
        {
            // Nested under the delegate check so that the button only appears where a host handles
            // booking, and only while lunches can be changed.
            if (_avail?.CanChange == true && r.LunchDays.Count > 0)
            {
                // Only the earliest listed day is offered; the others are booked one at a time as
                // each one is cleared from the list.
                var day = r.LunchDays[0];
                builder.OpenComponent<DsButtonOutlinePrimary>(7);
                builder.AddAttribute(8, "Label", "Book lunch…");
                builder.AddAttribute(9, "Size", "band");
                builder.AddAttribute(10, "Title", "A lunch break for " + r.Name + " on " + day.ToString("dddd d MMMM", Nz));
                builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create(this, () => OnBookLunch.InvokeAsync((r.PersonId, day))));
                builder.CloseComponent();
            }
        }
        if (OnAvailability.HasDelegate)
        {
            builder.OpenComponent<DsButtonControl>(12);
            builder.AddAttribute(13, "Label", "Times…");
            builder.AddAttribute(14, "Size", "band");
            builder.AddAttribute(15, "Title", r.Name + "'s availability");
            builder.AddAttribute(16, "OnClick", EventCallback.Factory.Create(this, () => OnAvailability.InvokeAsync(r.PersonId)));
            builder.CloseComponent();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Checked in a fixed order, so when several view flags are set the earliest one in the chain
    /// wins; with none set the view falls back to the clients view.
    /// </summary>
    private string View => _overview ? OverviewKey : _travel ? TravelKey : _availability ? AvailabilityKey : _matches ? MatchesKey : _staff ? StaffKey : ClientsKey;

    /// <summary>
    /// A null count shows no badge on a segment, so zero is turned into null rather than shown as
    /// "0".
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> ViewSegments => [
        new(OverviewKey, "Overview"),
        new(StaffKey, "Staff"),
        new(ClientsKey, "Clients"),
        new(MatchesKey, "Matches", MatchRows.Count > 0 ? MatchRows.Count : null),
        new(AvailabilityKey, "Availability", AvailRows.Count(Waits) > 0 ? AvailRows.Count(Waits) : null),
        new(TravelKey, "Travel", TravelRows.Count(r => NextToFix(r) != null) > 0 ? TravelRows.Count(r => NextToFix(r) != null) : null),
    ];

    /// <summary>The client lines that want cover or have nobody free.</summary>
    private List<ApptPeopleHoursLineDto> MatchRows => LineCardRows.Where(r => r.Status is
        ClientHoursStatus.WantsCover or ClientHoursStatus.NobodyFree).ToList();

    /// <summary>The match rows the quick filter shows.</summary>
    private List<ApptPeopleHoursLineDto> MatchShown => _quick switch
    {
        MatchedKey => MatchRows.Where(r => r.Matches.Count > 0).ToList(),
        UnmatchedKey => MatchRows.Where(r => r.Matches.Count == 0).ToList(),
        _ => MatchRows,
    };

    /// <summary>The quick filter on the match rows, by whether somebody was found.</summary>
    private List<DsSegmentScope.Segment> MatchSegments
    {
        get
        {
            // Read once, since each read of MatchRows filters the card rows again.
            var rows = MatchRows;
            return
            [
                new(AllKey, "All", rows.Count),
                new(MatchedKey, "With a match", rows.Count(r => r.Matches.Count > 0), Tone: "good"),
                new(UnmatchedKey, "No match", rows.Count(r => r.Matches.Count == 0), Tone: "bad"),
            ];
        }
    }

    /// <summary>Books a shift for a client with a matched worker (unset hides the button).</summary>
    [Parameter] public EventCallback<(int ClientId, int WorkerId)> OnBook { get; set; }

    /// <summary>Offers a line's open hours in Cover (unset hides the button).</summary>
    [Parameter] public EventCallback OnCover { get; set; }

    /// <summary>
    /// With no positive room hours known, the words fall back to "under their hours" rather than
    /// giving a figure.
    /// </summary>
    private static string MatchWhy(ApptHoursMatchDto m) =>
        m.Knows + (m.RoomHours is > 0 ? " · " + PanelHours.H(m.RoomHours.Value) + " under" : " · under their hours")
        + (m.SameTeam ? " · same team" : "");

    /// <summary>
    /// A negative difference means hours still to find, so it is flipped to a positive amount and
    /// anything over plan clamps to zero; a difference of -6.5 gives 6.5 to find, a difference of 2
    /// gives 0. A missing difference counts as nothing to find.
    /// </summary>
    private static double ToFind(ApptPeopleHoursLineDto r) => Math.Max(0, -(r.DifferenceHours ?? 0));

    private static RenderFragment FindCell(ApptPeopleHoursLineDto r) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "hrl-two");
        builder.AddContent(2, Hours(ToFind(r), true));
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "hrl-sub");
        builder.AddContent(5, PanelHours.H(r.RosteredHours));
        builder.AddContent(6, " of ");
        // A line with no planned hours reads as "of 0".
        builder.AddContent(7, PanelHours.H(r.PlannedHours.GetValueOrDefault()));
        builder.CloseElement();
        builder.CloseElement();
    };

    private static RenderFragment AlsoCell(ApptPeopleHoursLineDto r) => builder =>
    {
        // The first match is the one the Book button uses, so only the remaining matches are
        // listed here; with one match or none the cell is empty.
        var also = r.Matches.Skip(1).ToList();
        var names = string.Join(", ", also.Select(m => m.Name));
        var why = string.Join(" · ", also.Select(m => m.Name + ": " + MatchWhy(m)));
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "hrl-also");
        builder.AddAttribute(2, "title", why);
        builder.AddContent(3, names);
        builder.CloseElement();
    };

    private RenderFragment StepCell(ApptPeopleHoursLineDto r) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "hrl-steps");
        // A line with open hours can be offered in the Cover board.
        if (OnCover.HasDelegate && r.OpenHours > 0)
        {
            builder.OpenComponent<DsButtonControl>(2);
            builder.AddAttribute(3, "Label", "Offer in Cover");
            builder.AddAttribute(4, "Size", "band");
            builder.AddAttribute(5, "Title", "This line has open shifts: offer one in Cover");
            builder.AddAttribute(6, "OnClick", EventCallback.Factory.Create(this, () => OnCover.InvokeAsync()));
            builder.CloseComponent();
        }
        if (OnBook.HasDelegate)
        {
            // Books with the best match; a line without a match gets no button.
            var best = r.Matches.FirstOrDefault();
            if (best != null)
            {
                builder.OpenComponent<DsButtonOutlinePrimary>(7);
                builder.AddAttribute(8, "Label", "Book…");
                builder.AddAttribute(9, "Size", "band");
                builder.AddAttribute(10, "Title", "New shift for " + r.Name + " with " + best.Name);
                builder.AddAttribute(11, "OnClick", EventCallback.Factory.Create(this, () => OnBook.InvokeAsync((r.ClientId, best.WorkerId))));
                builder.CloseComponent();
            }
        }
        builder.CloseElement();
    };

    /// <summary>The match rows as a carousel, the most hours to find first.</summary>
    private RenderFragment MatchCard() => builder =>
    {
        builder.OpenComponent<HoursMatchCarousel>(0);
        // Sorted by hours to find, highest first, with the name breaking ties so that equal rows
        // keep a steady order between renders.
        builder.AddAttribute(1, "Rows", (IReadOnlyList<ApptPeopleHoursLineDto>)MatchRows.OrderByDescending(ToFind).ThenBy(r => r.Name).ToList());
        builder.AddAttribute(2, "OnOpenLine", EventCallback.Factory.Create<ApptPeopleHoursLineDto>(this, OpenLine));
        builder.AddAttribute(3, "OnBook", OnBook);
        builder.AddAttribute(4, "OnCover", OnCover);
        builder.AddAttribute(5, "OnAll", EventCallback.Factory.Create(this, () => { PickView(MatchesKey); }));
        builder.CloseComponent();
    };

    /// <summary>The <b>staff</b> rows on the view's filters, for the cards.</summary>
    private List<ApptPeopleHoursStaffDto> StaffCardRows => CardRows(_staffRows, _staffFilters, _staffColumns);

    /// <summary>The <b>clients</b> rows on the view's filters, for the cards.</summary>
    private List<ApptPeopleHoursLineDto> LineCardRows => CardRows(_lineRows, _lineFilters, _lineColumns);

    /// <summary>The band segments for the staff or the clients view, with an <b>All</b> first, counted by
    /// band key (<see cref="PeopleHoursWords"/>); a band shows when it is measured or has rows.</summary>
    private List<DsSegmentScope.Segment> BandSegments(bool staff)
    {
        var bands = staff ? StaffBands : LineBands;
        // Only the chosen side is built; the other side stays an empty list, so its counts never
        // run.
        var staffRows = staff ? StaffCardRows : new List<ApptPeopleHoursStaffDto>();
        var lineRows = staff ? new List<ApptPeopleHoursLineDto>() : LineCardRows;
        // Counts are taken for every band, including those with no rows, so that the lookups below
        // always find a key.
        var counts = bands.ToDictionary(b => b.Key, b => staff
                ? staffRows.Count(r => PeopleHoursWords.StaffKey(r.Status) == b.Key)
                : lineRows.Count(r => PeopleHoursWords.LineKey(r.Status) == b.Key));
        // "All" counts every filtered row, so a row whose status maps to no listed band is still
        // counted there.
        return new List<DsSegmentScope.Segment> { new(AllKey, "All", staff ? staffRows.Count : lineRows.Count) }
            .Concat(bands.Where(b => b.Measured || counts[b.Key] > 0)
                .Select(b => new DsSegmentScope.Segment(b.Key, b.Word, counts[b.Key], Tone: b.Tone)))
            .ToList();
    }
}

using Raldalio.Application.DTOs.Property;
using Raldalio.Client.Property;
using Raldalio.Core.Property;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Property;

/// <summary>
/// Pool-car bookings as one sheet. Each row is one booking that falls inside
/// the shown dates. The grid handles sorting, filtering and grouping.
/// </summary>
public class PropCarsSheet : ComponentBase
{
    [Parameter, EditorRequired] public PropertyIndex Index { get; set; } = null!;

    /// <summary>The bookings to draw from. Only those that overlap the shown
    /// span become rows.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<PropertyBookingDto> Bookings { get; set; } = Array.Empty<PropertyBookingDto>();

    /// <summary>Start of the shown span. Any booking that overlaps the span
    /// lands here.</summary>
    [Parameter, EditorRequired] public DateTime From { get; set; }
    /// <summary>End of the shown span. Any booking that overlaps the span
    /// lands here.</summary>
    [Parameter, EditorRequired] public DateTime To { get; set; }

    /// <summary>Open the booking behind a row.</summary>
    [Parameter] public EventCallback<PropertyBookingDto> OnOpen { get; set; }

    /// <summary>One sheet row: the booking, plus the car's plate, model and
    /// office.</summary>
    public sealed record Row(PropertyBookingDto Booking, string Plate, string Model, string Office);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pp-gridslot");
        builder.OpenComponent<DsDataGrid<Row>>(2);
        builder.AddComponentParameter(3, "StateKey", "property.cars.sheet");
        builder.AddComponentParameter(4, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(5, "Columns", _columns);
        builder.AddComponentParameter(6, "Rows", (IReadOnlyList<Row>)Rows);
        // Rows are keyed by booking id, so two bookings sharing an id would collide in the grid.
        builder.AddComponentParameter(7, "RowKey", (Func<Row, object>)(r => r.Booking.Id));
        // A row click hands the booking, not the row, to the caller.
        builder.AddComponentParameter(8, "OnRowClick", EventCallback.Factory.Create<Row>(this, r => OnOpen.InvokeAsync(r.Booking)));
        // Sorting starts on the "from" column key; renaming that key means changing it here too.
        builder.AddComponentParameter(9, "InitialSort", new GridSort("from", false));
        builder.AddComponentParameter(10, "CountNoun", new GridCountNoun("booking", "bookings"));
        builder.AddComponentParameter(11, "SearchPlaceholder", "Search car, person or purpose");
        builder.AddComponentParameter(12, "EmptyTitle", "No bookings");
        builder.AddComponentParameter(13, "EmptyNote", "No pool car is booked in these dates. Move the dates, or choose All offices.");
        // Keying the grid on the span's two dates rebuilds it whenever the dates move, so grid
        // state held for the old span does not carry over; changing the key format changes when
        // that reset happens.
        builder.SetKey($"{From:yyyyMMdd}-{To:yyyyMMdd}");
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>One row for each booking in the span. The car's plate, model
    /// and office come from the index, with the booking's own plate as a
    /// fallback.</summary>
    private List<Row> Rows => PropertyCarViews.InSpan(Bookings, From, To)
        .Select(b =>
        {
            // Rows are rebuilt from the index on every read of this property, so each render looks
            // the car up again for every booking in the span.
            var car = Index.Item(b.CarItemId);
            // When the index has no car for the booking, the plate falls back to the booking's own
            // plate, the model is left empty and the office name is looked up with a null id.
            return new Row(b, car?.Ident ?? b.CarIdent, car?.Model ?? "", Index.OfficeName(car?.OfficeId));
        })
        .ToList();

    /// <summary>Short day and time.</summary>
    private static string Stamp(DateTime t) =>
        $"{PropertyRules.DayShort(t)}, {PropertyRules.Time(t)}";

    /// <summary>How long the booking runs — the column least like anything in a
    /// database, and the one a desk wants first.</summary>
    private static string Length(PropertyBookingDto b)
    {
        var span = b.End - b.Start;
        // Anything from exactly 24 hours upward counts in days, so a full day shows "1 days" from
        // the day format, not "24 h".
        if (span.TotalHours >= 24)
            return $"{span.TotalDays:0.#} days";
        // Whole hours print without a decimal, so 2 hours shows "2 h" while 90 minutes shows "1.5
        // h". A span of 24 hours or more goes to days instead, so 36 hours shows "1.5 days".
        return span.TotalMinutes % 60 == 0 ? $"{span.TotalHours:0} h" : $"{span.TotalHours:0.#} h";
    }

    /// <summary>When the keys changed hands, with the odometer reading if one
    /// was recorded.</summary>
    private static string Trip(DateTime? at, int? km)
    {
        // With no time recorded the cell stays empty and any odometer reading is dropped with it.
        if (at is not { } t) return "";
        // The reading uses group separators, so 12345 shows as "12,345 km" under an English
        // culture.
        var odo = km is { } k ? $" · {k:N0} km" : "";
        return Stamp(t) + odo;
    }

    /// <summary>Two values stacked in one cell: the main one, with a smaller
    /// one under it when there is one.
    /// <paramref name="mono"/> sets the top value in the monospace style.</summary>
    private static RenderFragment Two(string top, string sub, bool mono = false) => builder =>
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "pcs-two");
        builder.OpenElement(2, "span");
        // Passing null for the class leaves the attribute off instead of writing an empty one.
        builder.AddAttribute(3, "class", mono ? "pc-mono" : null);
        builder.AddContent(4, top);
        builder.CloseElement();
        // The second line is left out for a null or empty value, so a car with no model shows only
        // its plate.
        if (!string.IsNullOrEmpty(sub))
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "pc-k");
            builder.AddContent(7, sub);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>
    /// The columns are built once per component and lambdas that reach each row, so they stay valid
    /// when bookings or dates change.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<Row>> _columns =
    [
        new GridColumn<Row>
        {
            Key = "car", FilterSection = "What", Label = "Car", Width = "minmax(150px,0.8fr)",
            Filter = true, Groupable = true, Noun = "car",
            Value = r => r.Plate,
            Sub   = r => r.Model,
            Render = r => Two(r.Plate, r.Model, mono: true),
        },
        new GridColumn<Row>
        {
            Key = "by", FilterSection = "Who", Label = "Booked by", Width = "minmax(160px,1fr)",
            // A name, so a list of people to tick rather than a free-text filter box.
            FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "person",
            Value = r => r.Booking.BookedBy,
        },
        new GridColumn<Row>
        {
            Key = "from", Label = "From", Width = "minmax(160px,0.8fr)",
            Value = r => Stamp(r.Booking.Start),
            SortValue  = r => r.Booking.Start.Ticks,
            SortLabels = ("earliest first", "latest first"),
            Noun = "time", Groupable = false,
        },
        new GridColumn<Row>
        {
            Key = "to", Label = "To", Width = "minmax(160px,0.8fr)",
            Value = r => Stamp(r.Booking.End),
            SortValue  = r => r.Booking.End.Ticks,
            SortLabels = ("earliest first", "latest first"),
            Noun = "time", Groupable = false,
        },
        new GridColumn<Row>
        {
            Key = "length", Label = "Length", Width = "minmax(80px,0.4fr)",
            Value = r => Length(r.Booking),
            SortValue  = r => (r.Booking.End - r.Booking.Start).Ticks,
            SortLabels = ("shortest first", "longest first"),
            Noun = "length", Groupable = false, Tone = "muted",
        },
        new GridColumn<Row>
        {
            Key = "purpose", Label = "Purpose", Width = "minmax(180px,1.2fr)",
            Value = r => r.Booking.Purpose,
            Noun = "purpose", Groupable = false,
        },
        new GridColumn<Row>
        {
            Key = "state", FilterSection = "Status", Label = "Status", Width = "minmax(130px,0.6fr)",
            Filter = true, Groupable = true, Noun = "status",
            Value  = r => PropertyBookingRules.StateWord(r.Booking),
            // The status word carries its tone as a data attribute, so the
            // styling can tint it while the word still says it in writing.
            Render = r => builder =>
            {
                // The tone and the word come from separate calls on the same booking, so both must
                // agree for the tint to match the text.
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "pcs-state");
                builder.AddAttribute(2, "data-tone", PropertyBookingRules.Tone(r.Booking));
                builder.AddContent(3, PropertyBookingRules.StateWord(r.Booking));
                builder.CloseElement();
                builder.AddContent(4, " ");
            },
        },
        new GridColumn<Row>
        {
            Key = "picked", Label = "Picked up", Width = "minmax(170px,0.8fr)",
            Value = r => Trip(r.Booking.PickedUpAt, r.Booking.PickupOdometer),
            SortValue  = r => r.Booking.PickedUpAt?.Ticks ?? 0,
            SortLabels = ("earliest first", "latest first"),
            Noun = "pick-up", Groupable = false, Tone = "muted",
        },
        new GridColumn<Row>
        {
            Key = "returned", Label = "Returned", Width = "minmax(170px,0.8fr)",
            Value = r => Trip(r.Booking.ReturnedAt, r.Booking.ReturnOdometer),
            SortValue  = r => r.Booking.ReturnedAt?.Ticks ?? 0,
            SortLabels = ("earliest first", "latest first"),
            Noun = "return", Groupable = false, Tone = "muted",
        },
        new GridColumn<Row>
        {
            Key = "office", FilterSection = "Where", Label = "Office", Width = "minmax(120px,0.6fr)",
            Filter = true, Groupable = true, Noun = "office", Tone = "muted",
            Value = r => r.Office,
        },
        GridColumn<Row>.RecordId(r => r.Booking.Id),
    ];
}

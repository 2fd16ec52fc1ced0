using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// Pool car bookings for one day, drawn as bands on the roster timeline.
public static class GridCars
{
    /// Height of one booking's label line within the roster grid.
    public static double PitchFor(CardMetrics metrics) => metrics.LinePx + 6;

    /// <summary>
    /// Default stack offset between overlapping bands, in px.
    /// </summary>
    public const double LabelPx = 20;
    public const double LabelPadPx = 6;
    /// <summary>
    /// Once six lines are taken, later bands share the sixth line and may overlap.
    /// </summary>
    public const int MaxStack = 6;

    /// The bookings of each picked car that overlap a day, in start order. Bands overlapping in
    /// time are pushed down a line rather than drawn on top of one another.
    public static IReadOnlyList<Band> On(DateTime day, ApptPoolCarsDto cars, IReadOnlySet<int> picked, double quarterPx, double labelPx = LabelPx)
    {
        // A null DTO, or no cars picked, gives an empty list.
        if (cars is null || picked.Count == 0) return [];
        var from = day.Date;
        var near = cars.Cars.Where(c => picked.Contains(c.PropertyItemId))
            .SelectMany(c => c.Bookings.Where(b => b.Start < from.AddDays(1) && b.End > from).Select(b => (Car: c, Booking: b)))
            .OrderBy(x => x.Booking.Start).ThenBy(x => x.Car.Rego, StringComparer.Ordinal).ToList();
        // Two bookings that start close together land on separate lines rather than one drawn
        // over the other, up to the stacking limit.
        var occupied = new List<double>();
        var bands = new List<Band>();
        foreach (var (car, b) in near)
        {
            var a = RosterGeometry.MinutesInto(from, b.Start);
            // Bookings crossing midnight give minutes outside 0 to 1440, since MinutesInto is not
            // shown to clip them.
            var z = RosterGeometry.MinutesInto(from, b.End);
            var top = RosterGeometry.Px(a, quarterPx);
            var stack = 0;
            while (stack < MaxStack && occupied.Any(p => Math.Abs(p - (top + stack * labelPx)) < labelPx)) stack++;
            occupied.Add(top + stack * labelPx);
            // A blank booker adds no trailing separator to the label.
            var who = string.IsNullOrWhiteSpace(b.Who) ? "" : " · " + b.Who;
            bands.Add(new Band(car.PropertyItemId, car.Rego, car.Colour, a, z, stack, car.Rego + who, car.Rego + who + " · " + (b.AllDay ? "all day " : "") + RosterView.Span(b.Start, b.End)));
        }
        return bands;
    }

    public sealed record Band(int CarId, string Rego, string? Colour, double Start, double End, int Stack, string Label, string Tip)
    {
        public double TopPx(double quarterPx) => RosterGeometry.TopPx(Start, quarterPx);
        public double HeightPx(double quarterPx) => RosterGeometry.HeightPx(End - Start, quarterPx);
    }

    /// The trimmed, lower-cased form a car's colour is matched on, or nothing for a blank one.
    public static string? Key(string? colour) => string.IsNullOrWhiteSpace(colour) ? null : colour.Trim().ToLower(System.Globalization.CultureInfo.InvariantCulture);
}

using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;

namespace Raldalio.Client.Appointments;

/// <summary>How the spare time between two shifts is shown on the roster.</summary>
public static class GridSpare
{
    /// <summary>The car's full width, and the least a car may shrink to; a gap
    /// narrower than that is squeezed.</summary>
    public const double CarPx0 = 22, CarLeastPx = 10;

    /// <summary>The car's width at the seam between two shifts.</summary>
    public const double SeamCarPx = 18;

    /// <summary>Just the gap's size, for the drop a hover is about.</summary>
    public static string SpareWords(ApptSpareDto s) => DayChain.Minutes(s.Minutes) + " spare";

    /// <summary>When the worker could start if this is a travel gap.</summary>
    public static string CouldWords(ApptSpareDto s) => "could start " + RosterView.Clock(s.CouldStart);

    /// <summary>The gap's own size plus what it fits, for the rows of the bubble that
    /// follows the pointer.</summary>
    public static string Words(ApptSpareDto s) => FitWords(s) + DriveWords(s);

    /// <summary>
    /// The drive is shown only when it is known, positive and shorter than the travel it is counted
    /// as. An equal or longer drive adds nothing.
    /// </summary>
    private static string DriveWords(ApptSpareDto s) => s.DriveMinutes is { } d && d > 0 && d < s.TravelMinutes
        ? " · a " + DayChain.Minutes(d) + " drive, counted as " + DayChain.Minutes(s.TravelMinutes)
        : "";

    private static string FitWords(ApptSpareDto s) => s.Fit switch
    {
        TravelFit.Road => DayChain.Minutes(s.TravelMinutes) + " travel · the gap is right",
        TravelFit.Tight => s.GapMinutes < s.TravelMinutes
            ? $"{DayChain.Minutes(Math.Max(s.GapMinutes, 0))} gap for {DayChain.Minutes(s.TravelMinutes)} travel · " +
              DayChain.Minutes(s.TravelMinutes - Math.Max(s.GapMinutes, 0)) + " short"
            : DayChain.Minutes(s.GapMinutes) + " gap for " + DayChain.Minutes(s.TravelMinutes) + " travel · too tight",
        _ => SpareWords(s) + " · " + CouldWords(s),
    };

    /// <summary>Where the gap ends: the next shift's start, never before the gap's own
    /// start, or the end plus the travel when the next start is not known.</summary>
    private static DateTime Next(ApptSpareDto s) => s.NextStart != default
        ? (s.NextStart < s.From ? s.From : s.NextStart)
        : s.To.AddMinutes(Math.Max(0, s.TravelMinutes));

    /// <summary>The bubble's first line, by what it is.</summary>
    public static string FitHead(TravelFit fit) => fit switch
    {
        TravelFit.Road => "The gap is right for the drive",
        TravelFit.Tight => "Too tight for the drive",
        _ => "Spare time before the next shift",
    };

    /// <summary>The bubble's rows for a shift: the travel that ends where it starts and
    /// the travel that begins where it ends.</summary>
    public static IReadOnlyList<RosterHover.Row> HoverRows(
        IReadOnlyList<Band> bands, DateTime start, DateTime end)
    {
        if (bands.Count == 0) return [];

        var rows = new List<RosterHover.Row>(2);
        // Rows are matched by exact time equality: a band ending at this shift's start is the
        // travel before it, and one starting at its end is the travel after it. Only the first
        // match of each is used.
        if (bands.FirstOrDefault(b => b.NextStart == start) is { } road)
            rows.Add(new("Travel before", road.Label));
        if (bands.FirstOrDefault(b => b.PrevEnd == end) is { } road2)
            rows.Add(new("Travel after", road2.Label));
        return rows;
    }

    /// <summary>Every spare stretch on this worker's day.</summary>
    public static IReadOnlyList<Band> On(
        DateTime day, int personId, IReadOnlyList<ApptSpareDto> spares)
    {
        // A null or empty list gives no bands.
        if (spares is not { Count: > 0 }) return [];
        var d = day.Date;
        return spares
            .Where(s => s.WorkerId == personId && !s.Explained
                && s.From >= d && s.To <= d.AddDays(1)
                && Next(s) >= s.From)
            .Select(s =>
            {
                double top = RosterGeometry.MinutesInto(d, s.From);
                // The next start can fall after midnight; capping at 1440 keeps the gap inside
                // this day's column.
                double bottom = Math.Min(RosterGeometry.MinutesInto(d, Next(s)), 1440);
                return new Band(top, RosterGeometry.MinutesInto(d, s.To), Words(s), SpareWords(s), CouldWords(s))
                {
                    GapEnd = bottom, Fit = s.Fit,
                    RoadEnd = Math.Min(top + Math.Max(0, s.TravelMinutes), bottom),
                    PrevEnd = s.From, NextStart = Next(s), Gap = s,
                };
            })
            .ToList();
    }

    /// <param name="Label">The gap's own size plus what it fits.</param>
    /// <param name="Spare">Just the gap's own size, for the drop a hover is about.</param>
    /// <param name="Could">When the worker could start if this is a travel gap.</param>
    public sealed record Band(double Start, double End, string Label,
        string Spare = "", string Could = "")
    {
        /// <summary>Where the travel stretch ends, by minutes into the day.</summary>
        public double RoadEnd { get; init; }

        /// <summary>Where the next shift begins, by minutes into the day.</summary>
        public double GapEnd { get; init; }

        /// <summary>When the shift before the gap ends.</summary>
        public DateTime PrevEnd { get; init; }

        /// <summary>When the shift after the gap starts.</summary>
        public DateTime NextStart { get; init; }

        /// <summary>The worker's gap between the two shifts.</summary>
        public ApptSpareDto Gap { get; init; }

        public TravelFit Fit { get; init; } = TravelFit.Loose;

        public bool Right => Fit == TravelFit.Road;

        #region Where a band is drawn, in roster px

        /// <summary>The travel stretch; nothing when there is no road to show.</summary>
        public double RoadPx(double quarterPx)
        {
            // When the road ends at or before the start, this gives zero height, so nothing is
            // drawn.
            return RosterGeometry.Px(Math.Max(RoadEnd - Start, 0), quarterPx);
        }

        /// <summary>The whole gap between the two shifts.</summary>
        private double GapPx(double quarterPx)
        {
            return RosterGeometry.Px(Math.Max(GapEnd - Start, 0), quarterPx);
        }

        /// <summary>The car's width at the current size: as the gap shortens, the car
        /// shrinks to keep a ring of the gap around it, down to
        /// <see cref="CarLeastPx"/>.</summary>
        public double CarPx(double quarterPx) => Math.Clamp(GapPx(quarterPx) - 2, CarLeastPx, CarPx0);

        /// <summary>Less than a car wide: the gap reads as a thin line.</summary>
        public bool Squeezed(double quarterPx) => GapPx(quarterPx) < CarLeastPx;

        /// <summary>The middle of the gap between the two shifts.</summary>
        public double SeamPx(double quarterPx) => TopPx(quarterPx) + GapPx(quarterPx) / 2;

        /// <summary>The car's middle: the middle of the road stretch, kept inside the
        /// gap, or the gap's middle when the gap is no wider than the car.</summary>
        public double CarMidPx(double quarterPx)
        {
            double top = TopPx(quarterPx), car = CarPx(quarterPx) / 2;
            double gap = GapPx(quarterPx);
            double mid = top + RoadPx(quarterPx) / 2;
            // When the gap is no wider than the car, the clamp bounds would cross (top + car above
            // top + gap - car), so the car is simply centred in the gap.
            return gap <= car * 2
                ? top + gap / 2
                : Math.Clamp(mid, top + car, top + gap - car);
        }

        public double TopPx(double quarterPx) => RosterGeometry.Px(Start, quarterPx);
        public double HeightPx(double quarterPx) => RosterGeometry.Px(End - Start, quarterPx);
        public double MiddlePx(double quarterPx) => TopPx(quarterPx) + HeightPx(quarterPx) / 2;

        #endregion
    }
}

using Raldalio.Client.Appointments;

namespace Raldalio.Tests.Client.Rules;

/// <summary>How the roster grid places a shift on its days and reads a drag or a click (job 29).</summary>
public class RosterGridTests
{
    private static readonly DateTime Day = new(2026, 3, 2);

    private static LayoutVisit Visit(DateTime start, DateTime end, string key = "s1") =>
        new() { Key = key, Start = start, End = end };

    [Fact]
    public void A_shift_over_midnight_is_one_piece_on_each_day()
    {
        var v = Visit(Day.AddHours(22), Day.AddDays(1).AddHours(6));
        var first = RosterGeometry.PieceOn(Day, v)!;
        var second = RosterGeometry.PieceOn(Day.AddDays(1), v)!;
        Assert.Equal((1320d, 1440d), (first.Start, first.End));
        Assert.Equal((0d, 360d), (second.Start, second.End));
        Assert.True(second.Continued);
    }

    [Fact]
    public void A_shift_ending_at_midnight_has_no_piece_on_the_next_day() =>
        Assert.Null(RosterGeometry.PieceOn(Day.AddDays(1), Visit(Day.AddHours(20), Day.AddDays(1))));

    [Fact]
    public void A_removed_shift_is_not_drawn() =>
        Assert.Empty(RosterGeometry.PiecesOn(Day, [Visit(Day.AddHours(9), Day.AddHours(10)) with { Phase = VisitPhase.Removed }]));

    [Theory]
    [InlineData(200, 200, 150, 180)]    // a click-drag is at least one step long
    [InlineData(400, 100, 60, 300)]     // dragged upwards
    [InlineData(1940, 1940, 1410, 1440)] // never off the end of the day
    public void A_drag_snaps_to_the_zooms_steps(double fromPx, double toPx, double from, double to) =>
        Assert.Equal((from, to), RosterGeometry.DragSpan(fromPx, toPx, 20));

    [Theory]
    [InlineData(100, 60)]
    [InlineData(5000, 1410)]
    public void A_click_starts_at_its_half_hour(double y, double minutes) =>
        Assert.Equal(minutes, RosterGeometry.ClickAt(y, 20));
}

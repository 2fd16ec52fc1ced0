/*
 * Covers three roster helpers: pattern keys carrying a series number and an optional day, the
 * joining of leave zones against shifts, and the late check-in verdict for attendance.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;

namespace Raldalio.Tests.Client.Rules;

/// <summary>Availability, leave and attendance as the roster reads them (jobs 30, 31).</summary>
public class AvailabilityRulesTests
{
    private static readonly DateTime Day = new(2026, 8, 10);

    /// <summary>
    /// A key is b, a series number, then optionally a colon and an eight-digit yyyyMMdd day. With a
    /// seven-digit day the series still reads but no date does, and a key not starting with b, or
    /// with no number, gives neither.
    /// </summary>
    [Theory]
    [InlineData("b7:20260810", 7, "2026-08-10")]
    [InlineData("b7", 7, null)]
    [InlineData("b7:2026081", 7, null)]
    [InlineData("a7", null, null)]
    [InlineData("b", null, null)]
    public void A_pattern_key_names_its_series_and_day(string key, int? series, string? day)
    {
        Assert.Equal(series, AvailabilityKeys.SeriesOf(key));
        Assert.Equal(day is null ? null : DateTime.Parse(day), AvailabilityKeys.DateOf(key));
    }

    [Fact]
    public void A_day_key_reads_back_as_what_was_saved() =>
        Assert.Equal(Day, AvailabilityKeys.DateOf(AvailabilityKeys.BlockDay(12, Day)));

    private static LayoutZone Leave(double fromHour, double toHour, bool paid) => new()
    {
        Kind = ZoneKind.Leave, PersonId = 3, Start = Day.AddHours(fromHour), End = Day.AddHours(toHour), Paid = paid,
        Label = paid ? "Annual leave" : "Unpaid leave",
    };

    [Fact]
    public void Paid_leave_is_cut_around_unpaid_leave()
    {
        // three days' paid leave, the middle day unpaid
        var zones = LeaveJoin.Joined([Leave(0, 72, true), Leave(24, 48, false)], [new ApptShiftCardDto()]);
        var paid = zones.Where(z => z.Paid).OrderBy(z => z.Start).Select(z => ((z.Start - Day).TotalHours, (z.End - Day).TotalHours));
        Assert.Equal([(0d, 24d), (48d, 72d)], paid);
    }

    [Fact]
    public void Leave_is_widened_to_its_day_only_where_no_work_stands_in_the_way()
    {
        // The person's only shift ends at 9, before the leave starts at 10. The leave keeps its
        // start and is stretched to midnight, and it is not pulled back over the morning where the
        // shift lies.
        var shift = new ApptShiftCardDto { WorkerId = 3, Start = Day.AddHours(7), End = Day.AddHours(9) };
        var z = Assert.Single(LeaveJoin.Joined([Leave(10, 16, true)], [shift]));
        Assert.Equal((Day.AddHours(10), Day.AddDays(1)), (z.Start, z.End));
    }

    [Theory]
    [InlineData(10, false)]   // the limit itself is not late
    [InlineData(11, true)]
    public void A_check_in_is_late_only_past_the_review_limit(int minutesLate, bool late)
    {
        // With a 9:00 start, 11 minutes is the first late value, so the review limit in force here
        // is 10 minutes.
        var a = new ApptAttendanceDto { InAt = Day.AddHours(9).AddMinutes(minutesLate) };
        Assert.Equal(late, AttendanceVerdicts.Of(a, Day.AddHours(9), Day.AddHours(12)).InLate);
    }
}

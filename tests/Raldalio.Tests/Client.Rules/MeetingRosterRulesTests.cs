/*
 * Checks how the meeting roster rules judge shifts that a meeting gets in the way of. It covers
 * which shift can simply be replaced, what limits a clash puts on moving a shift, the call line
 * that lists clients to ring, and how an overlap is measured. Every case is built from one fixed
 * meeting window.
 */
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client.Meetings;
using Raldalio.Core.Meetings;

namespace Raldalio.Tests.Client.Rules;

/// <summary>Who a meeting puts in the way and how each call reads (job 41).</summary>
public class MeetingRosterRulesTests
{
    /// <summary>
    /// The meeting runs 9:00am to 11:00am, so the expected words below come from these times: 30
    /// minutes before Start is 8:30am and 30 minutes after End is 11:30am.
    /// </summary>
    private static readonly DateTime Start = new(2026, 8, 10, 9, 0, 0), End = Start.AddHours(2);

    /// <summary>
    /// Names each client "C" plus its id, so client 1 reads as "C1" in the call line.
    /// </summary>
    private static MeetingAffectedClientDto Client(int id, string? phone) => new() { ClientId = id, Name = $"C{id}", Phone = phone };

    [Theory]
    [InlineData(0, 0, false, true)]
    [InlineData(0, 30, false, false)]
    [InlineData(-30, 0, false, false)]
    [InlineData(0, 0, true, false)]
    public void Only_a_clientless_shift_on_the_meetings_times_is_replaceable(int startShift, int endShift, bool client, bool replaceable)
    {
        // Moves the shift's start and end by the given minutes. Only zero on both leaves the shift
        // exactly on the meeting's times, and only that row with no client expects true.
        var r = new MeetingAffectedRowDto { Start = Start.AddMinutes(startShift), End = End.AddMinutes(endShift) };
        // A single client on the row is enough to make an exact-time shift not replaceable.
        if (client) r.Clients.Add(Client(1, null));
        Assert.Equal(replaceable, MeetingRosterRules.Replaceable(r, Start, End));
    }

    /// <summary>
    /// Each clash kind states only the limits it sets: Cut gives the end-by limit, Driven gives the
    /// start-from limit, Contains joins both with "or", and Clear gives null.
    /// </summary>
    [Theory]
    [InlineData(MeetingClash.Cut, "To be clear it would have to end by 8:30am")]
    [InlineData(MeetingClash.Driven, "To be clear it would have to start from 11:30am")]
    [InlineData(MeetingClash.Contains, "To be clear it would have to end by 8:30am or start from 11:30am")]
    [InlineData(MeetingClash.Clear, null)]
    public void Move_it_says_the_limits_the_clash_sets(MeetingClash clash, string? words) =>
        Assert.Equal(words, MeetingRosterRules.ToBeClear(new MeetingAffectedRowDto
        {
            Clash = clash, EndBy = Start.AddMinutes(-30), StartFrom = End.AddMinutes(30),
        }));

    [Fact]
    public void The_call_line_rings_each_client_once_and_skips_those_with_no_phone()
    {
        // Client 1 is on both rows but must be rung only once. Client 2 has no phone and is left
        // out, so the line holds C1 then C3, joined by "; ".
        var a = new MeetingAffectedRowDto { Clients = [Client(1, "021 1"), Client(2, null)] };
        var b = new MeetingAffectedRowDto { Clients = [Client(1, "021 1"), Client(3, "021 3")] };
        Assert.Equal("Ring C1 · 021 1; C3 · 021 3", MeetingRosterRules.CallLine([a, b]));
        // When every client on the rows lacks a phone there is nobody to ring, and the call line
        // is null, not empty text.
        Assert.Null(MeetingRosterRules.CallLine([new MeetingAffectedRowDto { Clients = [Client(2, null)] }]));
    }

    [Fact]
    public void The_overlap_counts_the_drive_to_the_venue()
    {
        // The shift runs 8:00 to 10:00 against a 9:00 to 11:00 meeting, so they share one hour.
        // Adding the 20-minute drive gives "1 h 20 min", and leaving 20 minutes before 9:00 gives
        // 8:40am.
        var r = new MeetingAffectedRowDto { Start = Start.AddHours(-1), End = Start.AddHours(1), DriveToVenueMinutes = 20 };
        var o = MeetingRosterRules.Overlap(r, Start, End);
        Assert.Equal("1 h 20 min", o.OverlapLabel);
        Assert.StartsWith("1 h 20 min of the shift is in the way: the staff member would have to leave by 8:40am", o.Words);
        // A shift from 12:00 to 1:00pm starts after the meeting ends, so there is no overlap and
        // Overlap is null.
        Assert.Null(MeetingRosterRules.Overlap(new MeetingAffectedRowDto { Start = End.AddHours(1), End = End.AddHours(2) }, Start, End).Overlap);
    }
}

/*
 * Checks that NoticeRules.Clock reads minutes since midnight as a 12-hour time and drops zero
 * minutes: 600 is 10 a.m. and 990 is 4:30 p.m.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Tests.Core;

public class NoticeRulesTests
{
    [Theory]
    [InlineData(600, "10 a.m.")]
    [InlineData(990, "4:30 p.m.")]
    public void Clock_reads_minutes_of_the_day_as_a_clock_time(int minutes, string words) =>
        Assert.Equal(words, NoticeRules.Clock(minutes));
}

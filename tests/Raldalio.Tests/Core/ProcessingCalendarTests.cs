/*
 * Checks how processing calendar tasks step between dates and which cycle key a record closes.
 */
using Raldalio.Core.Manager;

namespace Raldalio.Tests.Core;

public class ProcessingCalendarTests
{
    /// <summary>
    /// Single throws unless exactly one task has the key.
    /// </summary>
    static ProcessingTask Task(string key) => ProcessingCalendar.Tasks.Single(t => t.Key == key);

    /// <summary>
    /// The two pay days are a Tuesday and the Thursday after it, with 12 days on to the next
    /// Tuesday; a step of -1 goes back across that gap.
    /// </summary>
    [Theory]
    [InlineData("2026-03-03", 1, "2026-03-05")]   // Tuesday to the Thursday of the same pay week
    [InlineData("2026-03-05", 1, "2026-03-17")]   // Thursday to the next pay week's Tuesday
    [InlineData("2026-03-17", -1, "2026-03-05")]
    public void Pay_contractors_steps_between_its_two_pay_days(string from, int by, string to) =>
        Assert.Equal(DateTime.Parse(to), Task("pay-contractors").Step(DateTime.Parse(from), by));

    [Fact]
    public void A_weekly_task_steps_by_seven_days() =>
        Assert.Equal(new DateTime(2026, 3, 9), Task("admin-claims").Step(new DateTime(2026, 3, 2), 1));

    /// <summary>
    /// A record on the pay Tuesday, 3 March, in the period found from 2 March, closes that
    /// fortnight's Tuesday cycle.
    /// </summary>
    [Fact]
    public void Contractor_pay_recorded_on_the_pay_Tuesday_closes_the_Tuesday() =>
        Assert.Equal("fortnight-2026-03-03-tue", ProcessingCalendar.CycleKeyForRecord(Task("pay-contractors"),
            new DateTime(2026, 3, 3), ProcessingCalendar.PeriodFor(new DateTime(2026, 3, 3), new DateTime(2026, 3, 2), null)));
}

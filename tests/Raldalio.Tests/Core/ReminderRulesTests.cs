/*
 * Checks that ReminderRules.Roll moves a repeating due date on by its repeat until it lies after
 * today.
 */
using Raldalio.Core;
using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Tests.Core;

public class ReminderRulesTests
{
    /// <summary>
    /// Month ends clamp, so 31 January becomes 28 February monthly and 30 April quarterly. A due
    /// date equal to today still moves on: weekly 9 February goes to 16 February, and fortnightly
    /// 16 February goes to 2 March.
    /// </summary>
    [Theory]
    [InlineData(ReminderRepeat.Monthly, "2026-01-31", "2026-02-10", "2026-02-28")]
    [InlineData(ReminderRepeat.Quarterly, "2026-01-31", "2026-02-10", "2026-04-30")]
    [InlineData(ReminderRepeat.Yearly, "2025-03-01", "2026-02-10", "2026-03-01")]
    [InlineData(ReminderRepeat.Fortnightly, "2026-02-02", "2026-02-16", "2026-03-02")]
    [InlineData(ReminderRepeat.FourWeekly, "2026-02-02", "2026-02-10", "2026-03-02")]
    [InlineData(ReminderRepeat.Weekly, "2026-02-02", "2026-02-09", "2026-02-16")]
    public void Roll_goes_to_the_first_due_after_today(ReminderRepeat repeat, string due, string today, string next) =>
        Assert.Equal(DateTime.Parse(next), ReminderRules.Roll(DateTime.Parse(due), repeat, DateTime.Parse(today)));
}

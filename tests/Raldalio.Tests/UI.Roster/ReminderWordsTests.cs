/*
 * Checks two parts of ReminderWords. DuePicks builds the due-date choices from a fixed day, and
 * each choice recognises its own date only with its own by-flag. IsDueNow compares a reminder's
 * date and optional time with a given moment.
 */
using EvtaRel.UI.Manager;
using Raldalio.Application.DTOs.Manager;

namespace Raldalio.Tests.UI.Roster;

public class ReminderWordsTests
{
    // A Wednesday: this week ends on Friday the 13th, this month on the 31st.
    private static readonly DateTime Today = new(2026, 5, 6);

    [Theory]
    [InlineData("Today", false)]
    [InlineData("This week", true)]
    [InlineData("This month", true)]
    public void Due_picks_say_whether_the_date_is_a_by_date(string label, bool by)
    {
        var pick = ReminderWords.DuePicks(Today).Single(p => p.Label == label);

        Assert.Equal(by, pick.By);
        // IsPicked needs both the date and the flag to match, so the same date with the opposite
        // flag is not this pick.
        Assert.True(pick.IsPicked(pick.Date, by));
        Assert.False(pick.IsPicked(pick.Date, !by));
    }

    [Theory]
    [InlineData("2026-05-05", null, "2026-05-06 08:00", true)]
    [InlineData("2026-05-06", "09:30", "2026-05-06 09:29", false)]
    [InlineData("2026-05-06", "09:30", "2026-05-06 09:30", true)]
    [InlineData("2026-05-06", null, "2026-05-06 00:00", true)]
    [InlineData(null, null, "2026-05-06 23:00", false)]
    public void A_reminder_is_due_once_its_day_and_time_come(string? due, string? time, string now, bool dueNow)
    {
        // With no time the day counts from midnight, so 00:00 is already due. With 09:30, one
        // minute earlier is not yet due, and a reminder without a date is not due.
        var r = new PersonalReminderDto { DueDate = due is null ? null : DateTime.Parse(due), DueTime = time };

        Assert.Equal(dueNow, ReminderWords.IsDueNow(r, DateTime.Parse(now)));
    }
}

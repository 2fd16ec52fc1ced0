/*
 * Checks PendingTerminationRow.From and TerminationPrompt.Body. From turns a pending termination
 * into a row with urgency words and flags for whether it can be confirmed, is overdue, or has had
 * access end. Body words the confirm or withdraw prompt from that row. Every row is built against
 * a fixed today, with the clock set some hours into that day.
 */
using EvtaRel.UI.Payroll;
using Raldalio.Application.DTOs.Users;

namespace Raldalio.Tests.UI.Manager;

public class PendingTerminationRowTests
{
    private static readonly DateTime Today = new(2026, 3, 5);

    /// <summary>
    /// daysAway places the effective date relative to Today, and a negative value makes the request
    /// overdue. accessEndsAt is the access window that was kept, and may be absent.
    /// </summary>
    private static PendingTerminationRow Row(int daysAway, DateTime? accessEndsAt, DateTime now) =>
        PendingTerminationRow.From(new PendingTerminationDto
        {
            UserId = 7, FullName = "Ann Lee", EffectiveDate = Today.AddDays(daysAway), AccessEndsAt = accessEndsAt,
        }, Today, now);

    /// <summary>
    /// Before the effective date the row counts down and cannot be confirmed. On the effective date
    /// itself it can be confirmed, and it is still not overdue.
    /// </summary>
    [Theory]
    [InlineData(2, "access ends in 2 days", false)]
    [InlineData(1, "access ends tomorrow", false)]
    [InlineData(0, "access ends today", true)]
    public void Confirming_waits_for_the_effective_date(int daysAway, string urgency, bool canConfirm)
    {
        var row = Row(daysAway, null, Today.AddHours(9));

        Assert.Equal(urgency, row.Urgency);
        Assert.Equal(canConfirm, row.CanConfirm);
        Assert.False(row.IsOverdue);
    }

    [Fact]
    public void An_overdue_request_with_open_access_has_not_ended_and_the_prompt_warns()
    {
        // The effective date was yesterday, but access is kept until noon today and the clock
        // reads 9:00. So access has not ended yet, and the confirm prompt asks the manager to
        // wait.
        var row = Row(-1, Today.AddHours(12), Today.AddHours(9));

        Assert.True(row.IsOverdue);
        Assert.False(row.AccessEnded);
        Assert.Equal("access ends an hour after their last shift finishes", row.Urgency);
        Assert.Contains("Confirm it once that time has passed", TerminationPrompt.Body(row, confirming: true));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void An_overdue_request_whose_window_closed_or_was_never_kept_has_ended(bool windowKept)
    {
        // The request is two days overdue at 9:00. Access was either kept until 18:00 two days
        // before Today or never kept at all; both cases read as ended, and the withdraw prompt
        // says access comes back.
        var row = Row(-2, windowKept ? Today.AddHours(-30) : null, Today.AddHours(9));

        Assert.True(row.AccessEnded);
        Assert.Equal("access ended 2 days ago", row.Urgency);
        Assert.Contains("withdrawing gives it back", TerminationPrompt.Body(row, confirming: false));
    }
}

/*
 * Checks ApprovalChaseWords. A reminder is allowed only for a leader with an id and at least one
 * shift left. Due wording switches to the past tense once the given moment is later than the due
 * time.
 */
using EvtaRel.UI.Payroll;
using Raldalio.Application.DTOs.Payroll;

namespace Raldalio.Tests.UI.Forms;

public class ApprovalChaseWordsTests
{
    [Theory]
    [InlineData(null, 3, false)]
    [InlineData(7, 0, false)]
    [InlineData(7, 2, true)]
    public void Only_a_leader_with_shifts_left_can_be_reminded(int? leaderId, int left, bool can)
        => Assert.Equal(can, ApprovalChaseWords.CanRemind(new PayrollLockingLeaderDto { LeaderId = leaderId, Left = left }));

    [Fact]
    public void Due_says_were_due_once_the_moment_has_passed()
    {
        // The same due time is worded from one minute before it and from one minute after it.
        var due = new DateTime(2026, 3, 3, 17, 0, 0);
        Assert.StartsWith("approvals due ", ApprovalChaseWords.Due(due, due.AddMinutes(-1)));
        Assert.StartsWith("approvals were due ", ApprovalChaseWords.Due(due, due.AddMinutes(1)));
    }
}

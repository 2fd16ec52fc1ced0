using Raldalio.Client.Appointments;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Roster;

namespace Raldalio.Tests.Core;

/// <summary>Issue 29, the rest: a name a reader tests is the member the writer sets.</summary>
public class EnumAliasJoinMoreTests
{
    [Fact]
    public void A_cancellation_past_the_notice_deadline_reads_as_a_late_cancellation_on_the_roster()
    {
        var noticeBy = new DateTime(2026, 3, 2, 9, 0, 0);
        var late = OutcomeRules.SuggestedBy(noticeBy, noticeBy.AddHours(2));
        Assert.True(LayoutVisit.IsCancellation(late));
        Assert.Equal("Late cancellation", LayoutVisit.OutcomeWords(late));
    }

    [Fact]
    public void A_claim_recorded_to_be_paid_in_advance_shows_as_asked_ahead_in_the_payment_queue()
    {
        var today = new DateTime(2026, 3, 1);
        var status = ClaimRules.DeriveStatus(today.AddMonths(2), payInAdvance: true, 100m, today);
        // The queue row and the profile's "Pay in advance" toggle test Proposed and AwaitingApproval.
        Assert.Equal("pay in advance requested", PaymentQueueRules.FutureCaption(status == ServiceClaimStatus.Proposed, ""));
        Assert.True(status == ServiceClaimStatus.AwaitingApproval);
    }
}

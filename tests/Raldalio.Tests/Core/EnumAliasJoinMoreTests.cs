using EvtaRel.UI.Forms.Phone;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Profile;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Appointments;
using Raldalio.Client.Forms;
using Raldalio.Client.Funding;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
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

    [Fact]
    public void The_fence_forms_cuts_are_hatched_as_ended_early_and_the_previews_not_home_reads_so()
    {
        // The visit's fence form offers ClientCut and DidNotServeFull; its Cut at field and the card's hatch read cuts.
        Assert.All(new VisitOutcome?[] { VisitOutcome.ClientCut, VisitOutcome.DidNotServeFull }, o =>
        {
            Assert.True(OutcomeRules.HasCut(o));
            Assert.Equal("early", RosterCardModel.OutcomeKeyOf(o, paid: true));
        });
        var kind = new TypePreview.Facts(1, "Home support", "#3a7", WorkCategory.Support, true, true,
            WorkCheckIn.Attended, WorkKmPolicy.None, WorkClientRule.Required);
        var notHome = TypePreview.Stages(kind).Single(s => s.Key == "nothome").Visits[0];
        Assert.Equal("Client not home", OutcomeRules.Name(notHome.Clients[0].Outcome));
    }

    [Fact]
    public void A_claim_in_the_direct_credit_is_in_debt_a_denied_one_counts_nowhere_and_one_asked_ahead_says_so()
    {
        var (held, inDebt) = ClientFundingRules.Unsettled(
            [new ServiceClaimListDto { Status = ServiceClaimStatus.Processing, DrawsDownFunding = true, AmountExcludingGst = 50m }]);
        Assert.Equal((0m, 50m), (held, inDebt));
        Assert.Equal(FundingFigures.Claims([]),
            FundingFigures.Claims([new FundingClaimRowDto { Status = ServiceClaimStatus.Denied, AmountExcludingGst = 80m }]));
        var today = new DateTime(2026, 3, 1);
        var ahead = new FundingClaimRowDto { Status = ClaimRules.DeriveStatus(today.AddMonths(2), payInAdvance: true, 100m, today) };
        ahead.Payment.State = PaymentQueueState.AdvanceRequested;
        Assert.Contains(new ClaimPanel(ahead).ClaimFields, f => f.Label == "Pay in advance");
    }

    [Fact]
    public void A_draft_is_in_no_reading_and_a_decided_leave_form_still_reads_its_preview()
    {
        var draft = new FormListRowDto { Id = 1, Reference = "F-1", AuthorId = 1, State = FormRecordState.Draft };
        Assert.False(FormsCentreRules.InReading(draft, FormsReading.Everything));
        Assert.True(PfLeaveRules.Reads(FormRecordState.Closed));
    }

    [Fact]
    public void A_booked_car_on_a_profile_card_can_be_acted_on()
    {
        var today = new DateTime(2026, 3, 2);
        var card = new PropertyPersonCardDto { Visible = true, CanChange = true };
        card.Bookings.Add(new PropertyBookingDto { Id = 7, CarIdent = "ABC1", State = PropertyBookingState.Booked, CanAct = true,
            Start = today.AddHours(9), End = today.AddHours(11) });
        var booking = Assert.Single(PropertyCardModel.Build(card, "Ann", today)!.Bookings);
        Assert.True(booking.CanCancel);
    }
}

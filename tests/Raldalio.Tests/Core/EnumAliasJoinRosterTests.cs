/*
 * Joins roster, invoicing, funding, journey, staff review, team and plan enums to the words and
 * models built from them. Rule tests build DTOs inline. The teams and assessment tests use an API
 * stub that answers only the call they need and gives null for the rest.
 */
using EvtaRel.UI.Admin;
using EvtaRel.UI.Admin.Workflows;
using EvtaRel.UI.Payments;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Teams;
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.Plan;
using Raldalio.Client.Appointments;
using Raldalio.Client.Funding;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Roster;
using Raldalio.Core.StaffReviews;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.Core;

/// <summary>A name a reader tests is the member the writer sets.</summary>
public class EnumAliasJoinRosterTests
{
    [Fact]
    public void A_gap_too_short_for_the_drive_reads_as_too_tight()
    {
        // A gap of 10 against a need of 30 is judged too tight, and the fit words end with that
        // verdict.
        var fit = BookingRules.FitOf(10, 30, 0);
        Assert.EndsWith("travel · too tight", TravelGapFix.FitWords(10, 30, fit));
    }

    [Fact]
    public void Lines_left_out_for_unlocked_shifts_fold_under_shifts_not_invoiced()
    {
        InvoiceLineDto Line() => new()
        {
            Disposition = InvoiceLineDisposition.NotEligible,
            Why = "3.00 hrs of shifts in these dates are not locked yet, so none are invoiced.",
        };
        // Two NotEligible lines whose why names unlocked shifts fold into one row with a count of
        // 2 and a zero total.
        var rows = InvoiceLeftOutRow.Fold([Line(), Line()], new HashSet<InvoiceRules.ZeroFold>());
        Assert.Equal("2 with shifts not invoiced, at " + FundingText.Cents(0), Assert.Single(rows).Client);
    }

    [Fact]
    public void The_setup_fee_card_tells_the_fees_state()
    {
        var funding = new ServiceLineFundingDto
        {
            SetupFeeState = SetupFeeRules.StateOf(250m, charged: false, notDueAt: null),
            Rates = [new ServiceRateDto { LimitType = ServiceLimitType.Setup, Label = "Setup fee", IsConfigured = true, Value = 250m }],
        };
        Assert.Equal("Not claimed yet. The next setup fee run claims it.", Assert.Single(ProfileFunding.Rates(funding)).Note);
    }

    [Fact]
    public void A_routed_days_home_leg_is_taken_off_its_km()
    {
        // The leg drives 20 km and 12 km come off, leaving 8. The closed day's km text shows the
        // 12 and no zero deduction.
        var leg = new ApptLegDto { Km = 20m, Policy = JourneyRules.PolicyOf(null, byPhone: false), DeductionKm = 12m, NetKm = 8m };
        var (text, _) = DayChain.KmLine(new ApptReviewDayDto { Closed = true }, [leg], 1);
        Assert.DoesNotContain("− 0", text);
        Assert.Contains("12", text);
    }

    [Fact]
    public void A_trial_period_caps_probation_at_ninety_days()
    {
        var draft = new StaffReviewSettingsDraft(new StaffReviewSettingsDto
        {
            PeriodTerm = StaffPeriodTerm.Probation, ProbationDays = 120, AllProbationDays = [60, 90, 120],
        });
        // Picking the first term choice clamps 120 probation days to 90 and drops 120 from the
        // choices.
        draft.SetTerm(StaffPeriodWords.Choices[0]);
        Assert.Equal(90, draft.ProbationDays);
        Assert.Equal([60, 90], draft.ProbationDayChoices);
    }

    [Fact]
    public async Task A_coordination_team_is_drawn_as_one_in_the_hierarchy()
    {
        // Only GetRootTeamsAsync answers, with a single Coordination team; every other call gets
        // null.
        var api = ApiStub.With((name, _) => name == "GetRootTeamsAsync"
            ? Task.FromResult(new List<TeamColumnItemDto> { new() { Id = 1, Name = "North", TeamType = TeamType.Coordination } })
            : null);
        var model = new TeamsModel();
        await model.BuildTreeAsync(api);
        Assert.True(Assert.Single(model.Rows).IsCoordination);
    }

    [Fact]
    public void A_direct_support_type_with_nothing_held_holds_hours_only()
    {
        // The type buys only direct support, so with nothing held the workflow's line ends with
        // holds hours only.
        var type = new ServiceTypeAssessmentDto { Name = "Home support", SupportTypes = PlanSupportTypes.PurchaseOf(PlanSupportTypes.Direct) };
        var flow = new ReferenceAssessmentWorkflow(ApiStub.With((_, _) => null), new ServiceTypeAssessmentsDto(), type, true);
        Assert.EndsWith("holds hours only.", flow.HoldNoneLine);
    }
}

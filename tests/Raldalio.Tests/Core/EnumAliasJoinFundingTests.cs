/*
 * Each test sets an enum member in one place and reads it through a different rule or view model,
 * so a renamed or remapped member fails the join. The joins covered are compliance due dates to
 * tones, hours line status to a key, direct credit status to tone and openness, costing mode to
 * draft matching, and travel group sharing to its foot text.
 */
using EvtaRel.UI.Payments;
using EvtaRel.UI.Profile;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client.Appointments;
using Raldalio.Client.Funding;
using Raldalio.Client.Governance;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.Governance;
using Raldalio.Core.Roster;

namespace Raldalio.Tests.Core;

/// <summary>A name a reader tests is the member the writer sets.</summary>
public class EnumAliasJoinFundingTests
{
    [Fact]
    public void A_compliance_item_due_within_the_window_is_toned_as_a_warning()
    {
        var today = new DateTime(2026, 3, 2);
        // Ten days ahead of today falls within the warning window, so the state StateOf gives
        // tones as Warn.
        Assert.Equal(GovernanceCentreRules.Tone.Warn, GovernanceCentreRules.ToneOf(GovernanceRules.StateOf(today.AddDays(10), today)));
    }

    [Fact]
    public void A_line_with_an_authorisation_in_force_but_no_hours_is_counted_under_in_force()
    {
        var today = new DateTime(2026, 3, 2);
        // The authorisation runs from a month back to five months ahead with 0 hours, so it is in
        // force but holds no hours.
        var covering = new HoursRules.Authorisation(today.AddMonths(-1), today.AddMonths(5), today.AddMonths(-1), 0);
        var status = HoursRules.LineStatus(null, 4, false, covering, RosterSettings.Defaults);
        Assert.Equal("inforce", PeopleHoursWords.LineKey(status));
    }

    [Fact]
    public void A_direct_credit_file_the_bank_has_run_calls_for_action_and_takes_no_more_rows()
    {
        var row = new DirectCreditRow(new DirectCreditRowDto { Id = 1, Status = DirectCreditStatus.Run, RanOn = new DateTime(2026, 3, 2) });
        Assert.Equal(FundingTone.Action, row.Tone);
        Assert.False(row.IsOpen);
    }

    [Fact]
    public void A_costing_from_a_set_date_whose_weeks_change_no_longer_matches_what_was_saved()
    {
        var saved = new FundingCostingDto { Name = "Plan", Mode = CostingMode.SetWeeks, SetFrom = new DateTime(2026, 3, 2), SetWeeks = 10 };
        var draft = CostingDraft.From(saved);
        // Changing only the weeks after copying the saved costing is enough to break the match.
        draft.SetWeeks = 20;
        Assert.False(draft.Matches(saved));
    }

    [Fact]
    public void A_travel_group_shared_by_hand_and_charged_to_the_funding_line_says_so_in_its_foot()
    {
        var group = new LayoutGroup { Id = "g1", Kind = ApptGroupKind.Travel, Split = GroupShareSplit.Uneven, Charge = GroupShareCharge.FundingLine };
        var foot = RosterGroups.TravelFoot(group, 2);
        Assert.Contains("(set by hand)", foot);
        Assert.Contains("charged to each client's funding line", foot);
    }
}

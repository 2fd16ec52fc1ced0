/*
 * Checks that client rules which read enum members from service DTOs give the right words for each
 * member. The cases cover the coming-spend line for a roster-projected week, the taxi visit label
 * at two read levels, the cancelled-hours row for an undelivered visit, the service line status
 * glossary, where travel checks sit in the drawer, and the record access draft. Each test builds
 * its DTO or draft inline and calls one rule, so the tests share no state.
 */
using EvtaRel.UI.Admin;
using EvtaRel.UI.Funding;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Client.Admin;
using Raldalio.Client.Appointments;
using Raldalio.Client.Profile;

namespace Raldalio.Tests.Core;

/// <summary>A name a reader tests is the member the service sends.</summary>
public class EnumAliasJoinServicesTests
{
    [Fact]
    public void A_week_projected_from_the_roster_is_not_said_to_wait_for_the_claim_run()
    {
        // The projection's source is Roster, so the line is expected to add its words as "for 4
        // shifts".
        var roster = new ProjectedWeekDto { Source = ProjectedSource.Roster, Amount = 120m, Words = "4 shifts" };
        // The week runs from 2 to 8 March 2026 and lists no claims, so the 120 coming can only
        // come from the roster projection passed last.
        var week = new SpendWeek(1, new DateTime(2026, 3, 2), new DateTime(2026, 3, 8), 0m, 0m, false,
            Array.Empty<ServiceClaimListDto>(), 120m, [roster]);

        var line = SpendByWeekRules.ComingLine(week);

        Assert.Contains("for 4 shifts", line);
        // A roster projection is not a claim, so the line must not say it waits for the claim run.
        Assert.DoesNotContain("waiting for the claim run", line);
    }

    [Fact]
    public void A_pick_up_read_against_only_your_own_shifts_with_none_there_is_not_on_your_roster()
    {
        // VisitChecked with a null Visit means the lookup ran and matched no shift.
        var booking = new TaxiBookingDto { VisitChecked = true, Visit = null };

        Assert.True(TaxiRules.ShowsVisits(TaxiVisitsRead.OwnOnly));
        // The same empty match reads differently by level: under OwnOnly the reader sees only
        // their own shifts, so it says only that the pick-up is not on their roster, while Read
        // says there is no shift at all.
        Assert.Equal("Not on your roster", TaxiRules.VisitWho(booking, TaxiVisitsRead.OwnOnly));
        Assert.Equal("No shift at pick-up", TaxiRules.VisitWho(booking, TaxiVisitsRead.Read));
    }

    [Fact]
    public void A_visit_not_delivered_shows_in_the_cancelled_hours_as_did_not_attend()
    {
        // CancelledRow may return null, hence the null-conditional read of Label.
        var row = PanelHours.CancelledRow(new ApptHoursItemDto { Kind = ApptHoursItemKind.NotDelivered, Hours = 2 }, false);

        Assert.Equal("Did not attend", row?.Label);
    }

    [Fact]
    public void The_service_line_glossary_names_a_raised_exit_apart_from_a_finished_one()
    {
        // Single throws unless exactly one glossary item has this name.
        var words = BuiltInValues.Items.Single(i => i.Name == "Service line status").Choices;

        // Every choice's word must be distinct, so a raised exit cannot share its word with a
        // finished one.
        Assert.Equal(words.Count, words.Select(c => c.Word).Distinct().Count());
        Assert.Equal("An exit is raised and waits for a general manager.", words.Single(c => c.Word == "Processing exit").Means);
    }

    [Fact]
    public void The_service_s_travel_checks_on_the_first_date_are_travel_rows_not_checks_to_answer()
    {
        var first = new DateTime(2026, 3, 2);
        // Both Travel and Gap checks are tried at Warn level on the first date.
        foreach (var code in new[] { ApptCheckCode.Travel, ApptCheckCode.Gap })
        {
            var check = new ApptCheckDto { Code = code, Level = ApptCheckLevel.Warn, Date = first };
            Assert.True(DrawerChecks.IsTravelRow(check, first));
            // On the first date these checks go to the travel rows and are kept out of the checks
            // list, so they never show as something to answer.
            Assert.False(DrawerChecks.InChecks(check, first));
        }
    }

    [Fact]
    public void Picking_open_for_a_pair_that_is_open_leaves_the_record_access_draft_unmoved()
    {
        // The draft starts from one section, "notes", which role 4 already holds.
        var draft = new RecordAccessDraft(new RecordAccessDto
        {
            Sections = [new RecordSectionDto { Key = "notes" }],
            Positions = [new PositionRecordAccessDto { RoleId = 4, Held = ["notes"] }],
        });

        // Parsing "Open" by name ties the test to the member's name rather than its number.
        draft.Set(4, "notes", Enum.Parse<RecordAccessValue>("Open"));

        // Setting a pair to the value it already has must not mark it as moved.
        Assert.False(draft.Moved(4, "notes"));
        Assert.Equal("Open", draft.ValueOf(4, "notes").ToString());
    }
}

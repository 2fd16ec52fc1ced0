/*
 * Joins meeting, payee and routine enums to their readers. A payee route maps to its review label.
 * A question kind and a teams-by setting map to what the drawers render. A call outcome maps to
 * its roster word, and routine timing and priority map to their text. Component tests render with
 * bUnit in loose JS interop, with an editor registry and an API stub that answers every call with
 * null.
 */
using Bunit;
using EvtaRel.UI.Meetings;
using EvtaRel.UI.Services.Editors;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client.Appointments;
using Raldalio.Client.Funding;
using PayeeRouteRules = Raldalio.Client.Funding.PayeeRouteRules;
using Raldalio.Client.Meetings;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.Core;

/// <summary>A name a reader tests is the member the writer sets.</summary>
public class EnumAliasJoinMeetingsTests
{
    [Theory]
    [InlineData(PayeeRoute.IndependentContractor, "Independent contractor")]
    [InlineData(PayeeRoute.PayrollBureau, "Payroll bureau")]
    public void A_payee_made_through_a_route_is_reviewed_as_that_kind(PayeeRoute route, string word) =>
        Assert.Equal(word, PaymentReviewRules.KindLabel(PayeeRouteRules.KindOf(route)));

    [Fact]
    public void A_stored_multiple_choice_question_opens_with_its_options_to_add_to()
    {
        // Loose mode makes the component's JS interop calls return default values instead of
        // failing the render.
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton(new EditorRegistry());
        ctx.Services.AddSingleton(ApiStub.With((_, _) => null));
        var question = new MeetingQuestionDto { Kind = MeetingQuestionKind.MultipleChoice, Text = "Which?", Options = ["A", "B"] };
        // Save is given a stub that returns an empty question; only the opening markup is checked.
        var drawer = ctx.Render<MeetingQuestionDrawer>(p => p.Add(x => x.Question, question)
            .Add(x => x.Save, _ => Task.FromResult(new MeetingQuestionDto())));
        Assert.Contains("Another option", drawer.Markup);
    }

    [Fact]
    public void A_shift_cancelled_for_the_meeting_reads_as_put_up_for_cover() =>
        Assert.Equal("Done · put up for cover", MeetingRosterRules.StateWord(
            new MeetingAffectedRowDto { State = MeetingCallState.Done, Outcome = MeetingCallOutcome.Cancelled }));

    [Fact]
    public void A_meeting_whose_teams_go_by_table_opens_with_by_table_chosen()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton(new EditorRegistry());
        ctx.Services.AddSingleton(ApiStub.With((_, _) => null));
        // StartsAt is taken from the clock a day ahead, so the meeting is in the future whenever
        // the test runs.
        var meeting = new MeetingDetailDto { TeamsBy = MeetingTeamsBy.Table, StartsAt = DateTime.Now.AddDays(1), Tables = [new MeetingTableDto { Id = 1, Number = 1 }] };
        var drawer = ctx.Render<MeetingDrawer>(p => p.Add(x => x.Meeting, meeting));
        // The chip is found by its trimmed label and its chosen state is read from aria-checked as
        // the string true.
        Assert.Equal("true", drawer.FindAll("button.dchip").Single(b => b.TextContent.Trim() == "By table").GetAttribute("aria-checked"));
    }

    [Fact]
    public void An_as_needed_routine_on_a_shift_is_named_without_a_clock_span() =>
        Assert.Equal("As needed", ShiftRoutines.Window(new ApptShiftRoutineDto
        {
            When = MyPlanPreferredTime.AsNeeded,
            WindowStart = new DateTime(2026, 3, 2, 8, 0, 0),
            WindowEnd = new DateTime(2026, 3, 2, 12, 0, 0),
        }));

    [Fact]
    public void A_must_do_routine_tells_the_team_leader_of_every_miss() =>
        Assert.StartsWith("Every miss tells.", RoutineHistory.WouldTellWords([], MyPlanRoutinePriority.MustDo, null, null, "this week"));
}

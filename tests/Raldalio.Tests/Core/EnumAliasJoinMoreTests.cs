/*
 * Joins more enum members to the rules and views that read them, across roster, payments, forms,
 * property, payroll, meetings, training, import and medications. Most tests call a static rule
 * with a DTO built inline. The component tests render with bUnit in loose JS mode and a stubbed
 * API. The invoice run view also gets the web head's own service setup, over a configuration that
 * names an API base URL. Most dates are fixed, so rules that take today or a fence give the same
 * answer on every run.
 */
using Bunit;
using EvtaRel.UI.Admin;
using EvtaRel.UI.Appointments.Drawer;
using EvtaRel.UI.Forms.Phone;
using EvtaRel.UI.Funding;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Meetings;
using EvtaRel.UI.Payments;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Training;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Training;
using Raldalio.Application.Search;
using Raldalio.Client.Appointments;
using Raldalio.Client.Forms;
using Raldalio.Client.Funding;
using Raldalio.Client.Import;
using Raldalio.Client.Meetings;
using Raldalio.Client.People;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Raldalio.Core.Forms;
using Raldalio.Core.Funding;
using Raldalio.Core.Medications;
using Raldalio.Core.Payroll;
using Raldalio.Core.Roster;
using Raldalio.Tests.UI;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.Core;

/// <summary>A name a reader tests is the member the writer sets.</summary>
public class EnumAliasJoinMoreTests
{
    [Fact]
    public void A_cancellation_past_the_notice_deadline_reads_as_a_late_cancellation_on_the_roster()
    {
        var noticeBy = new DateTime(2026, 3, 2, 9, 0, 0);
        // Notice was due at 09:00 and the cancellation came two hours later. SuggestedBy proposes
        // a late cancellation, which the roster counts as a cancellation.
        var late = OutcomeRules.SuggestedBy(noticeBy, noticeBy.AddHours(2));
        Assert.True(LayoutVisit.IsCancellation(late));
        Assert.Equal("Late cancellation", LayoutVisit.OutcomeWords(late));
    }

    [Fact]
    public void A_claim_recorded_to_be_paid_in_advance_shows_as_asked_ahead_in_the_payment_queue()
    {
        var today = new DateTime(2026, 3, 1);
        // A service two months ahead with pay in advance derives AwaitingApproval rather than
        // Proposed. The caption is asked with false and still reads as requested.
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
            // Both cut outcomes carry a cut and key as early on a paid card.
            Assert.True(OutcomeRules.HasCut(o));
            Assert.Equal("early", RosterCardModel.OutcomeKeyOf(o, paid: true));
        });
        // The facts describe a support type checked in by attendance, with no km policy and a
        // client required. Its nothome stage's first visit carries the outcome read back here.
        var kind = new TypePreview.Facts(1, "Home support", "#3a7", WorkCategory.Support, true, true,
            WorkCheckIn.Attended, WorkKmPolicy.None, WorkClientRule.Required);
        var notHome = TypePreview.Stages(kind).Single(s => s.Key == "nothome").Visits[0];
        Assert.Equal("Client not home", OutcomeRules.Name(notHome.Clients[0].Outcome));
    }

    [Fact]
    public void A_claim_in_the_direct_credit_is_in_debt_a_denied_one_counts_nowhere_and_one_asked_ahead_says_so()
    {
        // A Processing claim that draws down funding puts its 50 in debt and nothing in held.
        var (held, inDebt) = ClientFundingRules.Unsettled(
            [new ServiceClaimListDto { Status = ServiceClaimStatus.Processing, DrawsDownFunding = true, AmountExcludingGst = 50m }]);
        Assert.Equal((0m, 50m), (held, inDebt));
        // A Denied claim gives the same figures as an empty claim list.
        Assert.Equal(FundingFigures.Claims([]),
            FundingFigures.Claims([new FundingClaimRowDto { Status = ServiceClaimStatus.Denied, AmountExcludingGst = 80m }]));
        var today = new DateTime(2026, 3, 1);
        var ahead = new FundingClaimRowDto { Status = ClaimRules.DeriveStatus(today.AddMonths(2), payInAdvance: true, 100m, today) };
        // The payment state is set to AdvanceRequested beside the derived status before the panel
        // is built.
        ahead.Payment.State = PaymentQueueState.AdvanceRequested;
        Assert.Contains(new ClaimPanel(ahead).ClaimFields, f => f.Label == "Pay in advance");
    }

    [Fact]
    public void A_draft_is_in_no_reading_and_a_decided_leave_form_still_reads_its_preview()
    {
        var draft = new FormListRowDto { Id = 1, Reference = "F-1", AuthorId = 1, State = FormRecordState.Draft };
        // A draft matches no reading, not even Everything, while a Closed leave form still reads.
        Assert.False(FormsCentreRules.InReading(draft, FormsReading.Everything));
        Assert.True(PfLeaveRules.Reads(FormRecordState.Closed));
    }

    [Fact]
    public void A_booked_car_on_a_profile_card_can_be_acted_on()
    {
        var today = new DateTime(2026, 3, 2);
        // The card is visible and changeable, and the booking can be acted on and runs 09:00 to
        // 11:00 today. Build, given the holder's name, yields one booking that can be cancelled.
        var card = new PropertyPersonCardDto { Visible = true, CanChange = true };
        card.Bookings.Add(new PropertyBookingDto { Id = 7, CarIdent = "ABC1", State = PropertyBookingState.Booked, CanAct = true,
            Start = today.AddHours(9), End = today.AddHours(11) });
        var booking = Assert.Single(PropertyCardModel.Build(card, "Ann", today)!.Bookings);
        Assert.True(booking.CanCancel);
    }

    [Fact]
    public void A_fortnight_already_in_a_pay_run_reads_as_the_closed_state_the_glossary_explains()
    {
        // The fortnight ends five days before the fence. Its word must be the one the glossary
        // gives for the choice whose meaning starts with Payroll has closed it.
        var f = new PayFortnight(new(2026, 2, 2), new(2026, 2, 15), new(2026, 2, 2), new(2026, 2, 15), 1);
        var state = ReviewRules.StateOf(f, new DateTime(2026, 3, 2), fence: new DateTime(2026, 2, 20));
        var closed = BuiltInValues.Items.Single(i => i.Name == "The fortnight").Choices.Single(c => c.Means.StartsWith("Payroll has closed it"));
        Assert.Equal(closed.Word, ReviewRules.Words(state));
    }

    [Fact]
    public void People_away_or_excused_from_a_meeting_are_counted_as_such()
    {
        // Away and Excused both count towards the need and OnRoster does not, giving 2 of the 3
        // people.
        var roster = new MeetingRosterDto
        {
            PeopleInAll = 3,
            People = [new() { State = MeetingPersonState.Away }, new() { State = MeetingPersonState.Excused }, new() { State = MeetingPersonState.OnRoster }],
        };
        Assert.Equal("2", MeetingsCentreRules.Needs(new MeetingDetailDto(), roster).Single(n => n.Name == "Away or excused").Word);
    }

    [Fact]
    public void An_imported_authorisation_locks_to_the_open_line_not_the_exited_one()
    {
        var preview = new ServiceAuthorisationImportPreview { Lines = [new ServiceAuthorisationImportLine { ServiceTypeId = 5 }] };
        ServiceLineListDto Line(int id, ServiceLineStatus s) => new() { Id = id, ServiceTypeId = 5, Status = s };
        Assert.Equal(2, BulkImportRules.LineToLock(preview, [Line(1, ServiceLineStatus.Exited), Line(2, ServiceLineStatus.Current)]));
    }

    [Fact]
    public void A_payee_waiting_on_a_bank_check_or_on_finance_says_which_and_an_approved_one_wears_good()
    {
        Assert.Equal("Claims to this payee are held until the new bank account is verified",
            ToDoListRows.PaymentWaitingWhy(PaymentReviewStatus.Reverification));
        Assert.StartsWith("With Finance", ToDoListRows.PaymentWaitingWhy(PaymentReviewStatus.AwaitingFinance));
        Assert.Equal(FundingTone.Good, FundingText.PaymentReviewTone(PaymentReviewStatus.Approved));
    }

    [Fact]
    public void Worked_not_their_day_from_the_holidays_pane_is_paid_and_worded_as_such()
    {
        // NotTheirDay counts as worked, and without byRule it gets its own wording.
        HolidayDecision? picked = HolidayDecision.NotTheirDay;
        Assert.True(picked.IsWorked());
        Assert.Equal("Worked, not their working day", PublicHolidayVisits.DecisionWords(picked, byRule: false));
    }

    [Fact]
    public void A_former_person_reads_ended_in_the_people_search()
    {
        // A Terminated status shows as Ended in the status pill.
        var query = PeopleSmartQuery.From(new SmartSearchParseResult { Status = UserStatus.Terminated });
        Assert.Equal("Ended", query.Pills.Single(p => p.Key == "status").Value);
    }

    [Fact]
    public void An_invitee_may_send_apologies_to_a_meeting_still_being_set_up()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.AddSingleton(ApiStub.With((_, _) => null));
        // A Draft meeting a day from now, viewed as invitee 1, still offers to send apologies.
        var meeting = new MeetingDetailDto { Status = MeetingStatus.Draft, StartsAt = DateTime.Now.AddDays(1) };
        var pane = ctx.Render<MeetingInviteePane>(p => p.Add(x => x.Meeting, meeting).Add(x => x.Me, 1));
        Assert.Contains("send your apologies", pane.Markup);
    }

    [Fact]
    public void An_online_course_reads_as_online_training()
    {
        // The WithClient flag appends done with a client to the course line.
        var course = new TrainingCourseDto { Type = TrainingType.Online, WithClient = true };
        Assert.Equal("Online training", TrainingWords.TypeName(course.Type));
        Assert.Equal("Online training · done with a client", TrainingWords.CourseLine(course));
    }

    [Fact]
    public void A_draft_run_raised_in_the_app_can_be_invoiced_or_thrown_away()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Scope validation is off, so scoped services added by AddWebHead may be resolved from the
        // root provider during the render.
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(WaitingApi.With(_ => null));
        // A Raised run in Generated status with one line shows both the discard and the invoice
        // actions when CanRun is set.
        var record = new InvoiceRunDetailDto { Run = new() { Origin = InvoiceRunOrigin.Raised, Status = InvoiceRunStatus.Generated }, Lines = [new()] };
        var view = ctx.Render<InvoiceRunRecordView>(p => p.Add(v => v.Record, record).Add(v => v.CanRun, true));
        Assert.Contains("Throw the draft away", view.Markup);
        Assert.Contains("Invoice these lines", view.Markup);
    }

    [Fact]
    public void Each_reason_offered_for_taking_someone_off_a_shift_says_what_it_does()
    {
        using var ctx = new BunitContext();
        // Every reason in OffSickRules.Reasons is rendered as the chosen value. None may leave the
        // picker asking for a choice.
        foreach (var (reason, _) in OffSickRules.Reasons)
        {
            var pick = ctx.Render<BookOffReason>(p => p.Add(x => x.Name, "Ana").Add(x => x.Value, reason).Add(x => x.OffersSick, true));
            Assert.DoesNotContain("Choose one before saving", pick.Markup);
        }
    }

    [Fact]
    public void A_shift_opened_by_its_workers_leaving_reads_as_left_on_the_day()
    {
        // OpenReason.Termination gives the open shift title and the left, open for cover line.
        var card = new ApptShiftCardDto { OpenReason = OpenReason.Termination };
        Assert.Equal(("Open shift", "Left · open for cover"), DayChain.GhostWords(card));
    }

    [Fact]
    public void A_visit_booked_into_a_clients_time_away_asks_to_cancel_or_keep_it()
    {
        var d = new ApptShiftDetailDto
        {
            Card = new() { WorkerId = 1, WorkerName = "Ana Tui", State = ShiftState.Planned },
            ZoneHit = new() { Title = "Client away", Zone = AbsenceZone.ClientAway },
            Actions = new() { Edit = new() },
        };
        // A planned shift with an edit action that falls in a ClientAway zone, with no cutoff,
        // holds with the cancel-or-keep line.
        var hold = DetailHold.Of(d, cutoffMinutes: 0, new DateTime(2026, 3, 2), new DetailHoldReader(false, true));
        Assert.Equal("Cancel it with notice, or keep it if they will be back.", hold!.Line);
    }

    [Fact]
    public void A_block_an_administrator_may_override_still_draws_as_unavailable()
    {
        // BlockWithOverride still draws as an Unavailable zone.
        var block = new ApptAbsenceDto { Kind = AbsenceKind.Block, Enforcement = BlockEnforcement.BlockWithOverride, Label = "Clinic" };
        Assert.Equal(ZoneKind.Unavailable, LayoutVisits.FromAbsence(block).Kind);
    }

    [Fact]
    public void A_review_that_changes_a_medicine_asks_what_changes()
    {
        // A Changed review asks for a What changes field; the null-conditional covers outcomes
        // that give no field.
        Assert.Equal("What changes", MedicationChartRules.WhatField(ReviewOutcome.Changed)?.Label);
    }
}

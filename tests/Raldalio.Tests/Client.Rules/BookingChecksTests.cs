/*
 * Tests DrawerChecks, which turns a booking's checks into the drawer tag, the list of questions
 * still to answer, and reasons kept per code and person.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;

namespace Raldalio.Tests.Client.Rules;

/// <summary>The checks a booking goes through before it is saved (job 29): the drawer's tag,
/// the questions it asks, and the reasons it keeps.</summary>
public class BookingChecksTests
{
    private static ApptCheckDto Check(ApptCheckLevel level, ApptCheckCode code = ApptCheckCode.WorkerAlreadyWorking,
        int? person = 7, bool answered = false) =>
        new() { Level = level, Code = code, PersonId = person, Answered = answered, Text = "t" };

    [Fact]
    public void A_conflict_makes_the_tag_fix_whatever_else_is_open() =>
        Assert.Equal(("Fix", "err"), DrawerChecks.Tag([Check(ApptCheckLevel.Warning), Check(ApptCheckLevel.Conflict)]));

    [Fact]
    public void An_unanswered_question_asks_for_a_check_and_an_answered_one_does_not()
    {
        Assert.Equal(("Check", "warn"), DrawerChecks.Tag([Check(ApptCheckLevel.Needed)]));
        Assert.Null(DrawerChecks.Tag([Check(ApptCheckLevel.Needed, answered: true), Check(ApptCheckLevel.Ok)]));
    }

    [Fact]
    public void One_answer_covers_every_workers_overlap_with_the_same_client()
    {
        // Needed checks group by code. The two care-receiver overlaps make one ask with one extra
        // date, and it reads unanswered although one of its checks was answered. The
        // worker-already-working check makes the second ask, and the Warning makes none.
        var asks = DrawerChecks.Asks([
            Check(ApptCheckLevel.Needed, ApptCheckCode.InThisCareReceiver, person: 1),
            Check(ApptCheckLevel.Needed, ApptCheckCode.InThisCareReceiver, person: 2, answered: true),
            Check(ApptCheckLevel.Needed, ApptCheckCode.WorkerAlreadyWorking, person: 1),
            Check(ApptCheckLevel.Warning)]);
        Assert.Equal(2, asks.Count);
        Assert.Equal(1, asks[0].MoreDates);
        Assert.False(asks[0].Answered);
    }

    [Fact]
    public void A_persons_own_reason_wins_over_the_wildcard_and_a_blank_one_clears_it()
    {
        var overrides = new List<ApptOverrideDto>();
        // A null person sets the wildcard reason for everyone under the code. A blank reason later
        // removes that person's own entry, so the wildcard shows through again and only one
        // override remains.
        DrawerChecks.SetReason(overrides, ApptCheckCode.WorkerAlreadyWorking, null, "All of them");
        DrawerChecks.SetReason(overrides, ApptCheckCode.WorkerAlreadyWorking, 7, "Sam only");
        Assert.Equal("Sam only", DrawerChecks.ReasonOf(overrides, ApptCheckCode.WorkerAlreadyWorking, 7));
        Assert.Equal("All of them", DrawerChecks.ReasonOf(overrides, ApptCheckCode.WorkerAlreadyWorking, 8));
        DrawerChecks.SetReason(overrides, ApptCheckCode.WorkerAlreadyWorking, 7, "  ");
        Assert.Equal("All of them", DrawerChecks.ReasonOf(overrides, ApptCheckCode.WorkerAlreadyWorking, 7));
        Assert.Single(overrides);
    }
}

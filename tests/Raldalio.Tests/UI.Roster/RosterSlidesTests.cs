/*
 * Checks RosterSlides.Act with today fixed, a card-day lookup the test supplies, a lane of people
 * 7 and 8, and a rule that treats 8 as a client. Act turns a menu request into either a range and
 * date to show or a BookSlide whose seed is filled from the request. It returns an empty Outcome
 * when the request lacks what the act needs.
 */
using EvtaRel.UI.Appointments;
using Raldalio.Client.Appointments;

namespace Raldalio.Tests.UI.Roster;

/// <summary>What a roster menu act puts up (RosterSlides.Act), the rule RosterPane's ActAsync hands
/// every act to that it does not carry out itself.</summary>
public class RosterSlidesTests
{
    private static readonly DateTime Today = new(2026, 5, 3);
    private static readonly int[] Lane = [7, 8];

    /// <summary>
    /// Every card gets the same day, cardDay; null means no card has a known day.
    /// </summary>
    private static RosterSlides.Outcome Act(RosterActRequest r, DateTime? cardDay = null) =>
        RosterSlides.Act(r, Today, _ => cardDay, Lane, id => id == 8);

    [Fact]
    public void Showing_a_day_takes_the_cards_day_when_the_act_has_no_time_and_does_nothing_without_either()
    {
        var shown = Act(new RosterActRequest(RosterAct.ShowThisDay, Key: "s1"), new DateTime(2026, 5, 9, 14, 0, 0));
        var none = Act(new RosterActRequest(RosterAct.ShowThisDay, Key: "s1"));

        // The card's 14:00 time is cut to its date, and the view switches to a single day.
        Assert.Equal((RosterView.Range.Day, new DateTime(2026, 5, 9)), (shown.Range, shown.Date));
        Assert.Equal(new RosterSlides.Outcome(), none);
    }

    [Theory]
    [InlineData(0, new int[0])]
    [InlineData(-1, new[] { 7 })]
    public void A_new_booking_here_seeds_the_lane_or_nobody_and_keeps_clients_apart(int person, int[] staff)
    {
        var at = Today.AddHours(10);
        // PersonId 0 is passed as given, which seeds no staff and no clients. With no person, the
        // lane is split: 7, who is not a client, goes to StaffIds and 8 to ClientIds.
        var slide = Assert.IsType<BookSlide>(Act(new RosterActRequest(RosterAct.NewHere, At: at, PersonId: person < 0 ? null : person)).Slide);

        Assert.Equal(staff, slide.Seed.StaffIds);
        Assert.Equal(person < 0 ? [8] : Array.Empty<int>(), slide.Seed.ClientIds);
        Assert.Null(slide.Seed.End);
    }

    [Fact]
    public void A_supervision_seeds_only_the_first_person_who_is_not_a_client()
    {
        var slide = Assert.IsType<BookSlide>(Act(new RosterActRequest(RosterAct.NewSupervision, At: Today.AddHours(9), PersonId: 8)).Slide);

        Assert.True(slide.Seed.Supervision);
        Assert.Empty(slide.Seed.StaffIds);
    }

    [Fact]
    public void Sending_a_shift_to_another_needs_its_span_and_person_else_nothing_opens()
    {
        // Without Until no slide opens. With it, the seed replaces s1, starts after travel and
        // books person 5.
        var sent = Assert.IsType<BookSlide>(Act(new RosterActRequest(RosterAct.SendToAnother, "s1", Today.AddHours(9), 5, Until: Today.AddHours(11))).Slide);
        var missing = Act(new RosterActRequest(RosterAct.SendToAnother, "s1", Today.AddHours(9), 5));

        Assert.Equal(("s1", true), (sent.Seed.InsteadOfKey, sent.Seed.StartAfterTravel));
        Assert.Equal([5], sent.Seed.StaffIds);
        Assert.Null(missing.Slide);
    }
}

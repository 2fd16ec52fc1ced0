/*
 * Checks RosterActsKept, a store of ApptActsDto keyed by card key and an optional client id.
 * Wanted returns the keys to fetch again because nothing is kept, the entry is five minutes old or
 * more, or the card's version has moved. Get returns an entry only while it is still fresh, and
 * Forget drops everything.
 */
using EvtaRel.UI.Appointments.Grid;
using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Tests.UI.Roster;

public class RosterActsKeptTests
{
    private static readonly DateTime At = new(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc);

    [Theory]
    [InlineData(4, 3, false)]   // fresh, same version: kept
    [InlineData(5, 3, true)]    // exactly KeptFor old: asked again
    [InlineData(1, 4, true)]    // the card moved on: asked again
    public void Wanted_asks_again_for_stale_or_changed_cards(int minutesLater, int cardVersion, bool wanted)
    {
        var kept = new RosterActsKept();
        kept.Keep("s1", null, new ApptActsDto { Key = "s1", Version = 3 }, At);

        var asked = kept.Wanted([("s1", cardVersion)], null, At.AddMinutes(minutesLater));

        Assert.Equal(wanted, asked.Contains("s1"));
        Assert.Equal(!wanted, kept.Get("s1", null, At.AddMinutes(minutesLater)) is not null);
    }

    [Fact]
    public void Kept_rows_belong_to_the_client_asked_for_and_go_with_a_new_roster()
    {
        var kept = new RosterActsKept();
        kept.Keep("s1", 7, new ApptActsDto { Key = "s1", Version = 1 }, At);

        Assert.Null(kept.Get("s1", null, At));
        // Keys come back once however often they are passed in. A row kept for client 7 is not
        // found under no client, so s1 is wanted.
        Assert.Equal(["s1"], kept.Wanted([("s1", 1), ("s1", 1)], null, At));

        kept.Forget();
        Assert.Null(kept.Get("s1", 7, At));
    }
}

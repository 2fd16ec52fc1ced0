/*
 * Checks how long reason-based access lasts and which lengths a setting allows. ReasonUntil either
 * adds a fixed span to the time of the ask or runs to an end-of-day hour. It gives null for
 * UntilSignedOut.
 */
using Raldalio.Core;
using Raldalio.Core.Entities.Tenant.Authorization;

namespace Raldalio.Tests.Core;

public class AccessRequestRulesTests
{
    /// <summary>
    /// Asked at 10:00, thirty minutes ends at 10:30 and one hour at 11:00. RestOfDay ends at the
    /// end-of-day hour on the same day. Hour 24 means midnight that night, and hour 5 gives the
    /// following midnight rather than 05:00.
    /// </summary>
    [Theory]
    [InlineData(ReasonAccessLength.ThirtyMinutes, 18, "2026-03-02T10:30:00")]
    [InlineData(ReasonAccessLength.OneHour, 18, "2026-03-02T11:00:00")]
    [InlineData(ReasonAccessLength.RestOfDay, 18, "2026-03-02T18:00:00")]
    [InlineData(ReasonAccessLength.RestOfDay, 24, "2026-03-03T00:00:00")]
    [InlineData(ReasonAccessLength.RestOfDay, 5, "2026-03-03T00:00:00")]
    public void ReasonUntil_counts_from_the_ask(ReasonAccessLength length, int endOfDay, string expected)
    {
        var now = new DateTime(2026, 3, 2, 10, 0, 0);
        Assert.Equal(DateTime.Parse(expected), AccessRequestRules.ReasonUntil(now, length, endOfDay));
    }

    [Fact]
    public void RestOfDay_after_the_hour_runs_to_the_next_day()
    {
        // At 19:30 the 18:00 end has passed, so RestOfDay runs to 18:00 the next day.
        var now = new DateTime(2026, 3, 2, 19, 30, 0);
        Assert.Equal(new DateTime(2026, 3, 3, 18, 0, 0), AccessRequestRules.ReasonUntil(now, ReasonAccessLength.RestOfDay, 18));
        Assert.Null(AccessRequestRules.ReasonUntil(now, ReasonAccessLength.UntilSignedOut, 18));
    }

    [Fact]
    public void ValidateReason_refuses_an_hour_the_card_does_not_offer()
    {
        // With an end-of-day hour of 17, OneHour passes with a null message; at 16 it gets a
        // message back. A fresh seed starts on RestOfDay.
        Assert.Null(AccessRequestRules.ValidateReason(ReasonAccessLength.OneHour, 17));
        Assert.NotNull(AccessRequestRules.ValidateReason(ReasonAccessLength.OneHour, 16));
        Assert.Equal(ReasonAccessLength.RestOfDay, AccessRequestRules.Seed().ReasonLength);
    }
}

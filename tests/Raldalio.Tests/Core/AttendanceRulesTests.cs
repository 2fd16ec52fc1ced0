/*
 * Tests AttendanceRules and AttendanceWindows: how an early-leave reason becomes a proposed visit
 * outcome, how far apart two coordinates are, and whether phone-tapped check-ins and check-outs
 * pass the clean check.
 */
using Raldalio.Core.Entities.Tenant.Roster;
using Raldalio.Core.Roster;

namespace Raldalio.Tests.Core;

public class AttendanceRulesTests
{
    /// <summary>
    /// The reason is matched regardless of case. "client not home" in lower case still gives
    /// ClientNotHome, and both staff reasons give LeftEarly.
    /// </summary>
    [Theory]
    [InlineData("Staff Had To Leave", VisitOutcome.LeftEarly)]
    [InlineData("Staff Member Unwell", VisitOutcome.LeftEarly)]
    [InlineData("client not home", VisitOutcome.ClientNotHome)]
    [InlineData("Client Refused Support", VisitOutcome.ClientRefused)]
    public void ProposedOutcome_ReadsTheEarlyReason(string reason, VisitOutcome expected) =>
        Assert.Equal(expected, AttendanceRules.ProposedOutcome(new AttendanceRules.Attendance(null, null, reason, null)));

    [Fact]
    public void DistanceMetres_MeasuresAFixAndRefusesAMissingOne()
    {
        // One degree of latitude is about 111 km, so the result must fall between 111,000 and
        // 111,400 metres. A fix at 0,0 counts as missing and gives null.
        Assert.InRange(AttendanceWindows.DistanceMetres(-41m, 174m, -40m, 174m)!.Value, 111_000, 111_400);
        Assert.Null(AttendanceWindows.DistanceMetres(0m, 0m, -40m, 174m));
    }

    [Fact]
    public void NotClean_PassesPhoneTapsTimedByTheirArrival()
    {
        var at = new DateTime(2026, 3, 2, 1, 0, 0, DateTimeKind.Utc);
        ApptAttendanceEvent Tap(AttendanceKind kind)
        {
            // The device time and the received time are the same, and computer is false.
            // VerifyTap's clock supplies the verified time and who verified it.
            var clock = AttendanceRules.VerifyTap(at, at, null, computer: false);
            return new() { Kind = kind, Source = AttendanceSource.Phone, DeviceAt = at, ReceivedAt = at,
                VerifiedAt = clock.VerifiedAtUtc, VerifiedBy = clock.By, Lat = -41m, Lng = 174m, DistanceM = 10 };
        }

        var a = new AttendanceRules.Attendance(Tap(AttendanceKind.CheckIn), Tap(AttendanceKind.CheckOut), null, null);
        // A null from NotClean means nothing was flagged for this pair of taps, with both extra
        // lists empty.
        Assert.Null(AttendanceRules.NotClean(a, [], []));
    }
}

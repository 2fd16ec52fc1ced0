/*
 * Checks the outcome proposed from an early-leave reason and the distance between two location
 * fixes.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Tests.Core;

public class AttendanceRulesTests
{
    /// <summary>
    /// The lower-case client not home still maps, so reasons are matched without regard to case.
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
        // One degree of latitude at the same longitude is about 111 km. A 0,0 fix is taken as
        // missing and gives null instead of a distance.
        Assert.InRange(AttendanceWindows.DistanceMetres(-41m, 174m, -40m, 174m)!.Value, 111_000, 111_400);
        Assert.Null(AttendanceWindows.DistanceMetres(0m, 0m, -40m, 174m));
    }
}

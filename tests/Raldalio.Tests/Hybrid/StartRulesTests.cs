using EvtaRel.Hybrid;

namespace Raldalio.Tests.Hybrid;

public class StartRulesTests
{
    private static readonly DateTime Now = new(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc);

    [Theory]
    [InlineData("2.1.0", 60, true)]     // another version applied a minute ago
    [InlineData("2.0.0", 60, false)]    // the running version is the one applied
    [InlineData("2.1.0", 180, false)]   // three minutes on, the update is over
    [InlineData("2.1.0", -60, false)]   // an attempt in the future is not believed
    public void A_launch_meets_an_update_only_while_another_version_is_being_applied(string applied, int secondsAgo, bool underWay)
        => Assert.Equal(underWay, ApplyUnderWay.Looks((applied, Now.AddSeconds(-secondsAgo)), "2.0.0", Now));

    [Fact]
    public void No_apply_attempt_means_no_update_under_way()
        => Assert.False(ApplyUnderWay.Looks(null, "2.0.0", Now));

    [Theory]
    [InlineData(true, true, false, 31, true)]
    [InlineData(true, true, true, 31, false)]    // a copy with a window is working
    [InlineData(true, true, false, 5, false)]    // one still starting is given time
    [InlineData(false, true, false, 31, false)]  // another user's copy is never ended
    [InlineData(true, false, false, 31, false)]  // nor another program's
    public void Only_a_windowless_copy_of_this_program_in_this_session_past_its_start_is_stuck(
        bool sameSession, bool sameExe, bool hasWindow, int seconds, bool stuck)
        => Assert.Equal(stuck, StuckCopy.IsStuck(sameSession, sameExe, hasWindow, TimeSpan.FromSeconds(seconds)));
}

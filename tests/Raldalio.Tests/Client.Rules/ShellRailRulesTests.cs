/*
 * Checks whether the shell rail offers the Meetings centre, given one permission key the account
 * holds and whether the account is a client.
 */
using Raldalio.Client.Shell;

namespace Raldalio.Tests.Client.Rules;

/// <summary>Which centres the rail offers an account (jobs 11, 41).</summary>
public class ShellRailRulesTests
{
    /// <summary>
    /// The permission check answers true for the row's key only. MEETINGS_RUN or
    /// APPOINTMENTS_ROSTER_CHANGE brings Meetings for staff, being a client removes it, and
    /// MAIL_USE alone does not bring it.
    /// </summary>
    [Theory]
    [InlineData("MEETINGS_RUN", false, true)]
    [InlineData("APPOINTMENTS_ROSTER_CHANGE", false, true)]
    [InlineData("MEETINGS_RUN", true, false)]
    [InlineData("MAIL_USE", false, false)]
    public void Meetings_are_on_the_rail_for_staff_who_run_them_or_work_rosters(string key, bool isClient, bool offered) =>
        Assert.Equal(offered, ShellRailRules.CentresFor(false, 0, k => k == key, isClient: isClient).Contains(ShellRailRules.Meetings));
}

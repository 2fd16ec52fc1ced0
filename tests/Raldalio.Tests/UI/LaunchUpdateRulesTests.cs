/*
 * Tests LaunchUpdateRules.Choose, which picks the version to install at launch, if any, and says
 * whether it is already downloaded. It decides from the update check result, the downloaded
 * version, whether updates apply at launch, whether the app is below its minimum, and an optional
 * withdrawn version. Null means nothing installs.
 */
using EvtaRel.UI.Updates;

namespace Raldalio.Tests.UI;

public class LaunchUpdateRulesTests
{
    /// <summary>
    /// Builds a check result that found the given version available.
    /// </summary>
    private static UpdateCheckResult Found(string version) => new(UpdateCheckOutcome.Available, version);

    [Fact]
    public void A_found_version_installs_at_launch_and_says_whether_it_was_downloaded()
    {
        // With launch updates on, the found version installs and is marked downloaded because it
        // matches the download. With launch updates off, being below the minimum still forces the
        // found version, marked not downloaded.
        Assert.Equal(new LaunchUpdatePlan("1.2.0", true), LaunchUpdateRules.Choose(Found("1.2.0"), "1.2.0", appliesAtLaunch: true, belowMinimum: false));
        Assert.Equal(new LaunchUpdatePlan("1.2.0", false), LaunchUpdateRules.Choose(Found("1.2.0"), null, appliesAtLaunch: false, belowMinimum: true));
    }

    [Fact]
    public void Without_launch_updates_only_a_downloaded_copy_installs()
    {
        // With launch updates off and the app not below its minimum, nothing installs unless there
        // is a download. When there is one, that older downloaded version installs, not the newer
        // version found.
        Assert.Null(LaunchUpdateRules.Choose(Found("1.2.0"), null, appliesAtLaunch: false, belowMinimum: false));
        Assert.Equal(new LaunchUpdatePlan("1.1.9", true), LaunchUpdateRules.Choose(Found("1.2.0"), "1.1.9", false, false));
    }

    [Theory]
    [InlineData(UpdateCheckOutcome.Unreachable, "1.1.9", null, true)]
    [InlineData(UpdateCheckOutcome.Unreachable, "1.1.9", "1.1.9", false)]
    [InlineData(UpdateCheckOutcome.Failed, "1.1.9", null, false)]
    public void Offline_a_downloaded_copy_is_used_unless_withdrawn(UpdateCheckOutcome outcome, string downloaded, string? withdrawn, bool installs)
        => Assert.Equal(installs, LaunchUpdateRules.Choose(new(outcome, null), downloaded, true, false, withdrawn) is not null);
}

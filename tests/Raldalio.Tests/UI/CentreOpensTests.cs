using Raldalio.Client.Modules;
using Raldalio.Client.Offline;
using Raldalio.Core.Modules;
using Xunit;

namespace Raldalio.Tests.UI;

// What the shell asks before it draws a sidebar centre's body.
public class CentreOpensTests
{
    // AppLayout draws the body only on RouteAnswer.Allowed; the guard answers Draw.
    [Theory]
    [InlineData("comms")]
    [InlineData("people")]
    public void AnAllowedCentreDrawsItsBody(string path) =>
        Assert.Equal(RouteAnswer.Allowed, new GuardedWindow(true, false, ModuleSet.Everything, false, null, false).Here(path));

    // OfflineSignInFlow reads any phase but SignedOut as an offline sitting, which trims the rail to People.
    [Fact]
    public void NoSittingIsNotAnOfflineSitting() =>
        Assert.Equal(OfflineSittingPhase.SignedOut, new ClosedOfflineSitting().Phase);
}

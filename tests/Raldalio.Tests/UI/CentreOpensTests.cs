using Bunit;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Client.Modules;
using Raldalio.Client.Offline;
using Raldalio.Core.Modules;
using WebHead;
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

    // OfflineSignInFlow reads any phase but SignedOut as an offline sitting, which trims the rail to People:
    // a head without the offline machinery is never in one.
    [Fact]
    public void WithoutOfflineMachineryTheSignInFlowIsInNoSitting()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);

        var flow = ctx.Services.GetRequiredService<OfflineSignInFlow>();

        Assert.False(flow.InSitting);
    }
}

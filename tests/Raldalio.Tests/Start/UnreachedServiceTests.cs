using System.Net;
using System.Net.Sockets;
using Bunit;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Client;
using WebHead;

namespace Raldalio.Tests.Start;

// A request that does not reach the service is told to the connection state, through the web
// head's registrations and the client's handler chain as AddRaldalioApiClient builds it.
public class UnreachedServiceTests
{
    [Fact]
    public async Task A_request_to_a_closed_port_takes_the_connection_state_to_not_connected()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closed = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        listener.Stop();
        using var ctx = new BunitContext();
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = closed }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        var state = ctx.Services.GetRequiredService<IConnectionState>();

        await Record.ExceptionAsync(() => ctx.Services.GetRequiredService<IRaldalioApiClient>().GetInvoiceAgenciesAsync());

        // A failure heard in the first moments online is held for the dwell, then shown.
        for (var waited = 0; state.Status != ConnectionStatus.NotConnected && waited < 2 * ConnectionMonitor.Dwell.TotalMilliseconds; waited += 200)
            await Task.Delay(200);
        Assert.Equal(ConnectionStatus.NotConnected, state.Status);
    }
}

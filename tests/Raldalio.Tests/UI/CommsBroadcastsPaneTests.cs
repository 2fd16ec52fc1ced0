/*
 * Renders CommsBroadcastsPane with a stub that lists one showing broadcast, returns its detail and
 * accepts a withdrawal. Clicking the row opens the drawer with the broadcast's title and body.
 * Pressing Withdraw now must put the status message on the pane and close the drawer.
 */
using Bunit;
using EvtaRel.UI.Comms;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Core.Comms;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI;

// The broadcasts pane: an opened broadcast shows in the UI's drawer, and what was done is said on the pane.
public class CommsBroadcastsPaneTests
{
    [Fact]
    public void An_opened_broadcast_shows_in_a_drawer_and_withdrawing_it_is_said()
    {
        // One broadcast to everyone, currently showing, running over a set span.
        var row = new CommsBroadcastRowDto { Id = 4, Reference = "BC-4", Title = "Fire drill", Body = "Friday at ten.", To = "Everyone",
            State = BroadcastState.Showing, FromDate = new DateTime(2026, 12, 1), UntilDate = new DateTime(2026, 12, 20) };
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(ApiStub.With((name, _) => name switch
        {
            "ListCommsBroadcastsAsync" => Task.FromResult(new CommsBroadcastsDto { Audience = new() { Everyone = true, EveryoneCount = 9 }, Mine = [row] }),
            "GetCommsBroadcastAsync" => Task.FromResult<CommsBroadcastDetailDto?>(new() { Broadcast = row }),
            "WithdrawCommsBroadcastAsync" => Task.FromResult(new CommsWriteResultDto()),
            _ => null,
        }));

        var cut = ctx.Render<CommsBroadcastsPane>(p => p.Add(x => x.Viewer, new CommsViewerDto { Name = "Ana" }));
        // The row can be clicked only after the list has loaded, so the click is retried inside
        // WaitForAssertion.
        cut.WaitForAssertion(() => cut.Find(".dsg-row[data-click]").Click());

        // data-open='1' marks the open drawer; after the withdrawal none is left.
        var drawer = cut.Find(".dwrap[data-open='1']");
        Assert.Equal("Fire drill", drawer.QuerySelector(".dhead-n")!.TextContent);
        Assert.Contains("Friday at ten.", drawer.TextContent);
        cut.FindAll("button").Single(b => b.TextContent == "Withdraw now").Click();

        // The message is read from the role=status element once the withdrawal call has finished.
        cut.WaitForAssertion(() => Assert.Equal("Withdrawn. It has left every dashboard.", cut.Find("[role=status]").TextContent));
        Assert.Empty(cut.FindAll(".dwrap[data-open='1']"));
    }
}

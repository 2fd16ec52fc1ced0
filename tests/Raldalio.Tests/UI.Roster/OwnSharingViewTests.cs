/*
 * Renders the own-roster sharing view for one client, switches it to another client whose load
 * never finishes, and checks that the first client's people vanish at once.
 */
using Bunit;
using EvtaRel.UI.Appointments.Own;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.AppointmentCentre;
using WebHead;

namespace Raldalio.Tests.UI.Roster;

/// <summary>Who a client's own roster is shared with, when the panel moves to another client.</summary>
public class OwnSharingViewTests
{
    [Fact]
    public void Another_client_shows_none_of_the_last_clients_people_while_it_loads()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        // Client 1 loads at once; any other client gets a task that never completes, which keeps
        // the view loading.
        ctx.Services.AddSingleton(ApiStub.With((name, args) => name switch
        {
            "GetOwnSharingAsync" => (int)args![0]! == 1
                ? Task.FromResult<OwnSharingDto?>(new() { ClientId = 1, ClientFirst = "Ana", Staff = [new() { PersonId = 5, Name = "Mere" }] })
                : new TaskCompletionSource<OwnSharingDto?>().Task,
            _ => null,
        }));

        var cut = ctx.Render<OwnSharingView>(p => p.Add(x => x.ClientId, 1));
        // Waits until the first client's staff member shows with a stop-sharing button.
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("button[aria-label='Stop sharing with Mere']")));
        // Re-rendering with a new ClientId must clear the old list before the new load returns.
        cut.Render(p => p.Add(x => x.ClientId, 2));

        Assert.Empty(cut.FindAll("button[aria-label='Stop sharing with Mere']"));
    }
}

/*
 * Renders the profile edit drawer with bUnit for a new consent and checks its Kind chips. Each
 * recorded kind must appear exactly once, in the order ConsentRules.Recorded gives and labelled by
 * ConsentRules.KindLabel. After one chip is clicked, exactly one chip must carry data-on of 1.
 */
using Bunit;
using EvtaRel.UI.Profile;
using EvtaRel.UI.Profile.Edit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Tests.UI;
using WebHead;

namespace Raldalio.Tests.UI.Profile;

// The consent form's Kind picker offers each kind once, and a pick lights one.
public class ConsentKindPickerTests
{
    [Fact]
    public void Not_to_be_told_is_offered_once_and_lights_alone()
    {
        using var ctx = new BunitContext();
        // Loose mode answers any JavaScript interop call the drawer makes without a set-up for
        // each.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // With scope validation off, services can be resolved straight from the root provider, as
        // the editor's API client is below.
        ctx.Services.Options.ValidateScopes = false;
        // The API base URL is supplied in memory and registered as the configuration the web-head
        // services are built from.
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(WaitingApi.With(_ => null));
        var editor = new ProfileEditor(ctx.Services.GetRequiredService<IRaldalioApiClient>()) { CanEditRecords = true };
        editor.SetConsents(new ClientConsentsDto { ClientId = 41 });
        Assert.True(editor.Open(new UserDetailDto { Id = 41, FirstName = "Ana", LastName = "Lee" }, "addconsent"));
        // The drawer renders the editor it is handed, so the state set above is what it shows.
        var drawer = ctx.Render<ProfileEditDrawer>(p => p.Add(d => d.Editor, editor));

        // The chip is picked by its visible label, as a user would. The count check below then
        // catches a label offered twice.
        drawer.FindAll(".dchip").First(b => b.TextContent == "Not to be told").Click();

        var kinds = drawer.FindAll("[aria-label=Kind] .dchip");
        Assert.Equal(ConsentRules.Recorded.Select(ConsentRules.KindLabel), kinds.Select(b => b.TextContent));
        Assert.Single(kinds, b => b.GetAttribute("data-on") == "1");
    }
}

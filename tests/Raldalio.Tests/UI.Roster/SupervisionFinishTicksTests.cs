/*
 * Renders SupervisionPage with bUnit against a stub API, for a user that AuthFlow marks as an
 * authenticated manager before rendering. The first test opens the finish sheet, ticks two
 * clients, moves the split handle one step, finishes, and reads the quarters per client from the
 * captured claim. The second test types a note on one supervision, re-renders the same component
 * with another key, and checks that the note box is empty. Both tests register the stub after
 * AddWebHead.
 */
using Bunit;
using EvtaRel.UI.Appointments.Supervision;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Roster;

// A supervision's finish sheet (SupervisionPage.Render.razor.cs): the clients talked about are ticked on the sheet,
// the time is shared between them, and finishing claims it.
public class SupervisionFinishTicksTests
{
    [Fact]
    public void A_supervision_is_finished_by_ticking_two_clients_and_sharing_the_time()
    {
        // A one-hour slot of four quarters that the claim divides between the ticked people, Ids 7
        // and 8.
        var page0 = new ApptSupervisionPageDto
        {
            Key = "s1", Version = 2, IsManager = true, CanClaim = true,
            Stage = SupervisionStage.Open, Start = new DateTime(2026, 5, 4, 10, 0, 0), End = new DateTime(2026, 5, 4, 11, 0, 0), Quarters = 4,
            People = [new() { Id = 7, Name = "Bo Lee", Recent = true }, new() { Id = 8, Name = "Cy Ng", Recent = true }],
        };
        var claims = new List<ApptSupervisionClaimRequest>();
        var api = ApiStub.With((name, args) =>
        {
            // Fetching and claiming both return page0, so the page stays on version 2 after the
            // claim.
            if (name == "GetSupervisionAsync") return Task.FromResult(new ApptSupervisionAnswerDto { Page = page0 });
            if (name != "ClaimSupervisionAsync") return null;
            claims.Add((ApptSupervisionClaimRequest)args![0]!);
            return Task.FromResult(new ApptSupervisionResultDto { Page = page0 });
        });
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(api);
        ctx.Services.GetRequiredService<AuthFlow>().Authenticated(Guid.NewGuid(), "manager", []);

        var page = ctx.Render<SupervisionPage>(p => p.Add(s => s.Key, "s1"));
        // WaitForAssertion retries the find and click until the loaded page shows the finish
        // control.
        page.WaitForAssertion(() => page.Find("[data-tour=ap-support-finish]").Click());

        page.FindAll(".sv-finlist input")[0].Change(true);
        page.FindAll(".sv-finlist input")[1].Change(true);
        // 30 and 30 minutes, the boundary moved a quarter towards the second
        page.Find(".ds-split-handle").KeyDown(new KeyboardEventArgs { Key = "ArrowRight" });
        page.FindAll("button").First(b => b.TextContent == "Finish supervision").Click();

        // The claim is sent asynchronously, so the test waits until exactly one has been recorded.
        page.WaitForAssertion(() => Assert.Single(claims));
        // From the even 2 and 2 split of four quarters, one ArrowRight step gives 3 to client 7
        // and 1 to client 8.
        Assert.Equal([(7, 3), (8, 1)], claims[0].Clients.Select(c => (c.ClientId, c.Quarters)));
    }

    [Fact]
    public void Moving_to_another_supervision_leaves_the_note_typed_on_the_last()
    {
        // The stub echoes the requested key back, so s1 and s2 arrive as separate pages; any other
        // call returns null.
        var api = ApiStub.With((name, args) => name == "GetSupervisionAsync"
            ? Task.FromResult(new ApptSupervisionAnswerDto
            {
                Page = new() { Key = (string)args![0]!, Version = 1, IsManager = true, CanCompose = true, Stage = SupervisionStage.Open },
            })
            : null);
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(api);
        ctx.Services.GetRequiredService<AuthFlow>().Authenticated(Guid.NewGuid(), "manager", []);

        var page = ctx.Render<SupervisionPage>(p => p.Add(s => s.Key, "s1"));
        page.WaitForAssertion(() => page.Find("textarea.sv-inp").Input("Talked about the rosters"));
        // This sets a new Key on the same rendered instance rather than rendering a fresh
        // component.
        page.Render(p => p.Add(s => s.Key, "s2"));

        // The note box's value attribute is expected to be empty after the switch.
        page.WaitForAssertion(() => Assert.Equal("", page.Find("textarea.sv-inp").GetAttribute("value")));
    }
}

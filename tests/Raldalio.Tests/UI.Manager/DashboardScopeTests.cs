/*
 * Renders the dashboard board with the web head's real registrations, over a waiting API that
 * answers only the two team reads. The test opens edit mode with one credentials card already
 * placed, picks that card and chooses a team under Whose. The chip the card then shows names the
 * chosen team, so the scope picked is the one the card keeps.
 */
using Bunit;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Core;
using Raldalio.Core.Dashboards;
using Raldalio.Tests.UI;
using WebHead;

namespace Raldalio.Tests.UI.Manager;

// /dashboard (job 8): a card's Whose group, where the arranger chooses whose figures it counts.
public class DashboardScopeTests
{
    [Fact]
    public void A_team_chosen_under_Whose_is_what_the_card_counts()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Scope validation is off so that scoped services can be resolved from the root provider.
        ctx.Services.Options.ValidateScopes = false;
        // The tour module answers isSeen with true, so the board treats the tour as already seen.
        ctx.JSInterop.SetupModule("./_content/EvtaRel.UI/tour.js").Setup<bool>("isSeen", _ => true).SetResult(true);
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        List<TeamListDto> teams = [new() { Id = 4, Name = "North", IsActive = true }, new() { Id = 5, Name = "South", IsActive = true }];
        ctx.Services.AddSingleton(WaitingApi.With(name => name switch
        {
            "GetTeamsAsync" or "GetMyTeamsAsync" => Task.FromResult(teams),
            _ => null,
        }));
        var card = DashboardAreaCards.CredentialsExpiring;
        var kept = new DashboardTabs { Tabs = [new("main", "Main", new DashboardLayout { Cells = [new(card, DashboardSize.List) { W = 8, H = 6 }] })] };
        var board = ctx.Render<DashboardBoard>(p => p.Add(b => b.Role, PersonalDashboard.Administrator).Add(b => b.Holds, _ => true).Add(b => b.Kept, kept));
        board.FindAll("button").First(b => b.TextContent.Contains("Edit dashboard")).Click();
        board.InvokeAsync(() => board.FindComponent<DsCardGrid>().Instance.PickFromGrid(card)).Wait();

        board.FindAll(".dsb-set-ways button").Single(b => b.TextContent.Contains("Teams")).Click();
        // The team rows appear only after the waiting API answers, so the click is retried until a
        // North row exists.
        board.WaitForAssertion(() => board.FindAll(".dsb-scope-row").First(r => r.TextContent.Contains("North")).Click());

        board.WaitForAssertion(() => Assert.Equal("North", board.Find(".dsb-scope-chip span").TextContent));
    }
}

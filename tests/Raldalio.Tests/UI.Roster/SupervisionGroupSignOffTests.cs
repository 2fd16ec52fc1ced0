/*
 * Renders SupervisionPage for a group supervision whose only staff seat, 5, already holds a
 * two-quarter claim for client 9. The stub records the argument of each claim and finish call. The
 * first load reports CanFinish false and every write returns a page with CanFinish true. Pressing
 * Finish supervision must send the claim first and the finish request second.
 */
using Bunit;
using EvtaRel.UI.Appointments.Supervision;
using EvtaRel.UI.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Roster;

// The group supervision's sign-off (SupervisionPage.Render.razor.cs): the sheet lists each worker's accounts, and
// finishing sends each worker's claim and then the one sign-off.
public class SupervisionGroupSignOffTests
{
    [Fact]
    public void Finishing_a_group_sends_each_workers_claim_then_the_sign_off()
    {
        // Page builds a fresh DTO on each call, so the page returned after a write differs from
        // the loaded one only in CanFinish.
        ApptSupervisionPageDto Page(bool canFinish) => new()
        {
            Key = "g1", Version = 3, IsManager = true, Group = true, CanClaim = true, CanFinish = canFinish,
            Stage = SupervisionStage.Open, Start = new DateTime(2026, 5, 4, 10, 0, 0), End = new DateTime(2026, 5, 4, 11, 0, 0), Quarters = 4,
            StaffSeats = [new() { Id = 5, Name = "Ana Tui", First = "Ana", Quarters = 2, Claim = [new() { ClientId = 9, Name = "Bo Lee", Quarters = 2 }] }],
        };
        var sent = new List<object?>();
        var api = ApiStub.With((name, args) =>
        {
            if (name == "GetSupervisionAsync") return Task.FromResult(new ApptSupervisionAnswerDto { Page = Page(false) });
            // Only these two writes are recorded; every other name gets null from the answer.
            if (name is not ("ClaimSupervisionAsync" or "FinishSupervisionAsync")) return null;
            sent.Add(args![0]);
            return Task.FromResult(new ApptSupervisionResultDto { Page = Page(true) });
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

        var page = ctx.Render<SupervisionPage>(p => p.Add(s => s.Key, "g1"));
        page.WaitForAssertion(() => page.Find("[data-tour=ap-support-finish]").Click());

        Assert.Contains("Ana Tui", page.Find(".app__table2").TextContent);
        // The worker's existing claim fills the first client field of seat 5.
        Assert.Equal("Bo Lee", page.Find("#grpfin-5-0").GetAttribute("value"));
        page.FindAll("button").First(b => b.TextContent == "Finish supervision").Click();

        // Exactly two sends: the claim for the only seat, then the sign-off.
        page.WaitForAssertion(() => Assert.Equal(2, sent.Count));
        var claim = Assert.IsType<ApptSupervisionClaimRequest>(sent[0]);
        Assert.Equal((5, 9, 2), (claim.StaffId, claim.Clients.Single().ClientId, claim.Clients.Single().Quarters));
        Assert.Equal("g1", Assert.IsType<ApptSupervisionActRequest>(sent[1]).Key);
    }
}

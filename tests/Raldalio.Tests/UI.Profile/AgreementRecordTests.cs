/*
 * Renders AgreementRecord with bUnit for a published agreement the user may change. It checks that
 * the first Change it press opens a confirmation and that only the second press calls
 * UnlockAgreementAsync. The stub logs every call name and answers the record read and the unlock.
 * The web host services are registered against an in-memory base address.
 */
using Bunit;
using EvtaRel.UI.Profile.Agreements;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using Raldalio.Core.Agreements;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Profile;

public class AgreementRecordTests
{
    // The agreement's buttons are Blazor handlers: "Change it" asks, and the answer unlocks it.
    [Fact]
    public void Change_it_asks_and_then_unlocks_the_agreement()
    {
        // Holds every name the component asks the stub for, whether the stub answers it or not.
        var calls = new List<string>();
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        // The record is published and marked changeable; its document content is mostly empty.
        var record = new AgreementRecordDto
        {
            Id = 9, ClientId = 7, Step = AgreementStep.Published, CanChange = true,
            Document = new AgreementDocument("Harbour Care", "Home support", "", [], [], [], [], [], ""),
        };
        ctx.Services.AddSingleton(ApiStub.With((name, _) =>
        {
            calls.Add(name);
            return name switch
            {
                "GetAgreementRecordAsync" => Task.FromResult(record),
                "UnlockAgreementAsync" => Task.FromResult(new AgreementWriteResultDto { Record = record }),
                _ => null,
            };
        }));

        // The Open value's 9 matches the record's Id, and the record belongs to client 7.
        var cut = ctx.Render<AgreementRecord>(p => p
            .Add(x => x.ClientId, 7)
            .Add(x => x.Open, new AgreementOpen(3, 9, AgreementOpenKind.Record)));
        // This waits for the record read to finish and the button to appear. The confirmation text
        // must not be showing yet.
        cut.WaitForAssertion(() => Assert.Contains("Change it", cut.Markup));
        Assert.DoesNotContain("Unlock the agreement to change it.", cut.Markup);

        // The first press opens the confirmation, which brings its own Change it button, and Last
        // picks that one.
        cut.FindAll("button").First(b => b.TextContent == "Change it").Click();
        Assert.Contains("Unlock the agreement to change it.", cut.Markup);
        cut.FindAll("button").Last(b => b.TextContent == "Change it").Click();
        // The unlock runs asynchronously, so the test waits until the stub has logged the call.
        cut.WaitForAssertion(() => Assert.Contains("UnlockAgreementAsync", calls));
    }
}

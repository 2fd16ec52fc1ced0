/*
 * Renders MeetingAgendaPane with bUnit for member 9 and checks what happens to an open change form
 * when its item is withdrawn. Once the meeting comes back without that item, the form must be
 * closed. The context registers the web host services against an in-memory API base address and
 * adds a stub under which SendJsonAsync completes at once.
 */
using Bunit;
using EvtaRel.UI.Meetings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Meetings;

/// <summary>The agenda as a member sees it, with their own item on it.</summary>
public class MeetingAgendaPaneTests
{
    [Fact]
    public void Withdrawing_the_item_being_changed_closes_its_form()
    {
        using var ctx = new BunitContext();
        // Loose mode lets any JavaScript calls the pane makes return defaults instead of failing
        // the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        // Turning off scope validation lets scoped services resolve from the root provider, as
        // bUnit resolves them.
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(ApiStub.With((name, _) => name == "SendJsonAsync" ? Task.CompletedTask : null));
        // Both items belong to user 9, the member the pane is rendered for.
        var budget = new MeetingItemDto { Id = 1, Ordinal = 1, Title = "Budget", OwnerUserId = 9 };
        var roster = new MeetingItemDto { Id = 2, Ordinal = 2, Title = "Roster", OwnerUserId = 9 };
        var meeting = new MeetingDetailDto
        {
            Id = 5, Status = MeetingStatus.Open, Items = [budget, roster],
            Proposals = [new() { Id = 50, UserId = 9, ItemId = 1, Title = "Budget", State = MeetingProposalState.Approved }],
        };
        var cut = ctx.Render<MeetingAgendaPane>(p => p.Add(x => x.Meeting, meeting).Add(x => x.Me, 9));

        // The change form is opened first, then the item is withdrawn and the withdrawal
        // confirmed. The case depends on that form still being open when its item goes away.
        cut.FindAll("button.ds-lnk").First(b => b.TextContent == "Change your item").Click();
        cut.FindAll("button.ds-lnk").First(b => b.TextContent == "Withdraw it").Click();
        cut.Find("button.ds-confirm-go").Click();
        // The pane is rendered again with a meeting that holds only Roster, as it would stand
        // after Budget is withdrawn.
        cut.Render(p => p.Add(x => x.Meeting, new MeetingDetailDto { Id = 5, Status = MeetingStatus.Open, Items = [roster] }));

        Assert.Empty(cut.FindAll(".mt-create"));
    }
}

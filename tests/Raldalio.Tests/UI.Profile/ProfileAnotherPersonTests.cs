/*
 * Each test renders a profile component for one person, then renders the same instance again for
 * another. It checks that nothing from the first person's data or reads shows for the second. Ui
 * builds a bUnit context with loose JS interop, the web head's services over a local base address,
 * and an ApiStub answered by the given function. The caller disposes the context.
 */
using Bunit;
using EvtaRel.UI.Appointments;
using EvtaRel.UI.Profile;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Client;
using Raldalio.Core.People;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Profile;

/// <summary>A profile card or tab kept on screen while the profile moves to another person.</summary>
public class ProfileAnotherPersonTests
{
    private static BunitContext Ui(Func<string, object?[]?, object?> answer)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(ApiStub.With(answer));
        return ctx;
    }

    [Fact]
    public void The_logins_tab_of_another_client_keeps_none_of_the_last_clients_logins()
    {
        var logins = new ClientLoginsDto
        {
            ClientId = 1, ClientFirst = "Ana", CanManage = true,
            Under = [new ClientLoginRowDto { Id = 5, Name = "Mere Tui", Kind = ClientLoginKind.Family, On = true }],
        };
        using var ctx = Ui((name, args) => name == "GetClientLoginsAsync"
            ? (int)args![0]! == 1 ? Task.FromResult(logins) : new TaskCompletionSource<ClientLoginsDto>().Task
            : null);
        var tab = ctx.Render<ProfileLoginsTab>(p => p.Add(t => t.ClientId, 1));
        tab.FindAll("button").First(b => b.TextContent == "Take away").Click();

        tab.Render(p => p.Add(t => t.ClientId, 2));

        Assert.DoesNotContain("Mere Tui", tab.Markup);
    }

    [Fact]
    public void The_reviews_card_of_another_person_whose_reviews_fail_shows_the_failure()
    {
        var ana = new StaffReviewPersonDto { UserId = 1, Name = "Ana Tui", ProbationLine = "Ana's probation ends on 1 March" };
        using var ctx = Ui((name, args) => name == "GetStaffReviewPersonAsync"
            ? (int)args![0]! == 1 ? Task.FromResult(ana) : Task.FromException<StaffReviewPersonDto>(new HttpRequestException("down"))
            : null);
        var card = ctx.Render<ProfileReviewsCard>(p => p.Add(c => c.UserId, 1));
        card.WaitForAssertion(() => Assert.Contains("Ana's probation", card.Markup));

        card.Render(p => p.Add(c => c.UserId, 2));

        card.WaitForAssertion(() => Assert.Contains("The reviews did not load", card.Markup));
        Assert.DoesNotContain("Ana's probation", card.Markup);
    }

    [Fact]
    public void A_contribution_read_for_the_last_client_that_answers_late_is_not_shown()
    {
        var first = new TaskCompletionSource<List<ClientContributionDto>>();
        var second = new TaskCompletionSource<List<ClientContributionDto>>();
        using var ctx = Ui((name, args) => name == "SendJsonAsync"
            ? ((string)args![1]!).Contains("/1/") ? first.Task : second.Task
            : null);
        var cell = ctx.Render<ClientContributionCell>(p => p.Add(c => c.ClientId, 1));
        cell.Render(p => p.Add(c => c.ClientId, 2));
        var since = DateTime.Today.AddDays(-3);
        // Client 2's answer lands first and client 1's late answer after it. The cell must keep
        // the 20 a day for the current client and ignore the 10.
        cell.InvokeAsync(() => second.SetResult([new() { FromDate = since, DailyAmount = 20m }])).Wait();
        cell.InvokeAsync(() => first.SetResult([new() { FromDate = since, DailyAmount = 10m }])).Wait();

        cell.WaitForAssertion(() => Assert.Contains("$20.00 a day", cell.Markup));
        Assert.DoesNotContain("$10.00", cell.Markup);
    }

    [Fact]
    public void The_roster_of_another_client_is_shut_to_a_client_viewer()
    {
        var centre = new ApptCentreDto { Now = DateTime.Today, Viewer = new ApptViewerDto { UserId = 1, IsClient = true } };
        using var ctx = Ui((_, _) => null);
        // WaitingApi serves the appointment centre read, whose viewer is user 1 and a client.
        ctx.Services.AddSingleton(WaitingApi.With(name => name == "GetAppointmentCentreAsync" ? Task.FromResult(centre) : null));
        var roster = ctx.Render<ProfileRoster>(p => p.Add(r => r.PersonId, 1).Add(r => r.IsClient, true));

        // A client viewer, user 1, moved to person 2 must see the roster shut with its message.
        roster.Render(p => p.Add(r => r.PersonId, 2));

        Assert.Contains("The roster is not switched on for you.", roster.Markup);
    }
}

/*
 * Renders the visit detail panel for an open planned shift and checks that its Find cover button
 * passes the shift's key to OnFindCover.
 */
using Bunit;
using EvtaRel.UI.Appointments;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Roster;

// The acts the shift's foot offers (DetailFoot.Acts) reach the handlers the foot runs (VisitFoot).
public class FootActsTests
{
    [Fact]
    public void Find_cover_on_an_open_shift_goes_to_the_roster_with_the_shift()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        // The shift starts two days ahead at nine, lasts two hours and is Planned.
        var start = DateTime.Today.AddDays(2).AddHours(9);
        var open = new ApptShiftDetailDto { Card = new ApptShiftCardDto { Key = "s1", Start = start, End = start.AddHours(2), State = ShiftState.Planned } };
        // Only GetApptShiftAsync is answered, with this shift.
        ctx.Services.AddSingleton(ApiStub.With((name, _) => name == "GetApptShiftAsync" ? Task.FromResult(open) : null));
        string? covered = null;

        var panel = ctx.Render<VisitDetailPanel>(p => p.Add(d => d.Key, "s1").Add(d => d.OnFindCover, (string key) => covered = key));
        // The button appears only after the shift loads, so the click is retried; its text must
        // match exactly.
        panel.WaitForAssertion(() => panel.FindAll("button").Single(b => b.TextContent == "Find cover").Click());

        Assert.Equal("s1", covered);
    }
}

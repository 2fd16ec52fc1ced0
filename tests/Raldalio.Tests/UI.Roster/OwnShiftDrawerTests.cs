/*
 * Opens the own-roster shift drawer on one shift, switches it to a second shift before the first
 * has loaded, then lets the loads finish in reverse order. Checks that the drawer keeps the second
 * shift's notes. Each shift load waits on its own TaskCompletionSource, so the test decides when
 * each result arrives and in what order.
 */
using Bunit;
using EvtaRel.UI.Appointments.Own;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.AppointmentCentre;
using WebHead;

namespace Raldalio.Tests.UI.Roster;

/// <summary>The own-roster shift drawer, opened on one shift and then on another.</summary>
public class OwnShiftDrawerTests
{
    [Fact]
    public void A_shift_opened_before_the_last_one_loaded_keeps_its_own_notes()
    {
        var first = new TaskCompletionSource<OwnShiftDetailDto?>();
        var second = new TaskCompletionSource<OwnShiftDetailDto?>();
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        // GetOwnShiftAsync returns the task for the requested shift id, while the book choices and
        // the shift check answer at once.
        ctx.Services.AddSingleton(ApiStub.With((name, args) => name switch
        {
            "GetOwnShiftAsync" => (int)args![0]! == 1 ? first.Task : second.Task,
            "GetOwnBookChoicesAsync" => Task.FromResult<OwnBookChoicesDto?>(new() { ClientId = 7, Contractors = [new() { Id = 3, Name = "Rua" }] }),
            "CheckOwnShiftAsync" => Task.FromResult(new OwnBookCheckDto()),
            _ => null,
        }));

        var cut = ctx.Render<OwnShiftDrawer>(p => p.Add(x => x.Request, new OwnBookSlide(7, 1)));
        cut.Render(p => p.Add(x => x.Request, new OwnBookSlide(7, 2)));
        var start = new DateTime(2026, 12, 1, 9, 0, 0);
        // Results are set through InvokeAsync on the renderer's dispatcher, and Wait blocks until
        // each has been handled.
        cut.InvokeAsync(() => second.SetResult(new() { Id = 2, ClientId = 7, Start = start, End = start.AddHours(2), Notes = "Second shift" })).Wait();
        // The first shift's result arrives last and must not replace the second shift now shown.
        cut.InvokeAsync(() => first.SetResult(new() { Id = 1, ClientId = 7, Start = start, End = start.AddHours(3), Notes = "First shift" })).Wait();

        // The notes box must still hold the second shift's notes.
        cut.WaitForAssertion(() => Assert.Equal("Second shift", cut.Find("textarea.abk-in").GetAttribute("value")));
    }
}

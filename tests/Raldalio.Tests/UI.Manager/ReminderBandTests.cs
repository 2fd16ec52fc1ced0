/*
 * Renders ReminderBand over a ReminderList loaded from a stub that holds one reminder, due
 * yesterday by NzClock and not cleared. The band must show that reminder's text. The list is
 * loaded before it is registered, so the band reads a list that is already filled.
 */
using Bunit;
using EvtaRel.UI.Manager;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Core.Time;
using Raldalio.Tests.UI.Roster;

namespace Raldalio.Tests.UI.Manager;

/// <summary>The band over the page for the first reminder due now.</summary>
public class ReminderBandTests
{
    [Fact]
    public async Task A_due_reminder_not_cleared_shows_in_the_band()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        var due = new PersonalReminderDto { Id = 1, Text = "Ring the pharmacy", DueDate = NzClock.Today.AddDays(-1) };
        var api = ApiStub.With((_, _) => Task.FromResult(new List<PersonalReminderDto> { due }));
        var list = new ReminderList();
        await list.LoadAsync(api);
        ctx.Services.AddSingleton(list);
        ctx.Services.AddSingleton(api);

        var band = ctx.Render<ReminderBand>();

        Assert.Contains("Ring the pharmacy", band.Markup);
    }
}

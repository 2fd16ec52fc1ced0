/*
 * Renders MeetingCallDrawer for one shift that is in the way of a meeting, types a note, and
 * records the call as no answer. It then renders again with the roster that the stub's
 * SendJsonAsync returns, and checks that the drawer is no longer dirty. AddWebHead supplies the
 * services over a local base address.
 */
using Bunit;
using EvtaRel.UI.Components;
using EvtaRel.UI.Meetings;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Core.Enums;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Meetings;

/// <summary>The call sheet about one staff member's shifts in the way of a meeting.</summary>
public class MeetingCallDrawerTests
{
    [Fact]
    public void A_recorded_note_is_not_left_marked_unsaved()
    {
        static MeetingAffectedRowDto Shift(string note) => new()
        {
            ShiftKey = "s1", WorkerId = 3, WorkerName = "Bo Lee", CanRecord = true, State = MeetingCallState.ToCall,
            Start = new DateTime(2026, 5, 4, 9, 0, 0), End = new DateTime(2026, 5, 4, 17, 0, 0), Note = note,
        };
        // The meeting runs from 10 to 11, inside the shift's 9 to 17, so the shift is in its way.
        var roster = new MeetingRosterDto { MeetingId = 5, StartsAt = new DateTime(2026, 5, 4, 10, 0, 0), EndsAt = new DateTime(2026, 5, 4, 11, 0, 0) };
        var fresh = new MeetingRosterDto { MeetingId = 5, StartsAt = roster.StartsAt, EndsAt = roster.EndsAt, Rows = [Shift("Rang, no reply")] };
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(ApiStub.With((name, _) =>
            name == "SendJsonAsync" ? Task.FromResult(new MeetingRosterResultDto { Roster = fresh }) : null));
        var meeting = new MeetingRowDto { Id = 5, Title = "Staff meeting", Status = MeetingStatus.Open };
        var cut = ctx.Render<MeetingCallDrawer>(p => p.Add(x => x.Meeting, meeting).Add(x => x.Roster, roster).Add(x => x.Row, Shift("")));

        cut.Find("textarea").Input("Rang, no reply");
        // The stub answers SendJsonAsync with the fresh roster, which is the reply this click is
        // expected to bring back.
        cut.FindAll("button").First(b => b.TextContent.Contains("No answer")).Click();
        // The fresh row's note equals the typed text. With what was typed now recorded, DsDrawer's
        // Dirty must be false.
        cut.Render(p => p.Add(x => x.Roster, fresh).Add(x => x.Row, fresh.Rows[0]).Add(x => x.Shifts, fresh.Rows));

        Assert.False(cut.FindComponent<DsDrawer>().Instance.Dirty);
    }
}

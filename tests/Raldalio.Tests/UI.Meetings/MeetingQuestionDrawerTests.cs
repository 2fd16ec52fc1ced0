/*
 * Renders MeetingQuestionDrawer for a best-answer question and types new wording into its
 * textarea. It then renders again with the same question and checks that the typed words survive
 * instead of being reset from the parameter. ApiStub answers every call with null, and the Save
 * callback just hands the question back.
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

/// <summary>The drawer that writes one question of a quiz or poll.</summary>
public class MeetingQuestionDrawerTests
{
    [Fact]
    public void The_page_rendering_again_keeps_the_changed_words()
    {
        using var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(ApiStub.With((_, _) => null));
        var question = new MeetingQuestionDto
        {
            Id = 4, Kind = MeetingQuestionKind.BestAnswer, Text = "Who signs off leave?", Options = ["Me", "You"], RightIndex = 0,
        };
        var cut = ctx.Render<MeetingQuestionDrawer>(p => p.Add(x => x.Question, question)
            .Add(x => x.Save, (Func<SaveMeetingQuestionRequest, Task<MeetingQuestionDto>>)(_ => Task.FromResult(question))));

        cut.Find("textarea").Input("Who approves leave?");
        // Passing the unchanged question again is what a parent's re-render does, and the drawer
        // must not reload its text from it.
        cut.Render(p => p.Add(x => x.Question, question));

        Assert.Equal("Who approves leave?", cut.Find("textarea").GetAttribute("value"));
    }
}

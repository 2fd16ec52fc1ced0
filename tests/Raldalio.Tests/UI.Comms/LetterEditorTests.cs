/*
 * Renders the letter editor and the letter paper with the web head's registrations, with API calls
 * answered by ApiStub and recorded in _calls. The editor test chooses Text, names the letter and
 * saves it, then reads the request the stub received. The paper test checks that the letterhead's
 * logo is drawn from the image dictionary by its file id.
 */
using Bunit;
using EvtaRel.UI.Comms;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Core.Comms;
using Raldalio.Tests.UI.Roster;
using WebHead;

namespace Raldalio.Tests.UI.Comms;

// Writing a letter: a text can be chosen and saved as one, and the preview draws the letterhead's logo.
public class LetterEditorTests
{
    /// <summary>
    /// Each API call the components make, with its name and arguments, in the order they were made.
    /// </summary>
    private readonly List<(string Name, object?[]? Args)> _calls = [];

    /// <summary>
    /// The answer function maps a call name to the value the stub returns. ApiStub is registered
    /// after AddWebHead, so it is the one resolved for the components.
    /// </summary>
    private BunitContext With(Func<string, object?> answer)
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = "http://127.0.0.1:9/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        ctx.Services.AddSingleton(ApiStub.With((name, args) => { _calls.Add((name, args)); return answer(name); }));
        return ctx;
    }

    [Fact]
    public void A_letter_sent_as_a_text_is_saved_as_a_text()
    {
        // Only the save is answered; every other call gets null.
        using var ctx = With(name => name == "SaveCommsLetterAsync" ? Task.FromResult(new CommsWriteResultDto { Id = 3 }) : null);
        var cut = ctx.Render<CommsLetterEditor>(p => p
            .Add(x => x.Serial, 1)
            .Add(x => x.Viewer, new CommsViewerDto { Name = "Ann" })
            .Add(x => x.Pictures, new Dictionary<int, string>()));

        var sentAs = cut.FindAll("[aria-label='Sent as'] button");
        // Sent-as offers Email then Text, so index 1 is Text.
        Assert.Equal(["Email", "Text"], sentAs.Select(b => b.TextContent.Trim()));
        sentAs[1].Click();
        cut.Find("input.cml-in").Input("Shift reminder");
        cut.FindAll("button").Single(b => b.TextContent.Trim() == "Save").Click();

        // The save request is the call's first argument. Saved as a text, it has the Sms channel
        // and no subject.
        var saved = (SaveCommsLetterRequest)_calls.Single(c => c.Name == "SaveCommsLetterAsync").Args![0]!;
        Assert.Equal(CommsChannel.Sms, saved.Channel);
        Assert.Null(saved.Subject);
    }

    [Fact]
    public void The_preview_draws_the_letterheads_logo()
    {
        using var ctx = With(_ => null);
        // With Letterhead on, the logo's file id 5 is looked up in Images, and that entry's data
        // URL becomes the img src.
        var cut = ctx.Render<CommsLetterPaper>(p => p
            .Add(x => x.Letterhead, true)
            .Add(x => x.Head, new CommsLetterheadDto { OrganisationName = "Harbour Care", LogoFileId = 5 })
            .Add(x => x.Images, new Dictionary<int, string> { [5] = "data:image/png;base64,iVBO" }));

        Assert.Equal("data:image/png;base64,iVBO", cut.Find(".clp-head img").GetAttribute("src"));
    }
}

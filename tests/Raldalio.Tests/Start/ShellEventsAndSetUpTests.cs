/*
 * Drives the web head's real components with bUnit against the StandInService process. One test
 * signs in, picks an organisation and opens the dashboard, then checks that HelpState records the
 * screen and that a RecordPopoutHub request changes the URL. The other checks the /set-up page's
 * invitation-code input, its Continue button and the refusal shown after a try. Both tests build
 * their context through WebHead and click through Press, which waits for elements that appear only
 * after calls to the service return.
 */
using Bunit;
using EvtaRel.Hybrid;
using EvtaRel.UI.Auth;
using EvtaRel.UI.Help;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WebHead;

namespace Raldalio.Tests.Start;

// The shell's events reach AppLayout, and /set-up's buttons are bound, through the web head's
// registrations, RaldalioApiClient and the service stand-in.
public class ShellEventsAndSetUpTests(StandInService service) : IClassFixture<StandInService>
{
    /// <summary>
    /// The waits are long because every step goes over HTTP to a separate process.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Loose JS interop lets components make JavaScript calls that nobody has set up. Turning off
    /// scope validation allows scoped services to be resolved from the root provider, which the
    /// tests do through ctx.Services. The API base URL points at the StandInService, with a
    /// trailing slash added.
    /// </summary>
    private BunitContext WebHead()
    {
        var ctx = new BunitContext();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
        ctx.Services.Options.ValidateScopes = false;
        var config = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ApiSettings:BaseUrl"] = service.BaseUrl + "/" }).Build();
        ctx.Services.AddSingleton<IConfiguration>(config);
        ctx.Services.AddWebHead(config);
        return ctx;
    }

    /// <summary>
    /// First waits until an element with the text is drawn. It then looks the element up again and
    /// clicks it inside the renderer's dispatcher, so the click reaches the current element rather
    /// than one replaced by a later render. Wait blocks until the click's handler has finished.
    /// </summary>
    private static void Press<T>(IRenderedComponent<T> app, string selector, string text) where T : IComponent
    {
        app.WaitForAssertion(() => Assert.Contains(app.FindAll(selector), b => b.TextContent.Contains(text)), Wait);
        app.InvokeAsync(() => app.FindAll(selector).First(b => b.TextContent.Contains(text)).Click()).Wait();
    }

    // A move is told to the tracker and a hub request navigates: both only through handlers AppLayout attaches.
    [Fact]
    public void HelpNamesTheScreenAndTheHubNavigates()
    {
        using var ctx = WebHead();
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var app = ctx.Render<Routes>();
        // The login form appears only after the first render settles, so the test waits for it
        // before typing.
        app.WaitForAssertion(() => app.Find("#login-username"), Wait);
        app.Find("#login-username").Input("admin");
        app.Find("#login-password").Input("admin-pass-1");
        Press(app, "button", "Sign in");
        Press(app, "button", "Hillside Support");
        Press(app, ".ds-rail-item", "Dashboard");

        // HelpState.Screen changes only after the rail item's navigation has been seen by
        // AppLayout.
        app.WaitForAssertion(() => Assert.Equal("Dashboard", ctx.Services.GetRequiredService<HelpState>().Screen), Wait);
        // The hub request is raised on the renderer's dispatcher, as a component event would be.
        app.InvokeAsync(() => ctx.Services.GetRequiredService<RecordPopoutHub>().RequestNavigate("/people")).Wait();
        app.WaitForAssertion(() => Assert.Equal("people", nav.ToBaseRelativePath(nav.Uri)), Wait);
    }

    // Typing a code enables Continue; the refusal's title shows only once Continue was refused.
    [Fact]
    public void SetUpTakesTheCodeAndShowsTheRefusalOnlyAfterATry()
    {
        using var ctx = WebHead();
        var page = ctx.Render<SetUp>();
        // Before any input, no refusal is shown and Continue is disabled.
        Assert.Empty(page.FindAll(".sp-why strong"));
        Assert.True(page.Find("button.auth-row").HasAttribute("disabled"));

        page.Find("input[aria-label='Invitation code']").Input("K7MP4XR9");
        Assert.False(page.Find("button.auth-row").HasAttribute("disabled"));
        Press(page, "button.auth-row", "Continue");

        // The refusal's title shows up only after the code has gone to the service and been
        // answered, so the test waits for it.
        page.WaitForAssertion(() => Assert.NotEmpty(page.Find(".sp-why[role=alert] strong").TextContent), Wait);
    }
}

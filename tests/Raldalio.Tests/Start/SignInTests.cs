/*
 * Starts the RaldalioApi stub as its own dotnet process on a free loopback port and waits until it
 * answers its health check. A class fixture shares that one process across the tests and kills it
 * when they finish. SignInTests render the web head's Routes against it. A correct sign-in goes on
 * to pick an organisation and open the dashboard, and a wrong password leaves the user on the
 * sign-in page with an error shown.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Bunit;
using EvtaRel.Hybrid;
using EvtaRel.UI.Auth;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using WebHead;

namespace Raldalio.Tests.Start;

// The service stand-in (stubs/RaldalioApi), started as its own program on a free port of this machine.
public sealed class StandInService : IDisposable
{
    /// <summary>
    /// The process is started in the constructor and killed, with its whole tree, in Dispose.
    /// </summary>
    private readonly Process _process;

    public string BaseUrl { get; }

    public StandInService()
    {
        // Climbs up from the test output directory until it finds the folder holding Program.slnx,
        // which is then used as the repository root.
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Program.slnx"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'))!;
        // Built beside this project's output: same configuration, same framework.
        var output = Path.GetRelativePath(Path.Combine(root, "tests", "Raldalio.Tests"), AppContext.BaseDirectory);
        // Binding to port 0 lets the system choose a free port. The listener is stopped again at
        // once so that the stub process can bind that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The stub's dll is looked for at the same relative output path under stubs/RaldalioApi as
        // this test project uses, and it is told to listen on BaseUrl.
        var start = new ProcessStartInfo("dotnet") { ArgumentList = { Path.Combine(root, "stubs", "RaldalioApi", output, "RaldalioApi.dll"), "--urls", BaseUrl } };
        // Raising the default log level to Warning keeps the stub's console output to warnings and
        // errors.
        start.Environment["Logging__LogLevel__Default"] = "Warning";
        _process = Process.Start(start)!;
        using var http = new HttpClient();
        // Polls /api/health every 200 ms. A failed connection surfaces from .Result as an
        // AggregateException. It is swallowed only while less than 30000 ms have passed and the
        // process is still running; after that it propagates and the fixture fails. A successful
        // status ends the wait.
        for (var waited = 0; ; waited += 200)
        {
            try { if (http.GetAsync(BaseUrl + "/api/health").Result.IsSuccessStatusCode) return; }
            catch (AggregateException) when (waited < 30000 && !_process.HasExited) { }
            Thread.Sleep(200);
        }
    }

    /// <summary>
    /// Kills the whole process tree so no child of the dotnet host is left running.
    /// </summary>
    public void Dispose() => _process.Kill(entireProcessTree: true);
}

// Sign-in as a new user makes it: the web head's registrations and root component, the real Login and
// TenantSelect pages, RaldalioApiClient, and the stand-in.
public class SignInTests(StandInService service) : IClassFixture<StandInService>
{
    /// <summary>
    /// Long enough for the round trips to the separate StandInService process.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

    /// <summary>
    /// Same setup as the shell tests: loose JS interop, no scope validation, and the API base URL
    /// set to the StandInService with a trailing slash.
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
    /// Waits for the login form to be drawn before typing, then presses the button whose text
    /// contains "Sign in".
    /// </summary>
    private static void SignIn(IRenderedComponent<Routes> app, string username, string password)
    {
        app.WaitForAssertion(() => app.Find("#login-username"), Wait);
        app.Find("#login-username").Input(username);
        app.Find("#login-password").Input(password);
        Press(app, "button", "Sign in");
    }

    // Found and pressed in one turn of the renderer, once it is drawn.
    private static void Press(IRenderedComponent<Routes> app, string selector, string text)
    {
        app.WaitForAssertion(() => Assert.Contains(app.FindAll(selector), b => b.TextContent.Contains(text)), Wait);
        app.InvokeAsync(() => app.FindAll(selector).First(b => b.TextContent.Contains(text)).Click()).Wait();
    }

    [Fact]
    public void ASignInChoosesTheOrganisationAndReachesTheDashboard()
    {
        using var ctx = WebHead();
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var app = ctx.Render<Routes>();

        SignIn(app, "admin", "admin-pass-1");
        Press(app, "button", "Hillside Support");
        Press(app, ".ds-rail-item", "Dashboard");

        // The test waits for the dashboard's title. Once it is drawn, the URL relative to the base
        // must be "dashboard".
        app.WaitForAssertion(() => Assert.Equal("Dashboard", app.Find(".centre-title").TextContent.Trim()), Wait);
        Assert.Equal("dashboard", nav.ToBaseRelativePath(nav.Uri));
    }

    [Fact]
    public void AWrongPasswordStaysOnTheSignInPage()
    {
        using var ctx = WebHead();
        var nav = ctx.Services.GetRequiredService<NavigationManager>();
        var app = ctx.Render<Routes>();

        SignIn(app, "carer", "not-the-password");

        // The refusal title must equal SignInRefusalWords.DetailsDoNotMatch, the password field is
        // marked as an error, and the URL stays at the base, shown as an empty relative path.
        app.WaitForAssertion(() => Assert.Equal(SignInRefusalWords.DetailsDoNotMatch, app.Find(".ds-inline-error-title").TextContent.Trim()), Wait);
        Assert.Equal("error", app.Find("#login-password").GetAttribute("data-state"));
        Assert.Equal("", nav.ToBaseRelativePath(nav.Uri));
    }
}

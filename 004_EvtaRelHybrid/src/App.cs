using System.Windows;
using EvtaRel.Hybrid.ComputerSignIn;
using EvtaRel.Hybrid.Offline;
using EvtaRel.Hybrid.OfflineSignIn;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Updates;
using Raldalio.Client;
using Raldalio.Client.Offline.Copy;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Velopack;

namespace EvtaRel.Hybrid;

/// <summary>
/// The program's start on Windows. <see cref="Main"/> lets Velopack run its hooks, answers the
/// scheduled <c>--offline-refresh</c> run without a window, hands over to an update that is still
/// being applied, and keeps one copy per user; <see cref="OnStartup"/> builds the services and
/// shows the shell, or only its tray icon with <c>--tray</c>.
/// </summary>
public sealed class App : Application
{
    public const string OfflineRefreshArgument = "--offline-refresh";
    public const string TrayArgument = "--tray";

    /// <summary>The host page every web view loads, beside the program.</summary>
    public const string HostPage = "wwwroot/index.html";

    /// <summary>The services of this copy; null before start-up has built them.</summary>
    public static IServiceProvider? Services { get; private set; }

    /// <summary>The version this copy was just updated to, when Velopack restarted it after an update.</summary>
    public static string? JustUpdatedVersion { get; private set; }

    private readonly IConfiguration _configuration;
    private readonly bool _startInTray;
    private UiThreadHeartbeat? _heartbeat;

    private App(IConfiguration configuration, bool startInTray)
    {
        _configuration = configuration;
        _startInTray = startInTray;
    }

    [STAThread]
    public static int Main(string[] args)
    {
        // First of all, as Velopack asks: its install, update and uninstall hooks run here and end
        // the process.
        VelopackApp.Build()
            .OnBeforeUninstallFastCallback(_ => UninstallCleanup.Run())
            .OnRestarted(version => JustUpdatedVersion = version.ToString())
            .Run();

        var configuration = BuildConfiguration();

        // The scheduled refresh runs without a window, and apart from the copy a person works in.
        if (args.Contains(OfflineRefreshArgument))
            return RefreshOnce(configuration);

        // A launch that meets an update still being applied leaves the reopening to a waiter.
        if (ApplyUnderWay.HandOver(ClientVersion.Current))
            return 0;

        var app = new App(configuration, args.Contains(TrayArgument));
        if (!SingleInstance.ClaimForThisUser(app, startedByUpdater: JustUpdatedVersion is not null))
            return 0;
        return app.Run();
    }

    /// <summary>
    /// The offline-mode roll-out first, so every later source wins over it, then the settings
    /// beside the program.
    /// </summary>
    internal static IConfiguration BuildConfiguration() => new ConfigurationBuilder()
        .AddOfflineModeRollout(LocalDataFolder.Root)
        .SetBasePath(AppContext.BaseDirectory)
        .AddJsonFile("appsettings.json", optional: false)
        .Build();

    /// <summary>One background refresh of the offline copies, marked so no other copy ends it as stuck.</summary>
    private static int RefreshOnce(IConfiguration configuration)
    {
        RefreshAgent.MarkThisProcess();
        try
        {
            using var services = RefreshModeServices.Describe(configuration, EmbeddedConfigProvider.PublicKey).BuildServiceProvider();
            services.GetRequiredService<BackgroundRefreshRun>().RunAsync().GetAwaiter().GetResult();
            return 0;
        }
        catch (Exception exception)
        {
            UpdateLog.Write("refresh", "The offline refresh did not run (" + exception.GetType().Name + ")");
            return 1;
        }
        finally
        {
            RefreshAgent.Clear();
        }
    }

    /// <summary>
    /// The host's own Windows classes first, so the UI's defaults (added with TryAdd) give way to
    /// them; then the API client and the UI.
    /// </summary>
    internal static ServiceProvider BuildServices(IConfiguration configuration)
    {
        var services = new ServiceCollection();
        services.AddSingleton(configuration);
        services.AddLogging(logging => logging.AddProvider(new UpdateLogProvider()));
        services.AddWindowsFormsBlazorWebView();

        services.AddComputerSignInHost();
        services.AddOfflineSignInHost(configuration);
        OfflineHostRegistration.AddOfflineHost(services, configuration);
        ClientVersion.AddProbeClient(services, configuration);

        services.AddSingleton<IRecordPopout, RecordPopoutService>();
        services.AddSingleton<IUpdateService, VelopackUpdateService>();
        services.AddSingleton<IFileOpener, ShellFileOpener>();
        services.AddSingleton<IMailDrafter, ShellMailDrafter>();
        services.AddSingleton<IContactLauncher, ShellContactLauncher>();
        services.AddSingleton<IDesktopAlerts, WindowsToastAlerts>();
        services.AddSingleton<IDocumentTextReader, WindowsDocumentTextReader>();
        services.AddSingleton<IWindowsNetwork, WindowsNetwork>();
        services.AddSingleton<IDocumentExport, WebViewPdfExport>();
        services.AddSingleton<IPcAlertStore, PcAlertDpapiStore>();
        services.AddSingleton<QuitUpdate>();
        services.AddSingleton<QuietDownload>();
        // The UI thread's heartbeat reports to the meter, which the UI reads when it is there.
        services.AddSingleton(sp => new ResponsivenessLog(() => sp.GetRequiredService<IRaldalioApiClient>(),
            sp.GetRequiredService<ISessionStorage>(), connection: () => sp.GetService<IConnectionState>(),
            appVersion: ClientVersion.Current));
        services.AddSingleton(sp => new ResponsivenessMeter(sp.GetRequiredService<ResponsivenessLog>()));
        services.AddSingleton<EvtaRel.UI.Services.Drafts.IDraftFile>(
            new FileDraftStore(Path.Combine(LocalDataFolder.Root, "drafts")));
        AddMail(services, configuration);
        // The shell window, which exists by the time the first component asks for it.
        services.AddSingleton(_ => (IWindowHost)Current.MainWindow);

        // The address the sign-in and About screens show, the one the client calls.
        services.AddSingleton(new EvtaRel.UI.Services.ApiEndpoint(configuration["ApiSettings:BaseUrl"] ?? string.Empty));
        services.AddRaldalioApiClient(configuration,
            http => http.AddHttpMessageHandler(ClientVersion.Handler), ClientVersion.UserAgent);
        services.AddEvtaRelUi();
        return services.BuildServiceProvider();
    }

    /// <summary>
    /// Mail goes through the linked Microsoft mailbox where this build has a Microsoft client id,
    /// and through classic Outlook on the computer otherwise.
    /// </summary>
    private static void AddMail(IServiceCollection services, IConfiguration configuration)
    {
        var clientId = configuration["MicrosoftMail:ClientId"];
        if (string.IsNullOrWhiteSpace(clientId))
        {
            services.AddSingleton<IOutlookMail, OutlookMail>();
            return;
        }
        services.AddSingleton(new MicrosoftMailOptions(clientId,
            configuration["MicrosoftMail:Authority"] ?? "https://login.microsoftonline.com/common"));
        services.AddSingleton<IMicrosoftMailbox, MicrosoftMailbox>();
        services.AddSingleton<IOutlookMail, GraphOutlookMail>();
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var services = BuildServices(_configuration);
        Services = services;

        OfflineHostRegistration.Start(services);
        SleepNotice.Start(services.GetService<IConnectionState>());
        TempFileSweep.StartInBackground();
        _heartbeat = new UiThreadHeartbeat(services.GetRequiredService<ResponsivenessMeter>(), Dispatcher);
        _heartbeat.Start();

        var shell = new ShellWindow();
        MainWindow = shell;
        shell.Host.HostPage = HostPage;
        shell.Host.Services = services;
        shell.Closing += (_, closing) => ShellPutAway.Closing(shell, closing, ShellPutAway.Open(this));
        ShellTray.Attach(shell);
        // What the tray's balloon promises: alerts while no one is signed in here.
        services.GetRequiredService<PresenceAlerts>().Start();

        // Started for the tray, the shell stays out of sight where the tray is what this copy is kept for.
        if (!(_startInTray && ShellTray.StartPutAway(shell)))
            shell.Show();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _heartbeat?.Stop();
        // A copy fetched earlier is installed once this copy has gone, when nothing holds it back;
        // an undecided hold may keep the exit waiting only so long.
        if (Services?.GetService<QuitUpdate>() is { } quitUpdate)
            Task.Run(quitUpdate.TryAsync).Wait(QuitUpdate.DecisionLimit);
        SingleInstance.StopAnswering();
        SingleInstance.Release();
        try
        {
            (Services as IDisposable)?.Dispose();
        }
        catch (Exception)
        {
            // A service that cannot be disposed synchronously must not turn an exit into a crash.
        }
        base.OnExit(e);
    }
}

/*
 * Wires the desktop host's offline features into dependency injection, then starts them once the
 * service provider has been built. AddOfflineHost first registers the local keys, data files and
 * enrolment index that the feature helpers share, then calls one helper per feature. Most helpers
 * read a configuration switch and register the full feature, a reduced form (read-only enrolments,
 * held-work counts, an eraser alone) or nothing. Start runs later, in a fixed order: the
 * after-sign-in run, then sittings, then revocation, then background refresh. Held work is instead
 * queued on the WPF dispatcher while services are being registered.
 */
using System.Windows;
using System.Windows.Threading;
using Raldalio.Application;
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Copy;
using Raldalio.Client.Offline.Items;
using EvtaRel.Hybrid;
using EvtaRel.UI.Services.Offline;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// Registers and starts the offline services of the desktop host.
/// </summary>
internal static class OfflineHostRegistration
{
    /// <summary>
    /// Checks the grant against the revocation list before each signed background refresh.
    /// </summary>
    internal static Func<CancellationToken, Task> RevocationBeforeSignedRefresh(IServiceProvider services) => ct =>
        RevocationServices.CheckNowAsync(services, "background-refresh", ct);

    public static IServiceCollection AddOfflineHost(IServiceCollection services, IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        // These three are shared by the helpers below, and the eraser factories resolve
        // IOfflineFiles and IOfflineLocalKeys from them.
        services.AddSingleton<IOfflineLocalKeys, DpapiOfflineLocalKeys>();
        services.AddSingleton<IOfflineFiles, OfflineDataFiles>();
        services.AddSingleton<IOfflineEnrolmentIndex, DpapiOfflineEnrolmentIndex>();

        AddCopyStoreHost(services, configuration);
        AddHeldWorkHost(services, configuration);
        AddSittingHost(services, configuration);
        AddDesktopHost(services, configuration);
        AddRevocationHost(services, configuration);
        AddRolloutHost(services, configuration);
        // The factories registered by these helpers run only when a service is first requested. A
        // dependency that is not registered therefore fails at resolution time, for the background
        // loop inside StartBackgroundRefresh's catch.
        AddBackgroundRefreshHost(services, configuration);

        return services;
    }

    private static void AddCopyStoreHost(IServiceCollection services, IConfiguration configuration)
    {
        // There are three cases: the full copy store with sync client and eraser, the eraser alone
        // when only the eraser switch is set, or no IOfflineCopyEraser at all when neither switch
        // is set.
        if (CopyStoreSettings.Registered(configuration))
        {
            services.AddRaldalioCopySyncClient(configuration, ClientVersion.UserAgent,
                configureHttp: http => http.AddHttpMessageHandler(ClientVersion.Handler));
            services.AddSingleton<ICopyRefreshPacer, ConnectionStateCopyPacer>();
            services.AddOfflineCopyStore(new CopyStoreOptions(ClientVersion.Current));
            // The host's eraser also removes the copy's files even where no copy was decrypted.
            services.AddSingleton<IOfflineCopyEraser>(sp => new HostCopyEraser(
                new CopyStoreEraser(
                    sp.GetRequiredService<ICopyStore>(),
                    sp.GetService<ILogger<CopyStoreEraser>>()),
                sp.GetRequiredService<IOfflineFiles>(),
                sp.GetService<ILogger<HostCopyEraser>>()));
        }
        else if (CopyStoreSettings.EraserRegistered(configuration))
        {
            // No copy is kept here, but what an earlier build left behind can still be erased.
            services.AddSingleton<IOfflineCopyEraser>(sp => new HostCopyEraser(
                new CopyStoreEraser(OfflineCopyStore.ForErasing(
                    sp.GetRequiredService<IOfflineFiles>(),
                    sp.GetRequiredService<IOfflineLocalKeys>(),
                    new CopyStoreOptions(ClientVersion.Current),
                    sp.GetService<ILogger<OfflineCopyStore>>()),
                    sp.GetService<ILogger<CopyStoreEraser>>()),
                sp.GetRequiredService<IOfflineFiles>(),
                sp.GetService<ILogger<HostCopyEraser>>()));
        }
    }

    private static void AddHeldWorkHost(IServiceCollection services, IConfiguration configuration)
    {
        // With the outbox off, only the held-work counts are registered and StartHeldWorkWhenBuilt
        // is never queued, so nothing starts held work by itself.
        if (!HeldWorkSettings.OutboxEnabled(configuration))
        {
            services.AddHeldWorkCountsWhileOff(ClientVersion.Current);
            return;
        }

        services.AddSingleton<IHeldItemsSetAside>(sp =>
            new HeldItemsSetAsideOnDisk(sp.GetRequiredService<ILogger<HeldItemsSetAsideOnDisk>>()));
        services.AddHeldWork(ClientVersion.Current, HeldWorkSettings.End(configuration));
        // Registration runs before the provider exists, so starting is deferred to dispatcher
        // idle, when App.Services can resolve HeldWorkStart. If Application.Current is null,
        // nothing is queued.
        StartHeldWorkWhenBuilt();
    }

    private static void AddSittingHost(IServiceCollection services, IConfiguration configuration)
    {
        // With enrolment off, enrolments stay read-only and neither the device client nor the
        // sitting services are registered.
        if (!OfflineSittingSettings.EnrolmentEnabled(configuration))
        {
            services.AddEnrolmentsReadOnly();
            return;
        }

        services.AddRaldalioDeviceClient(configuration, ClientVersion.UserAgent,
            configureHttp: http => http.AddHttpMessageHandler(ClientVersion.Handler));
        services.AddSingleton(new OfflineBuild(ClientVersion.Current));
        services.AddOfflineSitting(configuration);
        // The capture guard exists only when both enrolment and capture exclusion are switched on.
        if (OfflineSittingSettings.CaptureExclusion(configuration))
        {
            services.AddSingleton<ISittingCaptureGuard, WindowsCaptureExclusion>();
        }
    }

    private static void AddDesktopHost(IServiceCollection services, IConfiguration configuration)
    {
        services.AddSingleton<IHeldWorkAccounts, DpapiHeldWorkAccounts>();
    }

    private static void AddRevocationHost(IServiceCollection services, IConfiguration configuration)
    {
        AddRevocation(services, configuration, EmbeddedConfigProvider.PublicKey);
    }

    private static void AddRolloutHost(IServiceCollection services, IConfiguration configuration)
    {
        // With the rollout off, no IAfterSignInStep is registered, and Start then skips
        // OfflineAfterSignIn.
        if (!OfflineModeRolloutSettings.IsOn(configuration))
        {
            return;
        }

        services.AddSingleton<IOfflineModeFile>(_ => new OfflineModeFile(LocalDataFolder.Root));
        services.AddSingleton<IAfterSignInStep>(sp => new OfflineModeStep(
            sp.GetRequiredService<IRaldalioApiClient>(),
            sp.GetRequiredService<IOfflineModeFile>(),
            TimeProvider.System,
            sp.GetService<ILogger<OfflineModeStep>>()));
    }

    private static void AddBackgroundRefreshHost(IServiceCollection services, IConfiguration configuration)
    {
        var registered = BackgroundRefreshSettings.Registered(configuration);
        // Registered even where the loop is off, so that the scheduled task can still be kept or removed.
        services.AddSingleton(new BackgroundRefreshHostOptions(registered));
        services.AddSingleton<IRefreshTaskScheduler>(sp =>
            new SchtasksRefreshTask(sp.GetService<ILogger<SchtasksRefreshTask>>(), null));
        services.AddSingleton<IRefreshTaskMark>(_ => new FileRefreshTaskMark(null));
        services.AddSingleton(sp => new RefreshTaskKeeper(
            sp.GetRequiredService<IRefreshTaskScheduler>(),
            sp.GetRequiredService<IRefreshTaskMark>(),
            sp.GetService<ILogger<RefreshTaskKeeper>>()));
        // When the loop is off, registration stops here. The keeper, scheduler and mark above
        // remain, so StartBackgroundRefresh can still remove a task that an earlier run installed.
        if (!registered)
        {
            return;
        }

        services.AddSingleton<IPowerAndNetwork, WindowsPowerAndNetwork>();
        // The interface is mapped onto the CopyRefresher registration instead of constructing a
        // separate refresher.
        services.AddSingleton<ICopySignedRefresh>(sp => sp.GetRequiredService<CopyRefresher>());
        services.AddSingleton(sp => new BackgroundRefreshRun(
            sp.GetRequiredService<IOfflineEnrolmentStore>(),
            sp.GetRequiredService<ICopySignedRefresh>(),
            sp.GetRequiredService<ICopyMetaStore>(),
            TimeProvider.System,
            sp.GetService<ILogger<BackgroundRefreshRun>>(),
            sp.GetService<ICopyRefreshStop>()));
        services.AddSingleton(sp =>
        {
            // The loop asks whether a sitting is running or opening before any pass.
            var sitting = sp.GetService<IOfflineSitting>();
            // Both sitting services are resolved once, when the loop is built; the predicate below
            // rereads their state on each call.
            var opening = sp.GetService<OfflineSitting>();
            // The busy predicate is parsed as (sitting present and not Ended) or opening. For
            // example, a sitting in Ended with Opening false gives false, and Opening true gives
            // true whatever the sitting's phase.
            return new BackgroundRefreshLoop(
                sp.GetRequiredService<BackgroundRefreshRun>(),
                sp.GetService<ICopySync>(),
                sp.GetRequiredService<ISessionStorage>(),
                sp.GetRequiredService<IViewingAs>(),
                sp.GetService<IPowerAndNetwork>(),
                TimeProvider.System,
                null,
                sp.GetService<ILogger<BackgroundRefreshLoop>>(),
                () => sitting is not null && sitting.Phase != OfflineSittingPhase.Ended || (opening?.Opening ?? false),
                RevocationBeforeSignedRefresh(sp));
        });
    }

    private static void StartBackgroundRefresh(IServiceProvider services)
    {
        try
        {
            // A missing options registration counts as off.
            var on = services.GetService<BackgroundRefreshHostOptions>()?.On == true;
            var keeper = services.GetService<RefreshTaskKeeper>();
            // The keeper runs when the loop is on, or when it is off but the mark shows a task was
            // set, so that task can be dealt with. It runs on the thread pool and is not awaited,
            // so Start does not wait for it.
            if (keeper is not null && (on || services.GetService<IRefreshTaskMark>()?.IsSet == true))
            {
                var enrolments = services.GetService<IOfflineEnrolmentStore>();
                // The second argument reports whether any enrolment exists. It yields false when
                // no enrolment store is registered.
                _ = Task.Run(() => keeper.KeepAsync(on, async () => enrolments is not null
                        && (await enrolments.ListAsync().ConfigureAwait(false)).Count > 0, RefreshTaskDefinition.Command()));
            }
            if (!on)
            {
                return;
            }
            // GetService returns null when the loop was never registered.
            var loop = services.GetService<BackgroundRefreshLoop>();
            if (loop is null)
            {
                return;
            }
            loop.Start();
            var checks = services.GetService<DeviceCheckClient>();
            if (checks is not null)
            {
                // A refresh-now signal from the device checks is forwarded to the loop.
                checks.RefreshNowHeard += loop.Heard;
            }
        }
        catch (Exception exception)
        {
            // The log message carries only the exception's type name; the exception object is
            // passed separately.
            services.GetService<ILogger<BackgroundRefreshLoop>>()?.LogWarning(exception,
                "The background refresh could not start ({Exception})", exception.GetType().Name);
        }
    }

    /// <summary>Starts held work on the dispatcher once the application is idle.</summary>
    private static void StartHeldWorkWhenBuilt() => System.Windows.Application.Current?.Dispatcher.BeginInvoke(
        DispatcherPriority.ApplicationIdle, new Action(StartHeldWork));

    /// <summary>
    /// This parameterless overload matches the dispatcher's Action and reads the provider from
    /// App.Services.
    /// </summary>
    internal static void StartHeldWork() => StartHeldWork(App.Services);

    internal static bool StartHeldWork(IServiceProvider? services)
    {
        try
        {
            // The result is false when there is no provider or HeldWorkStart is not registered.
            var start = services?.GetService<HeldWorkStart>();
            if (start is null)
            {
                return false;
            }
            start.Start();
            return true;
        }
        catch (InvalidOperationException failure)
        {
            NotStarted(services, failure);
            return false;
        }
    }

    private static void NotStarted(IServiceProvider? services, InvalidOperationException failure)
    {
        try
        {
            // Failures while logging are swallowed, so a held-work start that did not succeed
            // never turns into a thrown exception.
            services
                ?.GetService<ILoggerFactory>()
                ?.CreateLogger("EvtaRel.Hybrid.Offline.HeldWork")
                ?.LogWarning("Held work did not start, so nothing is kept or sent by itself in this run ({Exception})", failure.GetType().Name);
        }
        catch (InvalidOperationException)
        {
        }
    }

    internal static bool AddRevocation(IServiceCollection services, IConfiguration configuration, string publicKey)
    {
        var feed = FeedUrl(configuration);
        if (string.IsNullOrWhiteSpace(feed)
            || !feed.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
            || !ReadsAsFeed(feed))
        {
            return false;
        }
        // If the revocation check declines to register, neither the list client nor the store is
        // added. True means all three were registered.
        if (!RevocationServices.AddRevocationCheck(services, configuration, publicKey))
        {
            return false;
        }
        services.AddRaldalioRevocationListClient(feed, ClientVersion.UserAgent);
        services.AddSingleton<IRevocationListStore>(sp => new FileRevocationListStore(
            sp.GetService<ILogger<FileRevocationListStore>>()));
        return true;
    }

    internal static bool ReadsAsFeed(string feed)
    {
        if (!Uri.TryCreate(feed.Trim(), UriKind.Absolute, out var parsed)
            || parsed.Scheme != Uri.UriSchemeHttps
            || string.IsNullOrEmpty(parsed.Host))
        {
            return false;
        }
        try
        {
            // The client's own rule about which address the list is read from.
            RevocationListClient.AddressFor(feed);
            // The untrimmed value is checked against the client's addressing rule. Only
            // UriFormatException and ArgumentException count as a rejection; other exceptions
            // propagate.
            return true;
        }
        catch (Exception exception) when (exception is UriFormatException || exception is ArgumentException)
        {
            return false;
        }
    }

    internal static string? FeedUrl(IConfiguration configuration)
    {
        var configured = configuration["Updates:FeedUrl"];
        // A missing or empty FeedUrl falls back to AzureBlobStorageUrl, and the result may be
        // null. A whitespace-only FeedUrl is not empty, so it is returned and then rejected by
        // AddRevocation without any fallback.
        return string.IsNullOrEmpty(configured) ? configuration["Updates:AzureBlobStorageUrl"] : configured;
    }

    /// <summary>
    /// Called once the service provider exists, from the client's startup step.
    /// </summary>
    public static void Start(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);
        try
        {
            // The run after sign-in only starts where a step was registered for it.
            if (services
                    .GetService<IServiceProviderIsService>()?
                    .IsService(typeof(IAfterSignInStep)) == true)
            {
                services.GetService<OfflineAfterSignIn>()?.Start();
            }
        }
        catch (Exception exception)
        {
            // Only the exception type name is logged here, not the exception itself.
            services.GetService<ILogger<OfflineAfterSignIn>>()?.LogWarning(
                "The run after sign-in could not start ({Exception})", exception.GetType().Name);
        }
        // These two calls are outside the try, so their failures reach the caller. Background
        // refresh comes last and catches its own failures.
        OfflineSittingServices.Start(services);
        RevocationServices.Start(services);
        StartBackgroundRefresh(services);
    }
}

/// <summary>
/// Whether this host runs the background refresh loop.
/// </summary>
/// <param name="On">Whether the background refresh is registered.</param>
internal sealed record BackgroundRefreshHostOptions(bool On);

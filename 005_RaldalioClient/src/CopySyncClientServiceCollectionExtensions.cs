/*
 * Wires the client's services into dependency injection. AddRaldalioCopySyncClient reads the API
 * base address from configuration and registers one shared SessionStorage and ConnectionRenewal.
 * It also registers a typed HttpClient for ICopySyncClient whose pipeline runs
 * ConnectTimeoutHandler, then any handlers the caller adds, then a RenewingHttpHandler as the
 * primary handler. AddOfflineCopyStore registers the offline copy services as singletons, and a
 * single concrete instance often backs several interfaces through forwarding factories. The
 * factories run only at resolve time, so the two methods may be called in either order, but both
 * are needed before ICopyCapabilities, ICopyRefresh or ICopySync can be resolved.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using Raldalio.Client.Modules;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Copy;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client
{
    /// <summary>
    /// Registration for the copy sync client and the offline copy store.
    /// </summary>
    public static class CopySyncClientServiceCollectionExtensions
    {
        /// <summary>
        /// Most a copy answer may weigh: 32 MiB.
        /// </summary>
        public const long MaxAnswerBytes = 32L * 1024 * 1024;

        /// <summary>
        /// Registers the copy sync client against the configured API,
        /// together with the shared <see cref="SessionStorage"/>, which
        /// also backs <see cref="ISessionStorage"/>. The consuming app
        /// may adjust the HTTP client through <paramref name="configureHttp"/>.
        /// The Timeout is infinite, so each request is bound by its own
        /// CancellationToken; the connect timeout abandons a hung connect.
        /// </summary>
        public static IServiceCollection AddRaldalioCopySyncClient(
            this IServiceCollection services,
            IConfiguration configuration,
            string userAgent = "Raldalio-Desktop/1.0",
            Action<IHttpClientBuilder> configureHttp = null)
        {
            // Both arguments are checked before anything is registered, so a null argument leaves
            // the collection unchanged.
            ArgumentNullException.ThrowIfNull(services);
            ArgumentNullException.ThrowIfNull(configuration);

            // GetValue returns null when the key is absent, which is turned into an immediate
            // failure at registration time rather than a later failure on first request.
            var apiBaseUrl = configuration.GetValue<string>("ApiSettings:BaseUrl")
                ?? throw new InvalidOperationException(
                    "ApiSettings:BaseUrl is not configured.");

            // The API layer assumes a trailing slash.
            apiBaseUrl = apiBaseUrl.TrimEnd('/') + "/";

            // TryAdd keeps any SessionStorage the host registered earlier.
            services.TryAddSingleton<SessionStorage>();
            // A forwarding factory makes ISessionStorage resolve to the same instance as
            // SessionStorage; registering the interface with its own implementation type would
            // create a second, separate instance.
            services.TryAddSingleton<ISessionStorage>(
                sp => sp.GetRequiredService<SessionStorage>());

            // TryAdd lets this registration and AddRaldalioDeviceClient share one
            // ConnectionRenewal instance whichever runs first.
            services.TryAddSingleton<ConnectionRenewal>();

            IHttpClientBuilder builder = services
                .AddHttpClient<ICopySyncClient, CopySyncClient>(client =>
                {
                    // Because of the trailing slash, a relative request path such as "copy" is
                    // appended to the base path instead of replacing its last segment.
                    client.BaseAddress = new Uri(apiBaseUrl);

                    client.DefaultRequestHeaders.Add("Accept", "application/json");
                    client.DefaultRequestHeaders.UserAgent.ParseAdd(userAgent);

                    // Without this, HttpClient's default 100-second timeout would cancel long
                    // requests regardless of their own tokens.
                    client.Timeout = Timeout.InfiniteTimeSpan;

                    // Responses the client buffers beyond 32 MiB fail instead of growing in
                    // memory.
                    client.MaxResponseContentBufferSize = MaxAnswerBytes;
                })
                .ConfigurePrimaryHttpMessageHandler(sp =>
                {
                    // The primary handler receives a factory for the socket handler plus the
                    // shared renewal service. The settings bypass any system proxy, decompress
                    // every supported encoding, allow one connection to the API so requests queue
                    // on it, and cap connecting at 6 seconds, twice the device client's limit.
                    return new RenewingHttpHandler(
                        () => new SocketsHttpHandler
                        {
                            UseProxy = false,

                            AutomaticDecompression = DecompressionMethods.All,

                            MaxConnectionsPerServer = 1,

                            ConnectTimeout = TimeSpan.FromSeconds(6)
                        },
                        sp.GetService<ConnectionRenewal>());
                })
                .AddHttpMessageHandler(() => new ConnectTimeoutHandler());

            // Runs after the settings above, so the caller's configuration can override them.
            // Handlers it adds sit between ConnectTimeoutHandler and the primary handler.
            configureHttp?.Invoke(builder);

            return services;
        }

        /// <summary>
        /// Registers the offline copy store and the services the client
        /// reads, lists and refreshes it through, all as singletons.
        /// </summary>
        public static IServiceCollection AddOfflineCopyStore(
            this IServiceCollection services,
            CopyStoreOptions options)
        {
            ArgumentNullException.ThrowIfNull(services);
            ArgumentNullException.ThrowIfNull(options);

            // The same options instance is also passed straight into the factories below, so every
            // consumer sees one object.
            services.AddSingleton(options);

            // TryAdd keeps a TimeProvider the host registered earlier, for example a controllable
            // clock in tests.
            services.TryAddSingleton(TimeProvider.System);
            // One CopyEpochs instance is shared by the store, the lists and the refresher.
            services.AddSingleton<CopyEpochs>();

            services.AddSingleton<ICopyMetaStore, CopyMetaStore>();
            // Required dependencies throw on resolve if unregistered. The logger is optional and
            // may be null.
            services.AddSingleton(sp => new OfflineCopyStore(
                sp.GetRequiredService<IOfflineFiles>(),
                sp.GetRequiredService<IOfflineLocalKeys>(),
                sp.GetRequiredService<ICopyMetaStore>(),
                sp.GetRequiredService<IOfflineEnrolmentStore>(),
                sp.GetRequiredService<IPinKeySource>(),
                sp.GetRequiredService<CopyEpochs>(),
                options,
                logger: sp.GetService<ILogger<OfflineCopyStore>>()));

            // Forwards to the single OfflineCopyStore rather than building another store.
            services.AddSingleton<ICopyStore>(
                sp => sp.GetRequiredService<OfflineCopyStore>());

            // The on-disk view and the committed reader share the one store.
            services.AddSingleton<ICopyOnDisk>(
                sp => sp.GetRequiredService<OfflineCopyStore>());
            // Same instance as ICopyStore and ICopyOnDisk.
            services.AddSingleton<ICommittedCopyReader>(
                sp => sp.GetRequiredService<OfflineCopyStore>());

            // CopyCapabilities needs ICopySyncClient, so AddRaldalioCopySyncClient must also be
            // called, or resolving this throws.
            services.AddSingleton(sp => new CopyCapabilities(
                sp.GetRequiredService<ICopySyncClient>(),
                sp.GetRequiredService<IOfflineFiles>(),
                sp.GetRequiredService<ISessionStorage>(),
                sp.GetRequiredService<TimeProvider>(),
                sp.GetService<ILogger<CopyCapabilities>>()));

            // Forwarding keeps the concrete type and the interface on one instance.
            services.AddSingleton<ICopyCapabilities>(
                sp => sp.GetRequiredService<CopyCapabilities>());

            // One OfflineCopyLists instance serves picks, recent opens and sync lists.
            services.AddSingleton(sp => new OfflineCopyLists(
                sp.GetRequiredService<IOfflineFiles>(),
                sp.GetRequiredService<IOfflineLocalKeys>(),
                sp.GetRequiredService<IOfflineEnrolmentStore>(),
                sp.GetRequiredService<ICopyCapabilities>(),
                sp.GetRequiredService<ISessionStorage>(),
                sp.GetRequiredService<IViewingAs>(),
                sp.GetRequiredService<CopyEpochs>(),
                options,
                sp.GetRequiredService<TimeProvider>(),
                sp.GetService<ILogger<OfflineCopyLists>>()));
            // The three forwarding registrations below all resolve to that instance.
            services.AddSingleton<IOfflinePicks>(
                sp => sp.GetRequiredService<OfflineCopyLists>());
            services.AddSingleton<IOfflineRecentOpens>(
                sp => sp.GetRequiredService<OfflineCopyLists>());
            services.AddSingleton<ICopySyncLists>(
                sp => sp.GetRequiredService<OfflineCopyLists>());

            // Refresh pacing defaults to none; a host may register its own
            // pacer beforehand.
            services.TryAddSingleton<ICopyRefreshPacer, NoCopyRefreshPacer>();

            // Takes the concrete OfflineCopyStore, so it works on the same instance exposed as
            // ICopyStore. Stop is set after construction from an optional registration and stays
            // null when no ICopyRefreshStop exists.
            services.AddSingleton(sp => new CopyRefresher(
                sp.GetRequiredService<ISessionStorage>(),
                sp.GetRequiredService<IViewingAs>(),
                sp.GetRequiredService<IOfflineEnrolmentStore>(),
                sp.GetRequiredService<IOfflineFiles>(),
                sp.GetRequiredService<IOfflineLocalKeys>(),
                sp.GetRequiredService<ICopyMetaStore>(),
                sp.GetRequiredService<OfflineCopyStore>(),
                sp.GetRequiredService<IPinKeySource>(),
                sp.GetRequiredService<IDeviceSignerSource>(),
                sp.GetRequiredService<ICopySyncClient>(),
                sp.GetRequiredService<ICopyCapabilities>(),
                sp.GetRequiredService<ICopySyncLists>(),
                sp.GetRequiredService<ICopyRefreshPacer>(),
                sp.GetRequiredService<CopyEpochs>(),
                options,
                sp.GetRequiredService<TimeProvider>(),
                sp.GetService<Microsoft.Extensions.Logging.ILogger<CopyRefresher>>())
            { Stop = sp.GetService<ICopyRefreshStop>() });

            // Forwards to the single CopyRefresher.
            services.AddSingleton<ICopyRefresh>(
                sp => sp.GetRequiredService<CopyRefresher>());

            // The schedule drives refreshes through ICopyRefresh. The stamp watch is optional and
            // may be null.
            services.AddSingleton(sp => new CopyRefreshSchedule(
                sp.GetRequiredService<ICopyRefresh>(),
                sp.GetRequiredService<ICopyMetaStore>(),
                sp.GetRequiredService<ISessionStorage>(),
                sp.GetRequiredService<IViewingAs>(),
                sp.GetRequiredService<ICopyRefreshPacer>(),
                sp.GetRequiredService<TimeProvider>(),
                sp.GetService<Microsoft.Extensions.Logging.ILogger<CopyRefreshSchedule>>(),
                stamps: sp.GetService<Raldalio.Client.Modules.ModuleStampWatch>()));

            // ICopySync is served by the schedule, not by the refresher directly.
            services.AddSingleton<ICopySync>(
                sp => sp.GetRequiredService<CopyRefreshSchedule>());

            // Refresh the copy as a step after sign-in.
            services.AddSingleton<IAfterSignInStep,
                Raldalio.Client.Offline.Copy.CopyRefreshStep>();

            // Returned for call chaining.
            return services;
        }
    }
}

/*
 * Registers a single connection monitor, exposed as both IConnectionState and
 * IConnectivityObserver, plus the screen services built on it: the try-now gate, held-work ledger
 * and watch, planned outage, outage banner and offline look. Defaults are added with TryAdd, so
 * any registration made before these calls keeps priority. Each factory runs when its service is
 * first resolved, and that is when the monitor, ledger and watch subscribe to AuthFlow.Cleared, if
 * an AuthFlow is registered.
 */
using System;
using EvtaRel.UI.Services.Offline;
using EvtaRel.UI.Services.Connectivity;
using Raldalio.Client;
using EvtaRel.UI.Services.Diagnostics;
using EvtaRel.UI.Services.Offline;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Connectivity;

/// <summary>Registers the connection state, reported through <see cref="IConnectivityObserver"/>,
/// and the screens built on it.</summary>
public static class ConnectivityServiceCollectionExtensions
{
    public static IServiceCollection AddConnectionState(this IServiceCollection services)
    {
        // This registers a fresh default instance, so FailFastWhenNotConnected stays false unless
        // ConnectivityOptions was registered earlier; it is not read from configuration here.
        services.TryAddSingleton(new ConnectivityOptions());
        services.TryAddSingleton<IWindowsNetwork, NoWindowsNetwork>();
        services.TryAddSingleton<IEpisodeLog, MemoryEpisodeLog>();
        services.TryAddSingleton<IProbeClient, NoProbeClient>();

        // This uses AddSingleton rather than TryAdd, so calling AddConnectionState twice adds a
        // second ConnectionMonitor registration, and resolving the type returns the later one.
        services.AddSingleton(sp =>
        {
            ConnectionMonitor monitor = new(
                sp.GetRequiredService<IProbeClient>(),
                sp.GetRequiredService<ConnectivityOptions>(),
                sp.GetRequiredService<IWindowsNetwork>(),
                sp.GetRequiredService<IEpisodeLog>(),
                sp.GetService<ICrashReporter>(),
                sp.GetService<ISessionStorage>(),
                TimeProvider.System,
                Random.Shared,
                logger: sp.GetService<ILogger<ConnectionMonitor>>(),
                app: sp.GetService<SignInApp>()?.Name.ToLowerInvariant());

            // A session ended here clears what the monitor holds for it at once.
            if (sp.GetService<AuthFlow>() is AuthFlow auth)
            {
                // The monitor subscribes to Cleared only when the monitor itself is first
                // resolved, so a sign-out before that point is not passed to it.
                auth.Cleared += monitor.SignedOutHere;
            }
            return monitor;
        });
        // Both interfaces forward to the one ConnectionMonitor singleton, so screens reading
        // IConnectionState see the same instance as observers of IConnectivityObserver.
        services.AddSingleton<IConnectionState>(sp => sp.GetRequiredService<ConnectionMonitor>());
        services.AddSingleton<IConnectivityObserver>(sp => sp.GetRequiredService<ConnectionMonitor>());

        AddConnectionScreens(services);
        return services;
    }

    /// <summary>The screens built on the connection state.</summary>
    private static void AddConnectionScreens(IServiceCollection services)
    {
        // When IConfiguration is absent, IsOn receives null and returns false, so the screens come
        // out Off.
        services.TryAddSingleton(sp => ConnectionScreens.From(sp.GetService<IConfiguration>()));

        services.TryAddSingleton(sp => new TryNowGate(
            sp.GetRequiredService<IConnectionState>(),
            TimeProvider.System,
            logger: sp.GetService<ILogger<TryNowGate>>()));

        services.TryAddSingleton(sp =>
        {
            AuthFlow? auth = sp.GetService<AuthFlow>();
            ISessionStorage? session = sp.GetService<ISessionStorage>();
            // The lambda captures auth and session, either of which may be null, and is evaluated
            // each time the ledger asks whether someone is signed in, not once here.
            HeldWorkLedger ledger = new(() => HeldWorkLedger.SignedIn(auth, session));
            if (auth is not null)
            {
                auth.Cleared += ledger.Clear;
            }
            return ledger;
        });

        services.TryAddSingleton(sp =>
        {
            AuthFlow? auth = sp.GetService<AuthFlow>();
            // When IHeldWorkRows is registered, itemLines builds a new array from rows.Rows on
            // every call, so the watch sees the current rows; otherwise it passes null.
            HeldWorkWatch watch = new(
                sp.GetRequiredService<IConnectionState>(),
                sp.GetRequiredService<HeldWorkLedger>(),
                sp.GetRequiredService<Raldalio.Client.Offline.IHeldWork>(),
                sp.GetRequiredService<ConnectionScreens>(),
                TimeProvider.System,
                logger: sp.GetService<ILogger<HeldWorkWatch>>(),
                itemLines: sp.GetService<IHeldWorkRows>() is { } rows
                    ? () => [.. System.Linq.Enumerable.Select(rows.Rows,
                        r => new HeldItemLines(r.Item.ItemId, r.Whose, r.Detail, r.FirstLine))]
                    : null,
                end: sp.GetService<IHeldWorkEnd>());
            if (auth is not null)
            {
                auth.Cleared += watch.SignedOut;
            }
            return watch;
        });

        // The default switch is LevelZero; registering another OfflineLookSwitch first replaces it
        // for the outage, banner and offline look below.
        services.TryAddSingleton(OfflineLookSwitch.LevelZero);

        // The planned-outage flag is on when the screens setting is on or the switch reports
        // IsAlways.
        services.TryAddSingleton(sp => new PlannedOutage(
            sp.GetRequiredService<IConnectionState>(),
            sp.GetRequiredService<ConnectionScreens>().On || sp.GetRequiredService<OfflineLookSwitch>().IsAlways,
            TimeProvider.System,
            logger: sp.GetService<ILogger<PlannedOutage>>()));

        services.TryAddSingleton(sp =>
        {
            IHeldNoteKeeper? keeper = sp.GetService<IHeldNoteKeeper>();
            // Without an IHeldNoteKeeper the banner gets a function that always returns false;
            // with one, keeper.IsOn is read on each call.
            return new OutageBanner(
                sp.GetRequiredService<IConnectionState>(),
                OutageBannerRules.IsOn(sp.GetService<IConfiguration>()) || sp.GetRequiredService<OfflineLookSwitch>().IsAlways,
                keeper is not null ? new Func<bool>(() => keeper.IsOn) : new Func<bool>(() => false),
                sp.GetRequiredService<TryNowGate>(),
                TimeProvider.System,
                logger: sp.GetService<ILogger<OutageBanner>>(),
                planned: sp.GetRequiredService<PlannedOutage>(),
                showAfter: sp.GetRequiredService<OfflineLookSwitch>().WaitsFor);
        });

        // When no IOfflineSitting is registered, a ClosedOfflineSitting is created as the
        // fallback.
        services.TryAddSingleton(sp => new OfflineLook(
            sp.GetRequiredService<IConnectionState>(),
            sp.GetRequiredService<OutageBanner>(),
            sp.GetRequiredService<PlannedOutage>(),
            sp.GetService<IOfflineSitting>() ?? new ClosedOfflineSitting(),
            sp.GetService<ISessionStorage>(),
            sp.GetService<AuthFlow>(),
            sp.GetRequiredService<OfflineLookSwitch>().On(sp.GetRequiredService<ConnectionScreens>()),
            TimeProvider.System,
            sp.GetService<ILogger<OfflineLook>>()));
    }
}

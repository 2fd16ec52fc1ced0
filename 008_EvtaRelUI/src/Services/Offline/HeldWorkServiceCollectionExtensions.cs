/*
 * Registers the offline held-work services in a dependency-injection container, choosing between a
 * full set and a counts-only set from configuration. The full set builds one shared graph of
 * singletons: a held-items store backed by offline files and local keys, a sent journal that the
 * store, the outbox and the held work all share, an outbox that sends held notes through the
 * registered sender, and HeldWork, which is also exposed under three interfaces. Every service is
 * built by a factory, so dependencies are resolved at first use and the order of registration
 * within the method does not matter. Start-up, end handling and the note keeper sit on top of that
 * same graph.
 */
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Offline;

/// <summary>Wires held-work for a UI host.</summary>
public static class HeldWorkServiceCollectionExtensions
{
    /// <summary>Adds the full held-work set when the outbox setting is on; otherwise only the read-only held counts.</summary>
    public static IServiceCollection AddHeldWorkIfEnabled(this IServiceCollection services, IConfiguration configuration, string writerVersion)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Only one branch runs: with the outbox off, no sender, journal or outbox is registered,
        // and IHeldWorkCounts is the only held-work service added.
        if (HeldWorkSettings.OutboxEnabled(configuration))
            AddHeldWork(services, writerVersion, HeldWorkSettings.End(configuration));
        else
            AddHeldWorkCountsWhileOff(services, writerVersion);
        return services;
    }

    /// <summary>
    /// Registers read-only counts of the work still held on this device while the outbox is off
    /// (no sender or journal).
    /// </summary>
    public static IServiceCollection AddHeldWorkCountsWhileOff(this IServiceCollection services, string writerVersion)
    {
        ArgumentNullException.ThrowIfNull(services);
        var options = new HeldWorkOptions(writerVersion);
        // This store is built without a journal and is not registered on its own, so it lives only
        // inside the counts wrapper; resolving it needs IOfflineFiles and IOfflineLocalKeys in the
        // container.
        services.AddSingleton<IHeldWorkCounts>(sp =>
            new HeldWorkCountsWhileOff(new HeldItemStore(
                sp.GetRequiredService<IOfflineFiles>(),
                sp.GetRequiredService<IOfflineLocalKeys>(),
                options,
                TimeProvider.System,
                logger: sp.GetService<ILogger<HeldItemStore>>())));
        return services;
    }

    /// <summary>
    /// Adds the full held-work set with the end-of-exercise handling off.
    /// </summary>
    public static IServiceCollection AddHeldWork(this IServiceCollection services, string writerVersion)
        => services.AddHeldWork(writerVersion, HeldWorkEndSettings.Off);

    /// <summary>
    /// Adds the held-items store, the sent journal, the outbox, the held work, its end handling
    /// and its start-up, all as singletons. <paramref name="end"/> sets whether held work is erased
    /// when an exercise ends.
    /// </summary>
    public static IServiceCollection AddHeldWork(this IServiceCollection services, string writerVersion, HeldWorkEndSettings end)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(end);
        // The same options instance is registered for consumers and handed straight to the
        // held-items store, so both see the same EraseAtEnd value.
        var options = new HeldWorkOptions(writerVersion) { EraseAtEnd = end.EraseAtEnd };
        services.AddSingleton(options);
        services.AddSingleton<HeldServerTime>();
        // TryAddEnumerable skips the filter if HeldServerTimeFilter is already registered, so
        // calling this twice does not put it into HTTP handler pipelines twice.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<Microsoft.Extensions.Http.IHttpMessageHandlerBuilderFilter, HeldServerTimeFilter>());
        // TryAdd keeps any IOutboxConnection registered earlier; without an IConnectionState the
        // outbox is treated as always online.
        services.TryAddSingleton<IOutboxConnection>(sp => { var c = sp.GetService<IConnectionState>(); return c is null ? new AlwaysOnline() : new OutboxConnection(c); });
        services.TryAddSingleton<IHeldNoteSender>(sp => sp.GetRequiredService<RaldalioApiClient>());
        // When the sender also implements IReceiptVerifier, the same instance verifies receipts;
        // otherwise the shared no-op verifier is used.
        services.TryAddSingleton<IReceiptVerifier>(sp => sp.GetRequiredService<IHeldNoteSender>() as IReceiptVerifier ?? NoReceiptVerifier.Instance);
        services.AddSingleton(sp => new SentJournal(
            sp.GetRequiredService<IOfflineFiles>(), sp.GetRequiredService<IOfflineLocalKeys>(),
            writerVersion, TimeProvider.System, logger: sp.GetService<ILogger<SentJournal>>()));
        // This factory asks for HeldItemStore, which is registered below; that works because
        // nothing is resolved until the first request.
        services.AddSingleton(sp => new SentJournalEpochWatch(
            sp.GetRequiredService<SentJournal>(), sp.GetRequiredService<HeldItemStore>(),
            sp.GetRequiredService<IReceiptVerifier>(),
            logger: sp.GetService<ILogger<SentJournalEpochWatch>>()));
        services.AddSingleton<IOfflineEpochObserver>(sp => new OutboxEpochObserver(
            sp.GetRequiredService<SentJournal>(), sp.GetRequiredService<Outbox>(),
            sp.GetRequiredService<ISessionStorage>()));

        services.AddSingleton(sp => new HeldItemStore(
            sp.GetRequiredService<IOfflineFiles>(),
            sp.GetRequiredService<IOfflineLocalKeys>(),
            options: options,
            TimeProvider.System,
            logger: sp.GetService<ILogger<HeldItemStore>>(),
            journal: sp.GetRequiredService<SentJournal>()));
        // Resolving the outbox requires IOfflineEnrolmentStore, IViewingAs and ISessionStorage to
        // be registered in the container outside this method.
        services.AddSingleton(sp => new Outbox(
            sp.GetRequiredService<HeldItemStore>(),
            sp.GetRequiredService<IHeldNoteSender>(),
            sp.GetRequiredService<IOfflineFiles>(),
            sp.GetRequiredService<IOfflineEnrolmentStore>(),
            sp.GetRequiredService<IViewingAs>(),
            sp.GetRequiredService<ISessionStorage>(),
            sp.GetRequiredService<IOutboxConnection>(),
            sp.GetRequiredService<HeldServerTime>(),
            TimeProvider.System,
            logger: sp.GetService<ILogger<Outbox>>(),
            journal: sp.GetRequiredService<SentJournal>(),
            epochWatch: sp.GetRequiredService<SentJournalEpochWatch>()));
        // ICopyMetaStore is optional here and may be null when none is registered.
        services.AddSingleton(sp => new HeldWork(
            sp.GetRequiredService<HeldItemStore>(),
            sp.GetRequiredService<Outbox>(),
            sp.GetRequiredService<ISessionStorage>(),
            sp.GetRequiredService<IViewingAs>(),
            sp.GetRequiredService<IOutboxConnection>(),
            sp.GetRequiredService<HeldServerTime>(),
            sp.GetService<ICopyMetaStore>(),
            sp.GetService<ILogger<HeldWork>>(),
            sp.GetRequiredService<SentJournal>()));
        // The three interfaces forward to the one HeldWork singleton rather than building their
        // own, so rows, counts and held work share state.
        services.AddSingleton<IHeldWork>(sp => sp.GetRequiredService<HeldWork>());
        services.AddSingleton<IHeldWorkRows>(sp => sp.GetRequiredService<HeldWork>());
        services.AddSingleton<IHeldWorkCounts>(sp => sp.GetRequiredService<HeldWork>());

        services.AddSingleton<IHeldWorkEnd>(sp => new HeldWorkEnd(
            sp.GetRequiredService<HeldWork>(),
            sp.GetRequiredService<HeldItemStore>(),
            sp.GetRequiredService<Outbox>(),
            sp.GetRequiredService<ISessionStorage>(), sp.GetService<IHeldItemsSetAside>(),
            end, sp.GetService<ILogger<HeldWorkEnd>>()));
        // Adds HeldItemsStep to the after-sign-in steps once, even if this method runs again.
        services.TryAddEnumerable(ServiceDescriptor.Singleton<IAfterSignInStep, HeldItemsStep>());

        // Unlike the outbox connection above, this requires IConnectionState, so resolving
        // OutboxRecovery or HeldWorkStart throws when none is registered.
        services.AddSingleton(sp => new OutboxRecovery(sp.GetRequiredService<IConnectionState>(), sp.GetRequiredService<Outbox>()));
        // One HeldWorkRunning instance is shared by HeldWorkStart and HeldNoteKeeper.
        services.AddSingleton(_ => new HeldWorkRunning());
        services.AddSingleton(sp => new HeldWorkStart(
            sp.GetRequiredService<OfflineAfterSignIn>(), sp.GetRequiredService<OutboxRecovery>(),
            sp.GetRequiredService<Outbox>(), sp.GetRequiredService<HeldWork>(),
            sp.GetRequiredService<ISessionStorage>(), sp.GetRequiredService<HeldWorkRunning>(),
            sp.GetService<ILogger<HeldWorkStart>>()));

        services.AddSingleton<IHeldNoteKeeper>(sp => new HeldNoteKeeper(
            sp.GetRequiredService<IHeldWork>(),
            sp.GetRequiredService<ISessionStorage>(),
            sp.GetRequiredService<IViewingAs>(),
            sp.GetRequiredService<HeldWorkRunning>()));
        return services;
    }
}

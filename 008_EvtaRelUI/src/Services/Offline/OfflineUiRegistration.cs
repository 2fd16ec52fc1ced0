using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Copy;
using Raldalio.Client.Offline.Items;
using Raldalio.Client.Offline.Reading;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.OfflineSignIn;
using EvtaRel.UI.Updates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// Registers the offline setting's shared state and the review's web placements.
/// Defaults leave offline off - every substitute says it cannot hold a session.
/// </summary>
public static class OfflineUiRegistration
{
    /// <summary>
    /// Registers only through TryAdd, except the three readers in AddReadersUi, so a host that
    /// registered its own lasting stores, gate or readers first keeps them. Returns the same
    /// collection so calls can be chained.
    /// </summary>
    public static IServiceCollection AddOfflineUi(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // Local keys and files kept in memory until a host supplies lasting ones.
        services.TryAddSingleton<IOfflineLocalKeys, MemoryOfflineLocalKeys>();
        services.TryAddSingleton<IOfflineFiles, MemoryOfflineFiles>();
        services.TryAddSingleton<IPinKeySource, VaultPinKeySource>();
        services.TryAddSingleton<IDeviceSignerSource, VaultDeviceSignerSource>();
        services.TryAddSingleton<IViewingAs, ViewingAsAdapter>();
        // Whether there is an enrolment to replay: absent until a sitting is captured,
        // which is the off switch.
        services.TryAddSingleton<IOfflineEnrolmentIndex, NoOfflineEnrolmentIndex>();
        services.TryAddSingleton<IOfflineEnrolmentStore, NoOfflineEnrolmentStore>();
        services.TryAddSingleton<ICopyStore, NoCopyStore>();
        services.TryAddSingleton<ICopyMetaStore, NoCopyMetaStore>();
        services.TryAddSingleton<IOfflineSitting, ClosedOfflineSitting>();
        services.TryAddSingleton<IOfflineAnswers, NoOfflineAnswers>();
        // The people register: absent until a sitting is captured for a person, which is the off switch.
        services.TryAddSingleton<IOfflinePeopleReader, NoOfflinePeopleReader>();
        // The deadlines register: absent likewise.
        services.TryAddSingleton<IOfflineDeadlinesReader, NoOfflineDeadlinesReader>();
        services.TryAddSingleton<IHeldWork, NoHeldWork>();
        services.TryAddSingleton<IHeldWorkCounts, NoHeldWorkCounts>();
        // The steps run after sign-in resolves this browser to an account.
        services.TryAddSingleton<OfflineAfterSignIn>(sp => new OfflineAfterSignIn(
            sp.GetRequiredService<Raldalio.Client.ISessionStorage>(),
            sp.GetRequiredService<IViewingAs>(),
            sp.GetServices<IAfterSignInStep>(),
            timeProvider: TimeProvider.System,
            logger: sp.GetService<ILogger<OfflineAfterSignIn>>()));
        // The copy store, and the nothings that hold that state until the copy path is switched on.
        AddCopyStoreUi(services);
        AddReadersUi(services);
        AddHeldWorkUi(services);
        // Captured sittings and the offline gate's shared state.
        AddSittingUi(services);
        // Desktop-host peers: editor redirects, second-press actions.
        AddDesktopHostUi(services);
        return services;
    }

    /// <summary>
    /// The copy store. Defaults are the nothings - nothing picked, nothing opened,
    /// no copy path - so offline behaves as though no copy exists.
    /// </summary>
    private static void AddCopyStoreUi(IServiceCollection services)
    {
        // Nothing picked and no recent opens.
        services.TryAddSingleton<IOfflinePicks, NoOfflinePicks>();
        services.TryAddSingleton<IOfflineRecentOpens, NoOfflineRecentOpens>();
        // No copy path: nothing fetches.
        services.TryAddSingleton<ICopySync, NoCopySync>();
        services.TryAddSingleton<ICopyOnDisk, NoCopyOnDisk>();
        services.TryAddSingleton<ICommittedCopyReader, NoCommittedCopyReader>();
    }

    /// <summary>
    /// The copy answering path: replaces the answers, people and deadlines substitutes
    /// with local readers when copying is switched on in configuration, and keeps the
    /// substitutes otherwise.
    /// </summary>
    private static void AddReadersUi(IServiceCollection services)
    {
        // The link is handed the whole provider rather than resolved pieces, so what it looks up
        // is resolved when it asks, not here.
        services.TryAddSingleton(sp =>
            new OfflineSittingLink(sp));

        // The cache's isolation, when the cache service offers it; none otherwise.
        services.TryAddSingleton<ICacheIsolation>(sp =>
            sp.GetService<Raldalio.Core.Interfaces.ICacheService>() as ICacheIsolation
            ?? NoCacheIsolation.Instance);
        // Guards the cache against the sitting; with NoCacheIsolation there is nothing to isolate,
        // but the guard is still built.
        services.TryAddSingleton(sp =>
            new SittingCacheGuard(
                sp.GetRequiredService<IOfflineSitting>(),
                sp.GetRequiredService<ICacheIsolation>()));
        // The clock the readers trust: system time checked against the sitting, the enrolment
        // index and the copy's metadata. The index and metadata are optional lookups, so a missing
        // registration gives null rather than a failure.
        services.TryAddSingleton(sp =>
            new CopyTrustedClock(
                TimeProvider.System,
                sp.GetRequiredService<IOfflineSitting>(),
                sp.GetService<IOfflineEnrolmentIndex>(),
                sp.GetService<ICopyMetaStore>()));

        // Off without copying: answering local is a choice this component never takes alone.
        services.Replace(ServiceDescriptor.Singleton<IOfflineAnswers>(sp =>
            !OfflineReadingSettings.CopyEnabled(sp)
                ? new NoOfflineAnswers()
                : new OfflineCopyAnswers(
                    sp.GetRequiredService<IOfflineSitting>(),
                    sp.GetRequiredService<CopyTrustedClock>(),
                    sp.GetService<IViewingAs>(),
                    sp.GetService<ILogger<OfflineCopyAnswers>>())));

        // Same rule as the answers: substitute unless copying is switched on.
        services.Replace(ServiceDescriptor.Singleton<IOfflinePeopleReader>(sp =>
            !OfflineReadingSettings.CopyEnabled(sp)
                ? new NoOfflinePeopleReader()
                : new PeopleQueryResponder(
                    sp.GetRequiredService<IOfflineSitting>(),
                    sp.GetRequiredService<CopyTrustedClock>(),
                    sp.GetService<IViewingAs>(),
                    sp.GetService<ILogger<PeopleQueryResponder>>())));

        // Same rule again; all three readers share one CopyTrustedClock and one sitting.
        services.Replace(ServiceDescriptor.Singleton<IOfflineDeadlinesReader>(sp =>
            !OfflineReadingSettings.CopyEnabled(sp)
                ? new NoOfflineDeadlinesReader()
                : new DeadlinesReader(
                    sp.GetRequiredService<IOfflineSitting>(),
                    sp.GetRequiredService<CopyTrustedClock>(),
                    sp.GetService<IViewingAs>(),
                    sp.GetService<ILogger<DeadlinesReader>>())));
    }

    /// <summary>
    /// Held work: the note keeper, the rows and the end step, all no-ops until an outbox add-on
    /// supplies them, plus held items kept in the offline files.
    /// </summary>
    private static void AddHeldWorkUi(IServiceCollection services)
    {
        // Registered first so an outbox add-on replaces it.
        services.TryAddSingleton<IHeldNoteKeeper, NoHeldNoteKeeper>();
        // No-ops until the outbox add-on supplies the kept notes.
        services.TryAddSingleton<IHeldWorkRows, NoHeldWorkRows>();
        services.TryAddSingleton<IHeldWorkEnd, NoHeldWorkEnd>();
        // Held items kept in the offline files.
        services.TryAddSingleton<IHeldItemsOnDisk>(sp =>
            new HeldItemsOnDisk(sp.GetRequiredService<IOfflineFiles>()));
    }

    /// <summary>
    /// Captured sittings and the offline gate's shared state. Every substitute below
    /// says the seal holds nothing, which leaves offline sign-in off.
    /// </summary>
    private static void AddSittingUi(IServiceCollection services)
    {
        // Registered as instances, so every consumer shares this exact build and the Off options
        // until a host registers others first.
        services.TryAddSingleton(OfflineBuild.Current);
        services.TryAddSingleton(OfflineSittingOptions.Off);
        services.TryAddSingleton<IOfflineDeviceClient, NoOfflineDeviceClient>();
        // Password-only gate: with no device client and a capture guard that captures nothing,
        // sign-in never takes the offline route.
        services.TryAddSingleton<IOfflineSignInGate, PasswordOnlySignInGate>();
        services.TryAddSingleton<ISittingCaptureGuard, NoSittingCaptureGuard>();
        services.TryAddSingleton<IOfflineNavigationSnapshots, MemoryNavigationSnapshots>();
        services.TryAddSingleton<OfflineSignInFlow>();
    }

    /// <summary>
    /// Desktop-shell placements: offline editor redirects and second-press actions
    /// the full shell does not wire.
    /// </summary>
    private static void AddDesktopHostUi(IServiceCollection services)
    {
        // The editor registry and update holds are concrete singletons; a host adding its own
        // first keeps that one.
        services.TryAddSingleton<EditorRegistry>();
        // Account labels are full-platform; a no-data lookup is the floor.
        services.TryAddSingleton<IHeldWorkAccounts, NoHeldWorkAccounts>();
        services.TryAddSingleton<UpdateHolds>();
    }
}

/*
 * Registers the offline sign-in services in a dependency injection container, gated by two
 * configuration switches read once at registration. The enrolment switch adds the enrolment store,
 * device check client, copy housekeeping, sitting checks, PIN change, enrolment, sign-in gate,
 * after-sign-in step and check schedule. The sitting switch also adds the held-session logout and
 * OfflineSitting. Every registration is a singleton factory, so nothing is built until it is first
 * resolved. AddEnrolmentsReadOnly is a separate path that registers only a read-only store, and
 * Start must run after the provider is built to link the connection monitor to the sitting and
 * start the schedule.
 */
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// Wires offline access onto the kiosk: enrolment, the device check and the held sitting.
/// </summary>
/// <remarks>
/// Gated on <see cref="OfflineSittingSettings.EnrolmentEnabled"/>; the held sitting also
/// needs <see cref="OfflineSittingSettings.SittingEnabled"/>.
/// </remarks>
public static class OfflineSittingServices
{
    /// <summary>
    /// Registers offline enrolment, the device check and, when the copy is switched on,
    /// the held sitting.
    /// </summary>
    /// <remarks>
    /// Off, nothing is registered.
    /// </remarks>
    public static IServiceCollection AddOfflineSitting(this IServiceCollection services,
        IConfiguration configuration)
    {
        // Both arguments are checked before any settings are read, so a null fails here rather
        // than inside the configuration lookups.
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        // With enrolment off, the collection comes back untouched and none of the types below can
        // be resolved, so callers must look them up with GetService.
        if (!OfflineSittingSettings.EnrolmentEnabled(configuration))
            return services;

        // The schedule factory below captures this value. Its setting at registration decides
        // whether that factory requires OfflineSitting, and later configuration changes do not
        // reach it.
        bool sitting = OfflineSittingSettings.SittingEnabled(configuration);
        // The options record carries the sitting switch to the sign-in gate.
        services.AddSingleton(new OfflineSittingOptions(sitting));

        // The store stamps its records with the version of the OfflineBuild resolved from the
        // container. AddEnrolmentsReadOnly reads OfflineBuild.Current instead.
        services.AddSingleton<IOfflineEnrolmentStore>(sp => new OfflineEnrolmentStore(
            sp.GetRequiredService<IOfflineFiles>(),
            sp.GetRequiredService<IOfflineLocalKeys>(),
            sp.GetRequiredService<IOfflineEnrolmentIndex>(),
            sp.GetRequiredService<OfflineBuild>().Version,
            sp.GetService<ILogger<OfflineEnrolmentStore>>()));

        // The logger and epoch observer are optional: GetService yields null when they are not
        // registered. Every other dependency must be present, or resolution throws.
        services.AddSingleton(sp => new DeviceCheckClient(
            sp.GetRequiredService<IOfflineDeviceClient>(),
            sp.GetRequiredService<IDeviceSignerSource>(),
            sp.GetRequiredService<IDevicePostureReader>(),
            sp.GetRequiredService<IHeldWorkCounts>(),
            sp.GetRequiredService<ICopyStore>(),
            sp.GetRequiredService<ICopyMetaStore>(),
            sp.GetRequiredService<IOfflineEnrolmentStore>(),
            sp.GetRequiredService<IOfflineFiles>(),
            sp.GetRequiredService<IOfflineLocalKeys>(),
            sp.GetRequiredService<IKeyVault>(),
            sp.GetRequiredService<IOfflineCopyEraser>(),
            sp.GetRequiredService<Raldalio.Client.ISessionStorage>(),
            sp.GetRequiredService<IViewingAs>(),
            sp.GetRequiredService<OfflineBuild>(),
            TimeProvider.System,
            logger: sp.GetService<ILogger<DeviceCheckClient>>(),
            epochs: sp.GetService<IOfflineEpochObserver>()
        ));

        // Housekeeping shares the enrolment store, copy stores, key vault and eraser with the
        // device check client, because each is a singleton.
        services.AddSingleton(sp => new OfflineCopyHousekeeping(
            sp.GetRequiredService<IOfflineEnrolmentStore>(),
            sp.GetRequiredService<ICopyStore>(),
            sp.GetRequiredService<ICopyMetaStore>(),
            sp.GetRequiredService<IKeyVault>(),
            sp.GetRequiredService<IOfflineCopyEraser>(),
            TimeProvider.System,
            logger: sp.GetService<ILogger<OfflineCopyHousekeeping>>()));

        // The checks take the same clock, TimeProvider.System, as the other factories, so
        // time-based decisions agree across them.
        services.AddSingleton(sp => new OfflineSittingChecks(
            sp.GetRequiredService<IOfflineEnrolmentStore>(),
            sp.GetRequiredService<ICopyStore>(),
            sp.GetRequiredService<IOfflineFiles>(),
            sp.GetRequiredService<IOfflineLocalKeys>(),
            sp.GetRequiredService<IPinKeySource>(),
            sp.GetRequiredService<IDevicePostureReader>(),
            sp.GetRequiredService<OfflineBuild>(),
            TimeProvider.System));

        // Asks for IOfflineSitting, which is registered only when the sitting is on; with the
        // sitting off, a ClosedOfflineSitting stands in.
        services.AddSingleton(sp => new OfflinePinChange(
            sp.GetRequiredService<OfflinePin>(),
            sp.GetRequiredService<IOfflineEnrolmentStore>(),
            sp.GetRequiredService<ICopyStore>(),
            sp.GetRequiredService<IPinKeySource>(),
            sp.GetRequiredService<IOfflineDeviceClient>(),
            sp.GetRequiredService<IDeviceSignerSource>(),
            sp.GetRequiredService<ISessionStorage>(),
            sp.GetRequiredService<IViewingAs>(),
            sp.GetService<IOfflineSitting>() ?? new ClosedOfflineSitting(),
            TimeProvider.System,
            logger: sp.GetService<ILogger<OfflinePinChange>>()));

        services.AddSingleton(sp => new OfflineEnrolment(
            sp.GetRequiredService<OfflinePin>(),
            sp.GetRequiredService<IKeyVault>(),
            sp.GetRequiredService<IDevicePostureReader>(),
            sp.GetRequiredService<IOfflineLocalKeys>(),
            sp.GetRequiredService<IOfflineFiles>(),
            sp.GetRequiredService<IOfflineEnrolmentStore>(),
            sp.GetRequiredService<ICopyStore>(),
            sp.GetRequiredService<ICopyMetaStore>(),
            sp.GetRequiredService<IOfflineDeviceClient>(),
            sp.GetRequiredService<OfflinePinChange>(),
            sp.GetRequiredService<ISessionStorage>(),
            sp.GetRequiredService<IViewingAs>(),
            sp.GetRequiredService<OfflineBuild>(),
            TimeProvider.System,
            null,
            logger: sp.GetService<ILogger<OfflineEnrolment>>()));

        // The revocation gate is optional. Without one, null is passed.
        services.AddSingleton<IOfflineSignInGate>(sp => new OfflineSignInGate(
            sp.GetRequiredService<IOfflineEnrolmentStore>(),
            sp.GetRequiredService<IOfflineLocalKeys>(),
            sp.GetRequiredService<DeviceCheckClient>(),
            sp.GetRequiredService<OfflineCopyHousekeeping>(),
            sp.GetRequiredService<OfflineSittingChecks>(),
            sp.GetRequiredService<IConnectionState>(),
            sp.GetRequiredService<OfflineSittingOptions>(),
            TimeProvider.System,
            logger: sp.GetService<ILogger<OfflineSignInGate>>(),
            revocation: sp.GetService<IRevocationGate>()));

        // The outbox is optional here and in the schedule below.
        services.AddSingleton<IAfterSignInStep>(sp => new DeviceCheckStep(
            sp.GetRequiredService<IOfflineEnrolmentStore>(),
            sp.GetRequiredService<IOfflineEnrolmentIndex>(),
            sp.GetRequiredService<DeviceCheckClient>(),
            sp.GetRequiredService<OfflineCopyHousekeeping>(),
            sp.GetRequiredService<OfflinePinChange>(),
            logger: sp.GetService<ILogger<DeviceCheckStep>>(),
            TimeProvider.System,
            null,
            outbox: sp.GetService<Outbox>()));

        // The schedule also resolves IOfflineSitting, with a ClosedOfflineSitting when the sitting is off.
        services.AddSingleton(sp =>
        {
            // OfflineSitting is registered only when sitting is true, so requiring it
            // unconditionally would throw with the sitting off. With sitting false, opening is
            // null and sittingOpening is passed as null.
            OfflineSitting? opening = sitting ? sp.GetRequiredService<OfflineSitting>() : null;
            return new DeviceCheckSchedule(
                sp.GetRequiredService<IOfflineEnrolmentStore>(),
                sp.GetRequiredService<DeviceCheckClient>(),
                sp.GetRequiredService<OfflineCopyHousekeeping>(),
                sp.GetRequiredService<IConnectionState>(),
                sp.GetRequiredService<IWindowsNetwork>(),
                sp.GetService<IOfflineSitting>() ?? new ClosedOfflineSitting(),
                TimeProvider.System,
                null,
                logger: sp.GetService<ILogger<DeviceCheckSchedule>>(),
                // Asked fresh at every fire: a window opening after the schedule was built holds
                // the next one.
                sittingOpening: opening == null ? null : () => opening.Opening,
                sp.GetService<Outbox>(),
                sp.GetService<IPowerAndNetwork>());
        });

        // Stopping here leaves LogoutHeldSession, OfflineSitting and IOfflineSitting unregistered.
        // This is why the factories above fall back to ClosedOfflineSitting.
        if (!sitting)
            return services;

        services.AddSingleton<IHeldSessionEnd>(sp => new LogoutHeldSession(
            sp.GetRequiredService<ISessionStorage>(),
            held =>
            {
                // The API client is looked up at logout time, not at registration. If none is
                // registered, the logout completes at once without any call.
                var api = sp.GetService<Raldalio.Client.IRaldalioApiClient>();
                return api == null ? Task.CompletedTask : api.LogoutAsync(held);
            }));

        // The sitting resolves the same DeviceCheckClient and housekeeping singletons that the
        // gate and schedule use, so all three act on one shared state.
        services.AddSingleton<OfflineSitting>(sp => new OfflineSitting(
            sp.GetRequiredService<OfflineSittingChecks>(),
            sp.GetRequiredService<OfflinePin>(),
            sp.GetRequiredService<ICopyStore>(),
            sp.GetRequiredService<IOfflineFiles>(),
            sp.GetRequiredService<DeviceCheckClient>(),
            sp.GetRequiredService<OfflineCopyHousekeeping>(),
            sp.GetRequiredService<ISittingLockSignals>(),
            sp.GetRequiredService<ISittingCaptureGuard>(),
            sp.GetRequiredService<IOfflineNavigationSnapshots>(),
            sp.GetRequiredService<IWindowsNetwork>(),
            sp.GetRequiredService<ISessionStorage>(),
            TimeProvider.System,
            null,
            logger: sp.GetService<ILogger<OfflineSitting>>(),
            heldSession: sp.GetRequiredService<IHeldSessionEnd>()));

        // Forwarding the interface to the concrete registration makes both resolve one instance.
        // The PIN change and schedule therefore see the same sitting that Start wires to the
        // monitor.
        services.AddSingleton<IOfflineSitting>(sp => sp.GetRequiredService<OfflineSitting>());

        return services;
    }

    /// <summary>
    /// Registers the enrolment store read-only, for a surface that only displays
    /// enrolment state.
    /// </summary>
    public static IServiceCollection AddEnrolmentsReadOnly(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        // The full store is wrapped in ReadOnlyOfflineEnrolmentStore and registered under the same
        // interface. If AddOfflineSitting also runs, the later registration is the one a single
        // resolve returns.
        services.AddSingleton<IOfflineEnrolmentStore>(sp =>
            new ReadOnlyOfflineEnrolmentStore(new OfflineEnrolmentStore(
                sp.GetRequiredService<IOfflineFiles>(),
                sp.GetRequiredService<IOfflineLocalKeys>(),
                sp.GetRequiredService<IOfflineEnrolmentIndex>(),
                OfflineBuild.Current.Version,
                sp.GetService<ILogger<OfflineEnrolmentStore>>())));
        return services;
    }

    /// <summary>
    /// After build, lets the connection monitor wait out a held sitting and starts the
    /// device check schedule. Best effort.
    /// </summary>
    public static void Start(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);
        try
        {
            // GetService returns null when the sitting is off, so the monitor is left alone.
            var sitting = services.GetService<OfflineSitting>();
            if (sitting != null)
            {
                var monitor = services.GetService<ConnectionMonitor>();
                // The delegate reads HoldsProbes on every call, so the monitor sees the sitting's
                // current state rather than a value fixed here.
                if (monitor != null)
                    monitor.ProbesHeld = () => sitting.HoldsProbes;
            }
            // With enrolment off, no schedule is registered and the null-conditional call skips
            // Start.
            services.GetService<DeviceCheckSchedule>()?.Start();
        }
        // Best effort: a failure here leaves offline access off and is logged.
        catch (Exception ex)
        {
            // Only the exception's type name is logged, not its message. If no logger is
            // registered, the failure passes silently.
            services.GetService<ILogger<DeviceCheckSchedule>>()?.LogWarning(
                "Offline access could not start ({Exception})", ex.GetType().Name);
        }
    }
}

/*
 * Builds, without starting anything, the service collection a windowless background refresh runs
 * on. It holds logging, the configuration, the clock, the session storage, the offline enrolment
 * store, offline sign-in, vault-backed keys, the copy sync client and store, an eraser, revocation
 * and finally a BackgroundRefreshRun. The collection is returned unbuilt, so nothing is resolved
 * until a provider is built from it.
 */
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Copy;
using EvtaRel.Hybrid.OfflineSignIn;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid.Offline;

/// <summary>The services the background refresh needs, without a window.</summary>
internal static class RefreshModeServices
{
	/// <summary>The services the refresh needs. <paramref name="configuration"/> and <paramref name="revocationKey"/> are values the caller already has.</summary>
	public static ServiceCollection Describe(IConfiguration configuration, string revocationKey = "")
	{
		ArgumentNullException.ThrowIfNull(configuration);

		var services = new ServiceCollection();
		services.AddLogging();
		services.AddSingleton(configuration);

		services.AddSingleton(TimeProvider.System);
		services.AddSingleton<SessionStorage>();
		// Forwards the interface to the concrete singleton, so both resolve to one shared
		// SessionStorage instance.
		services.AddSingleton<ISessionStorage>(sp => sp.GetRequiredService<SessionStorage>());

		services.AddSingleton<IViewingAs, NotViewingAs>();
		services.AddSingleton<IOfflineLocalKeys, DpapiOfflineLocalKeys>();
		services.AddSingleton<IOfflineFiles, OfflineDataFiles>();
		services.AddSingleton<IOfflineEnrolmentIndex, DpapiOfflineEnrolmentIndex>();
		// A factory is used so the store also gets ClientVersion.Current; its logger comes through
		// GetService and may be null.
		services.AddSingleton<IOfflineEnrolmentStore>(sp => new OfflineEnrolmentStore(
			sp.GetRequiredService<IOfflineFiles>(), sp.GetRequiredService<IOfflineLocalKeys>(), sp.GetRequiredService<IOfflineEnrolmentIndex>(),
			ClientVersion.Current, sp.GetService<ILogger<OfflineEnrolmentStore>>()));

		OfflineSignInHost.AddOfflineSignInHost(services, configuration);

		// The keys are read from the vault rather than resolved from a window.
		services.AddSingleton<IPinKeySource, VaultPinKeySource>();
		services.AddSingleton<IDeviceSignerSource, VaultDeviceSignerSource>();

		services.AddRaldalioCopySyncClient(configuration, ClientVersion.UserAgent,
			http => http.AddHttpMessageHandler(ClientVersion.Handler));
		services.AddOfflineCopyStore(new CopyStoreOptions(ClientVersion.Current));

		// The HostCopyEraser is handed both a CopyStoreEraser over the copy store and the offline
		// files.
		services.AddSingleton<IOfflineCopyEraser>(sp => new HostCopyEraser(
			new global::EvtaRel.UI.Services.Offline.CopyStoreEraser(
				sp.GetRequiredService<ICopyStore>(), sp.GetService<ILogger<global::EvtaRel.UI.Services.Offline.CopyStoreEraser>>()),
			sp.GetRequiredService<IOfflineFiles>(), sp.GetService<ILogger<HostCopyEraser>>()));

		OfflineHostRegistration.AddRevocation(services, configuration, revocationKey);

		// Resolves the interface to the CopyRefresher registration, so both names share one
		// instance.
		services.AddSingleton<ICopySignedRefresh>(sp => sp.GetRequiredService<CopyRefresher>());
		// The logger and the stop source are optional (GetService gives null when they are
		// absent); the other four are required and throw on resolution if they are missing.
		services.AddSingleton(sp => new BackgroundRefreshRun(
			sp.GetRequiredService<IOfflineEnrolmentStore>(), sp.GetRequiredService<ICopySignedRefresh>(),
			sp.GetRequiredService<ICopyMetaStore>(), sp.GetRequiredService<TimeProvider>(),
			sp.GetService<ILogger<BackgroundRefreshRun>>(), sp.GetService<ICopyRefreshStop>()));

		return services;
	}
}

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Registers the offline sign-in pieces into a host's service container.</summary>
public static class OfflineSignInServiceCollectionExtensions
{
    /// <summary>
    /// Registers the default offline sign-in pieces: the key vault, the PIN try store, the copy
    /// eraser, the device posture reader, the lock signals, the PIN prompt, the try policy, and
    /// the services built on them. Each registration is added only when the host has not already
    /// chosen one.
    /// </summary>
    public static IServiceCollection AddOfflineSignIn(this IServiceCollection services)
    {
        // TryAdd leaves any service the host registered first, so a host registration must run
        // before this call to win. Each default here stands in until the host supplies a real one.
        services.TryAddSingleton<IKeyVault, UnavailableKeyVault>();
        services.TryAddSingleton<IPinTryStore, MemoryPinTryStore>();
        services.TryAddSingleton<IOfflineCopyEraser, NoOfflineCopyEraser>();
        services.TryAddSingleton<IDevicePostureReader, UnknownDevicePostureReader>();
        services.TryAddSingleton<ISittingLockSignals, NoSittingLockSignals>();
        services.TryAddSingleton<IPinPrompt, NoPinPrompt>();
        // The policy is one shared instance; the try counts and erase point come from
        // PausesThenEraseAtTen, not from this file.
        services.TryAddSingleton<PinTryPolicy>(PinTryPolicy.PausesThenEraseAtTen);

        // These two are built on the pieces above and resolve whichever of them won, default or
        // host.
        services.TryAddSingleton<OfflinePin>();
        services.TryAddSingleton<OfflineRemoval>();

        return services;
    }

    /// <summary>
    /// Runs the host's own registrations, but only when the configuration enables the offline
    /// key vault. Otherwise it adds nothing, and the defaults from
    /// <see cref="AddOfflineSignIn"/> stay in place.
    /// </summary>
    public static IServiceCollection AddOfflineSignInHostAdapters(
        this IServiceCollection services,
        IConfiguration configuration,
        Action<IServiceCollection> register)
    {
        // Nothing is registered when the vault is off, so the defaults stay and the host's code is
        // never run.
        if (OfflineSignInSettings.VaultEnabled(configuration))
            register(services);

        return services;
    }
}

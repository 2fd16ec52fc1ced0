using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using EvtaRel.UI.Services.OfflineSignIn;

namespace EvtaRel.Hybrid.OfflineSignIn;

// Registers the Windows adapters for offline sign-in — key vault, PIN try store, device posture,
// lock signals and PIN prompt — through UI's AddOfflineSignInHostAdapters.
internal static class OfflineSignInHost
{
    public static IServiceCollection AddOfflineSignInHost(this IServiceCollection services, IConfiguration configuration)
    {
        // Every adapter is registered as a singleton, so the whole process shares one key vault,
        // one try store and one prompt.
        return services.AddOfflineSignInHostAdapters(configuration, adapters =>
        {
            adapters.AddSingleton<IKeyVault, TpmKeyVault>();
            adapters.AddSingleton<IPinTryStore, FilePinTryStore>();
            adapters.AddSingleton<IDevicePostureReader, WindowsDevicePostureReader>();
            adapters.AddSingleton<ISittingLockSignals, WindowsLockSignals>();
            adapters.AddSingleton<IPinPrompt, WindowsPinPrompt>();
        });
    }
}

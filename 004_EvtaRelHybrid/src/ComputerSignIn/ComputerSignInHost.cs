/*
 * Binds the Windows sign-in record store, Hello keys, TPM-backed computer PIN key and PIN prompt
 * to their service interfaces as singletons, so every resolver of one of these services gets the
 * same instance.
 */
using EvtaRel.Hybrid.OfflineSignIn;
using EvtaRel.UI.Services.ComputerSignIn;
using EvtaRel.UI.Services.OfflineSignIn;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.Hybrid.ComputerSignIn;

/// <summary>
/// The Windows rungs of the computer sign-in ladder, registered once as singletons.
/// </summary>
internal static class ComputerSignInHost
{
    public static IServiceCollection AddComputerSignInHost(this IServiceCollection services)
    {
        services.AddSingleton<IComputerSignInRecords, FileComputerSignInRecords>();
        services.AddSingleton<IHelloKeys, WindowsHelloKeys>();
        services.AddSingleton<IComputerPinKey, TpmComputerPinKey>();
        services.AddSingleton<IPinPrompt, EvtaRel.Hybrid.OfflineSignIn.WindowsPinPrompt>();

        return services;
    }
}

/*
 * Holds the offline sitting switch and reads the vault flag from configuration.
 */
using Microsoft.Extensions.Configuration;

namespace EvtaRel.UI.Services.OfflineSignIn;

public sealed record OfflineSittingOptions(bool SittingEnabled)
{
    public static OfflineSittingOptions Off { get; } = new(false);
}

public static class OfflineSignInSettings
{
    public const string VaultEnabledKey = "Offline:VaultEnabled";

    /// <summary>
    /// A missing or unparsable value reads as false.
    /// </summary>
    public static bool VaultEnabled(IConfiguration configuration) =>
        bool.TryParse(configuration[VaultEnabledKey], out bool value) && value;
}

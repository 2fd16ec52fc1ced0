using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// The switch for this browser's local offline path, read from configuration.
/// </summary>
public static class OfflineReadingSettings
{
    /// <summary>
    /// Read as "Offline:CopyEnabled", the section and key joined by a colon as configuration keys
    /// are.
    /// </summary>
    public const string CopyEnabledKey = "Offline:CopyEnabled";

    /// <summary>
    /// The one reading of the setting. Any value other than true, or no setting, leaves it off.
    /// </summary>
    public static bool CopyEnabled(IConfiguration? configuration) =>
        configuration is not null
        && bool.TryParse(configuration[CopyEnabledKey], out var enabled)
        && enabled;

    /// <summary>The same switch read from the host's configuration.</summary>
    public static bool CopyEnabled(IServiceProvider services) =>
        CopyEnabled(services.GetService<IConfiguration>());
}

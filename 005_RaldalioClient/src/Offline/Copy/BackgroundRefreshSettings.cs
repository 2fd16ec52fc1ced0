using Microsoft.Extensions.Configuration;

namespace Raldalio.Client.Offline.Copy;

/// <summary>The switch for the worker's background refresh: off unless the deployment
/// names the key and turns it on.</summary>
public static class BackgroundRefreshSettings
{
    public const string Key = "Offline:BackgroundRefresh";

    /// <summary>Whether the deployment left the refresh on.</summary>
    public static bool Enabled(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // A missing or unparseable value reads as off; only text that bool.TryParse reads as true,
        // such as "true" or "True", turns the refresh on.
        return bool.TryParse(configuration[Key], out var turned) && turned;
    }

    /// <summary>Whether the host should register the refresh at all: the setting on,
    /// and the copy store registered too.</summary>
    public static bool Registered(IConfiguration configuration) =>
        Enabled(configuration) && CopyStoreSettings.Registered(configuration);
}

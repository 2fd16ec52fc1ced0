using Microsoft.Extensions.Configuration;

namespace Raldalio.Client.Offline.Copy;

/// <summary>The switch for the offline copy on this computer: off unless the deployment names
/// the key and turns it on.</summary>
public static class CopyStoreSettings
{
    public const string Key = "Offline:CopyEnabled";

    /// <summary>Whether the host should register the copy store: the setting read as true.</summary>
    public static bool Registered(IConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        return bool.TryParse(configuration[Key], out var turned) && turned;
    }

    /// <summary>Whether the host should register only the eraser: the setting named but not on,
    /// so what an earlier copy left behind can still be erased.</summary>
    public static bool EraserRegistered(IConfiguration configuration) =>
        !Registered(configuration) && configuration[Key] is not null;
}

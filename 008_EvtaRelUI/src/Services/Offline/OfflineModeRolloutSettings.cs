using Microsoft.Extensions.Configuration;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// The roll-out switch for the offline mode, read from configuration. Absent or off keeps
/// everything as it was.
/// </summary>
public static class OfflineModeRolloutSettings
{
    /// <summary>The configuration key that turns the offline mode on.</summary>
    public const string FromAdminKey = "Offline:ModeFromAdmin";

    /// <summary>
    /// True only when <see cref="FromAdminKey"/> is explicitly true; a missing configuration or key is off.
    /// </summary>
    public static bool IsOn(IConfiguration? configuration) =>
        bool.TryParse(configuration?[FromAdminKey], out var on) && on;
}

using Microsoft.Extensions.Configuration;

namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>
/// The switches for offline sign-in on one kiosk. Enrolment rides
/// <see cref="OfflineSignInSettings"/>'s vault switch; the copy and capture exclusion
/// have keys of their own.
/// </summary>
public static class OfflineSittingSettings
{
    /// <summary>
    /// Whether the offline copy, and with it the held sitting, is switched on.
    /// </summary>
    public const string CopyEnabledKey = "Offline:CopyEnabled";

    /// <summary>
    /// Whether the held sitting uses capture exclusion. Off unless set to true.
    /// </summary>
    public const string CaptureExclusionKey = "Offline:SittingCaptureExclusion";

    /// <summary>Offline enrolment plus the device check.</summary>
    public static bool EnrolmentEnabled(IConfiguration configuration)
    {
        // Enrolment has no switch of its own: it follows the vault switch alone.
        return OfflineSignInSettings.VaultEnabled(configuration);
    }

    /// <summary>
    /// The held sitting, which also needs the copy switched on.
    /// </summary>
    public static bool SittingEnabled(IConfiguration configuration)
    {
        // The copy switch alone is not enough; with the vault off the sitting stays off whatever
        // the copy key says.
        return OfflineSignInSettings.VaultEnabled(configuration)
               && IsTrue(configuration, CopyEnabledKey);
    }

    /// <summary>
    /// Whether the held sitting uses capture exclusion; ignored without
    /// <see cref="SittingEnabled"/>.
    /// </summary>
    public static bool CaptureExclusion(IConfiguration configuration)
    {
        // Gated on SittingEnabled, so the exclusion key is ignored when the sitting is off.
        return SittingEnabled(configuration)
               && IsTrue(configuration, CaptureExclusionKey);
    }

    private static bool IsTrue(IConfiguration configuration, string key)
    {
        ArgumentNullException.ThrowIfNull(configuration);
        // A missing, empty or unparseable value counts as false; bool.TryParse accepts "true" in
        // any letter case, so only that enables a switch.
        return bool.TryParse(configuration[key], out var value) && value;
    }
}

using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Updates;

/// <summary>
/// Options for checking for EvtaRel UI updates. Hosts that set nothing
/// keep the defaults.
/// </summary>
public sealed class UpdateConfiguration
{
    /// <summary>
    /// Settings that are never set keep these defaults: checking on, hourly, the "stable" channel,
    /// and ApplyAll at launch.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>How often, in minutes, the running Raldalio re-checks for a newer version.</summary>
    public int CheckIntervalMinutes { get; set; } = 60;

    /// <summary>
    /// The complete version URL of the feed. It takes precedence over
    /// <see cref="AzureBlobStorageUrl"/> when both are present.
    /// </summary>
    public string FeedUrl { get; set; } = string.Empty;

    /// <summary>The URL of the Azure Blob Storage container that holds releases.</summary>
    public string AzureBlobStorageUrl { get; set; } = string.Empty;

    /// <summary>The channel to follow.</summary>
    public string DefaultChannel { get; set; } = "stable";

    /// <summary>
    /// What is applied at launch without being asked, or not at all. The default
    /// is <c>ApplyAll</c>.
    /// </summary>
    public string LaunchUpdatePolicy { get; set; } = "ApplyAll";

    /// <summary>The feed URL to check: an explicit <see cref="FeedUrl"/>, or the Azure store's.</summary>
    public string ResolvedFeedUrl => string.IsNullOrWhiteSpace(FeedUrl) ? AzureBlobStorageUrl : FeedUrl;

    /// <summary>
    /// Whether a launch of this installation applies the staged update: every
    /// policy but <c>NeverAutomatic</c> and <c>MandatoryOnly</c>, the unknown
    /// ones too.
    /// </summary>
    public bool AppliesUpdatesAtLaunch
        => !string.Equals(LaunchUpdatePolicy, "NeverAutomatic", StringComparison.OrdinalIgnoreCase)
           && !string.Equals(LaunchUpdatePolicy, "MandatoryOnly", StringComparison.OrdinalIgnoreCase);
}

namespace EvtaRel.UI.Updates;

/// <summary>
/// What a launch does with its check, kept on its own so its branches
/// can be tested without a real launch.
/// </summary>
public static class LaunchUpdateRules
{
    /// <summary>
    /// True when the launch should ask for the minimum version: updates
    /// are not applied at launch and the check found a newer version.
    /// </summary>
    public static bool AsksMinimumVersion(UpdateCheckResult? check, bool appliesAtLaunch) =>
        !appliesAtLaunch && check?.Outcome == UpdateCheckOutcome.Available
                         && check.Version is not null;

    /// <summary>
    /// As <see cref="AsksMinimumVersion(UpdateCheckResult?, bool)"/>,
    /// and also when work is waiting and a newer version is either
    /// available or already downloaded to this computer.
    /// </summary>
    public static bool AsksMinimumVersion(UpdateCheckResult? check, bool appliesAtLaunch,
        string? downloaded, bool itemsWait) =>
        AsksMinimumVersion(check, appliesAtLaunch)
        || (itemsWait && ((check?.Outcome == UpdateCheckOutcome.Available && check.Version is not null)
                          || downloaded is not null));

    /// <summary>
    /// True when the wait for waiting work ends: the check reached the
    /// feed and the running copy is up to date.
    /// </summary>
    public static bool EndsItemWait(UpdateCheckResult check) =>
        check.Outcome == UpdateCheckOutcome.UpToDate;

    /// <summary>
    /// Which version the launch installs, and whether it is already
    /// downloaded, or null when nothing is installed.
    /// </summary>
    public static LaunchUpdatePlan? Choose(UpdateCheckResult check, string? downloaded,
        bool appliesAtLaunch, bool belowMinimum,
        string? withdrawn = null)
    {
        // a downloaded copy of a version the feed has withdrawn is
        // not installed
        if (downloaded is not null && string.Equals(downloaded, withdrawn, StringComparison.OrdinalIgnoreCase))
            downloaded = null;

        // When the check found a version, an unreachable-feed fallback never applies: with updates
        // not applied at launch and no download, nothing installs even though a copy could be
        // fetched. Comparisons ignore case, so "1.2.0-RC" and "1.2.0-rc" count as the same
        // version.
        if (check.Outcome == UpdateCheckOutcome.Available && check.Version is { } feed)
        {
            // the feed's version is installed when updates apply at
            // launch or this copy is below the minimum
            if (appliesAtLaunch || belowMinimum)
                return new LaunchUpdatePlan(feed,
                    string.Equals(feed, downloaded, StringComparison.OrdinalIgnoreCase));

            // otherwise only a copy already downloaded is installed
            return downloaded is not null ? new LaunchUpdatePlan(downloaded, Downloaded: true) : null;
        }

        // the feed was out of reach: a downloaded copy is usable offline
        return check.Outcome == UpdateCheckOutcome.Unreachable && downloaded is not null
            ? new LaunchUpdatePlan(downloaded, Downloaded: true)
            : null;
    }

    /// <summary>
    /// How long the launch may spend deciding before going ahead as
    /// it is.
    /// </summary>
    public static readonly TimeSpan DecisionLimit = TimeSpan.FromSeconds(10);

    /// <summary>
    /// How long a fetch may go without reporting progress before it
    /// is given up on.
    /// </summary>
    public static readonly TimeSpan DownloadStallLimit = TimeSpan.FromSeconds(30);
}

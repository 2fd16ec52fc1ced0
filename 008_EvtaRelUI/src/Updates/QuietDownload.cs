using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Updates;

/// <summary>
/// Fetches an update in the background so that it is on this computer
/// for the next launch or exit to install.
/// </summary>
public sealed class QuietDownload
{
    private readonly IUpdateService _updates;
    private readonly UpdateHolds? _holds;
    private readonly ILogger<QuietDownload>? _logger;
    /// <summary>
    /// 0 when idle, 1 while TryAsync runs; swapped atomically so overlapping calls fetch at most
    /// once.
    /// </summary>
    private int _running;

    /// <summary>Binds to the registered services.</summary>
    public QuietDownload(IUpdateService updates, IServiceProvider services,
        ILogger<QuietDownload>? logger = null)
    {
        _updates = updates;
        // UpdateHolds is optional; when it is not registered, nothing holds the download back.
        _holds = services.GetService(typeof(UpdateHolds)) as UpdateHolds;
        _logger = logger;
    }

    /// <summary>
    /// True when updates apply at launch and the check found an
    /// available version that is neither the one already downloaded
    /// nor one the feed has withdrawn.
    /// </summary>
    public static bool Fetches(UpdateCheckResult? check, string? downloaded,
        bool appliesAtLaunch, string? withdrawn)
    {
        // The withdrawn test runs only after the other conditions pass, so a withdrawn version
        // that equals the downloaded one also returns false.
        if (appliesAtLaunch
            && check?.Outcome == UpdateCheckOutcome.Available
            && check.Version is { } version
            && !string.Equals(version, downloaded, StringComparison.OrdinalIgnoreCase))
        {
            return !string.Equals(version, withdrawn, StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    /// <summary>
    /// Fetches the version the check found when <see cref="Fetches"/>
    /// says so and no hold keeps the download back. It reports whether
    /// a copy was kept.
    /// </summary>
    /// <remarks>
    /// A fetch already in flight, a disabled service and a held
    /// download all fetch nothing.
    /// </remarks>
    public async Task<bool> TryAsync(UpdateCheckResult? check)
    {
        // The enabled test comes first so a disabled service never takes the flag; only the call
        // that swaps 0 to 1 goes on and must clear it in finally.
        if (!_updates.IsEnabled || Interlocked.Exchange(ref _running, 1) != 0)
            return false;

        try
        {
            if (!Fetches(check, _updates.DownloadedVersion, _updates.AppliesUpdatesAtLaunch,
                    _updates.WithdrawnVersion))
                return false;

            if (_holds is not null)
            {
                // RequiredAsync is handed over rather than awaited here, so the minimum version is
                // asked only if the hold rules need it.
                var hold = await _holds.DownloadHoldAsync(RequiredAsync).ConfigureAwait(false);
                if (hold.Holds)
                {
                    _logger?.LogInformation("In the background: not fetching {Version}, held for {Reason} ({Count})",
                        check!.Version, hold.Reason, hold.Count);
                    return false;
                }
            }

            // Fetches already proved check non-null with a version, so the null-forgiving operator
            // holds.
            _logger?.LogInformation("In the background: fetching {Version}", check!.Version);
            // The watchdog cancels silence, not total duration: slow
            // but advancing reads go on, while no progress for the
            // limit ends the fetch.
            using var watchdog = new StallWatchdog(LaunchUpdateRules.DownloadStallLimit, new Progress<int>(_ => { }));
            bool downloaded;
            try
            {
                // WaitAsync ends the await on cancellation even if DownloadAsync ignores the
                // token.
                downloaded = await _updates.DownloadAsync(watchdog, watchdog.Token)
                    .WaitAsync(watchdog.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (watchdog.HasStalled)
            {
                // Only a cancel caused by the stall is treated as a plain failure; any other
                // cancellation falls to the outer catch and also returns false.
                downloaded = false;
            }
            _logger?.LogInformation(downloaded
                    ? "In the background: {Version} is on this computer, and installs when the app is next closed or opened"
                    : "In the background: the fetch of {Version} did not finish; the next check tries again",
                check.Version);
            return downloaded;
        }
        catch (Exception ex)
        {
            // Only the exception type is logged, not its message.
            _logger?.LogInformation("In the background: the fetch did not go ahead ({Exception})",
                ex.GetType().Name);
            return false;
        }
        finally
        {
            // Cleared in finally so a throwing fetch does not block every later attempt.
            Volatile.Write(ref _running, 0);
        }
    }

    private async Task<bool> RequiredAsync()
    {
        var minimum = await _updates.CheckMinimumVersionAsync().ConfigureAwait(false);
        return minimum.UpdateRequired;
    }
}

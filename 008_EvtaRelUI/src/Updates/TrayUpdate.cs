using System.Diagnostics;
using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Updates;

/// <summary>
/// One attempt, made while the app sits in the tray, to settle the
/// newest feed version, download it when needed and install it.
/// </summary>
/// <remarks>
/// The tray calls this again every interval, so nothing here waits on
/// a signal that could be missed.
/// </remarks>
public sealed class TrayUpdate
{
    /// <summary>
    /// How often the tray tries again on its own.
    /// </summary>
    public static readonly TimeSpan PollInterval = UpdateWatch.PollInterval;

    /// <summary>
    /// The argument that starts the app in the tray.
    /// </summary>
    public const string StartsInTrayArgument = "--tray";

    private readonly IUpdateService _updates;
    private readonly UpdateHolds? _holds;
    private readonly ILogger<TrayUpdate>? _logger;
    /// <summary>
    /// 0 when idle, 1 while TryAsync runs; a tick that finds an attempt in flight returns false at
    /// once.
    /// </summary>
    private int _running;

    /// <summary>Binds to the registered services.</summary>
    public TrayUpdate(IUpdateService updates, IServiceProvider services,
        ILogger<TrayUpdate>? logger = null)
    {
        _updates = updates;
        _holds = services.GetService(typeof(UpdateHolds)) as UpdateHolds;
        _logger = logger;
    }

    /// <summary>
    /// True when the command line carries <see cref="StartsInTrayArgument"/>.
    /// </summary>
    public static bool StartsInTray(IEnumerable<string> args) =>
        args.Any(a => string.Equals(a, StartsInTrayArgument, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Checks, downloads when needed and, when nothing holds it back and
    /// <paramref name="stillPutAway"/> still answers true, installs and
    /// restarts in the tray. Says whether the install was started.
    /// </summary>
    public async Task<bool> TryAsync(Func<bool> stillPutAway)
    {
        if (!_updates.IsEnabled || Interlocked.Exchange(ref _running, 1) != 0)
            return false;

        try
        {
            var deciding = Stopwatch.StartNew();
            // One token bounds the check; the minimum ask below is bounded by whatever the
            // stopwatch says remains.
            using var cts = new CancellationTokenSource(LaunchUpdateRules.DecisionLimit);

            // Counting starts before the check so the two run side by side; it is awaited only if
            // the check leaves something to decide.
            var counting = _holds?.ItemsWaitingInTimeAsync() ?? Task.FromResult(0);

            var result = await _updates.CheckAsync(cts.Token).ConfigureAwait(false);
            // No newer version and no downloaded copy means nothing can be installed. An
            // up-to-date answer also ends the waiting-changes clock, while an unreachable feed
            // leaves it running.
            if (result.Outcome != UpdateCheckOutcome.Available && _updates.DownloadedVersion is null)
            {
                if (LaunchUpdateRules.EndsItemWait(result))
                    _holds?.ForgetItemWait();

                return false;
            }

            // the minimum is asked within what is left of the decision
            // limit rather than on top of it
            var itemsWaiting = await counting.ConfigureAwait(false);
            // The && short-circuits: the minimum is only asked when AsksMinimumVersion says so.
            // E.g. 3s spent checking leaves 7s.
            var belowMinimum = LaunchUpdateRules.AsksMinimumVersion(result, _updates.AppliesUpdatesAtLaunch,
                _updates.DownloadedVersion, itemsWaiting > 0)
                && await BelowMinimumAsync(LaunchUpdateRules.DecisionLimit - deciding.Elapsed)
                    .ConfigureAwait(false);

            var plan = LaunchUpdateRules.Choose(result, _updates.DownloadedVersion,
                _updates.AppliesUpdatesAtLaunch, belowMinimum, _updates.WithdrawnVersion);
            if (plan is null)
            {
                _logger?.LogInformation("Put away: nothing to install (feed {Outcome} {Version})",
                    result.Outcome, result.Version ?? "-");
                return false;
            }

            if (_holds is not null)
            {
                // Passing belowMinimum lets a required update get past waiting changes;
                // unconfirmed writes and open forms still hold it.
                var hold = await _holds.CheckAsync(belowMinimum, itemsWaiting).ConfigureAwait(false);
                if (hold.Holds)
                {
                    _logger?.LogInformation("Put away: not installing {Version}, held for {Reason} ({Count})",
                        plan.Version, hold.Reason, hold.Count);
                    // The hold is kept so its wait start and reason survive to the next tick or
                    // banner.
                    _holds.Remember(hold);
                    return false;
                }
            }

            // Tested after the hold so a held install is still logged and remembered.
            if (_updates.OtherCopiesOpen || !_updates.MayApplyAtLaunch(plan.Version))
                return false;

            if (!plan.Downloaded && !await DownloadAsync().ConfigureAwait(false))
            {
                _logger?.LogInformation("Put away: the download of {Version} did not finish", plan.Version);
                return false;
            }

            // Asked only after the download, which may take long; a window opened meanwhile
            // cancels the install but keeps the copy for the next launch.
            if (!stillPutAway())
            {
                _logger?.LogInformation("Put away: {Version} downloaded, but the window was opened again; the next launch installs it",
                    plan.Version);
                return false;
            }

            _logger?.LogInformation("Put away: installing {Version}, back by the clock after", plan.Version);
            // Restarts with the tray argument so the app comes back put away.
            return _updates.ApplyAndRestart(
            [
                StartsInTrayArgument,
            ]);
        }
        catch (Exception ex)
        {
            _logger?.LogInformation("Put away: the update did not go ahead ({Exception})", ex.GetType().Name);
            return false;
        }
        finally
        {
            Volatile.Write(ref _running, 0);
        }
    }

    private async Task<bool> BelowMinimumAsync(TimeSpan left)
    {
        // with no time left, or when the answer does not come in time,
        // this copy is taken as not below the minimum
        if (left <= TimeSpan.Zero)
            return false;

        try
        {
            var minimum = await _updates.CheckMinimumVersionAsync()
                .WaitAsync(left).ConfigureAwait(false);
            return minimum.UpdateRequired;
        }
        catch (TimeoutException)
        {
            // Only a timeout maps to false; other faults reach the caller's catch and end the
            // attempt.
            return false;
        }
    }

    private async Task<bool> DownloadAsync()
    {
        // a fetch that stops reporting progress is cancelled, which
        // takes the path that installs nothing
        using var watchdog = new StallWatchdog(LaunchUpdateRules.DownloadStallLimit, new Progress<int>(_ => { }));
        try
        {
            return await _updates.DownloadAsync(watchdog, watchdog.Token)
                .WaitAsync(watchdog.Token).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (watchdog.HasStalled)
        {
            return false;
        }
    }
}

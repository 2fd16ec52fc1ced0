using Microsoft.Extensions.Logging;

namespace EvtaRel.UI.Updates;

/// <summary>
/// At exit, installs a copy fetched earlier when nothing holds it
/// back, once this copy has gone.
/// </summary>
public sealed class QuitUpdate
{
    /// <summary>How long the exit may wait for an undecided hold.</summary>
    public static readonly TimeSpan DecisionLimit = TimeSpan.FromSeconds(5);

    private readonly IUpdateService _updates;
    private readonly UpdateHolds? _holds;
    private readonly ILogger<QuitUpdate>? _logger;

    /// <summary>Binds to the registered services.</summary>
    public QuitUpdate(IUpdateService updates, IServiceProvider services,
        ILogger<QuitUpdate>? logger = null)
    {
        _updates = updates;
        _holds = services.GetService(typeof(UpdateHolds)) as UpdateHolds;
        _logger = logger;
    }

    /// <summary>
    /// What the exit would install, without doing anything: the copy
    /// a fetch left here. No check runs at the exit, so only a copy
    /// left by an earlier one stands.
    /// </summary>
    public static string? Chooses(string? downloaded, bool appliesAtLaunch, string? withdrawn)
    {
        // at the exit there is no check, so the feed is taken as
        // out of reach
        var plan = LaunchUpdateRules.Choose(
            new UpdateCheckResult(UpdateCheckOutcome.Unreachable),
            downloaded, appliesAtLaunch, false, withdrawn);
        // Because the check is taken as unreachable, this returns the downloaded version unless it
        // is withdrawn, and null when nothing was downloaded.
        return plan?.Version;
    }

    /// <summary>
    /// Installs the downloaded copy on exit when nothing holds it back,
    /// and says whether the install was handed off.
    /// </summary>
    public async Task<bool> TryAsync()
    {
        try
        {
            // Inside the try so that a failing service read also ends in false instead of blocking
            // the exit.
            if (!_updates.IsEnabled)
                return false;

            var version = Chooses(_updates.DownloadedVersion, _updates.AppliesUpdatesAtLaunch,
                _updates.WithdrawnVersion);
            if (version is null)
                return false;

            // a copy that already landed is only installed while no
            // other copy of the app is open
            if (_updates.OtherCopiesOpen || !_updates.MayApplyAtLaunch(version))
                return false;

            if (_holds is not null)
            {
                // No minimum or waiting count is passed here, unlike the tray; the exit relies on
                // the hold's own reading.
                var hold = await _holds.CheckAsync(required: false).ConfigureAwait(false);
                if (hold.Holds)
                {
                    _logger?.LogInformation("Closing: not installing {Version}, held for {Reason} ({Count}); the next launch decides",
                        version, hold.Reason, hold.Count);
                    return false;
                }
            }

            _logger?.LogInformation("Closing: installing {Version} once this copy has gone, not started again", version);
            // The result says whether the install was handed off, not whether it succeeded.
            return _updates.ApplyOnQuit(version);
        }
        catch (Exception ex)
        {
            _logger?.LogInformation("Closing: the update did not go ahead ({Exception})", ex.GetType().Name);
            return false;
        }
    }
}

/*
 * Runs the client's update checks, downloads and installs through Velopack, and answers
 * release-note and minimum-version questions through the API. The constructor binds the "Updates"
 * configuration and builds an UpdateManager only when updating is enabled. A null manager, or one
 * that reports it is not installed, makes most calls return Disabled, false or null instead of
 * throwing. CheckAsync stores the pending update that DownloadAsync fetches, and the downloaded
 * asset it records is then handed on by ApplyAndRestart or ApplyOnQuit. Before handing over, both
 * apply paths require that no other copy is running from the install and that every draft is
 * confirmed saved. The install record holds the state that must outlive one run: last check, last
 * apply attempt, a withdrawn version and notes seen.
 */
using System.Diagnostics;
using System.Reflection;
using EvtaRel.Hybrid.Offline;
using EvtaRel.UI.Services.Drafts;
using EvtaRel.UI.Updates;
using Raldalio.Application.DTOs.Updates;
using Raldalio.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Velopack;
using Velopack.Locators;
using Velopack.Sources;

namespace EvtaRel.Hybrid;

/// <summary>
/// The shared client's update service for the hosted Hybrid process: Velopack against the
/// configured release feed and channel, with the API only for release notes and the
/// minimum-version rule.
/// <para>
/// Degradation is deliberate and total: when Velopack is disabled, not installed, cannot read the
/// feed, or any step throws, every check reports that nothing is available and sign-in proceeds
/// as usual. The updater never takes the application with it.
/// </para>
/// </summary>
public sealed class VelopackUpdateService : IUpdateService
{
    /// <summary>
    /// Lets only one download run at a time; a second caller waits here until the first one
    /// releases it.
    /// </summary>
    private readonly System.Threading.SemaphoreSlim _downloading = new(1, 1);
    private readonly IRaldalioApiClient _api;
    private readonly ILogger<VelopackUpdateService> _logger;
    private readonly UpdateConfiguration _config;
    private readonly InstallRecord _record;
    private readonly IDraftInventory? _drafts;
    private UpdateManager? _manager;
    /// <summary>
    /// The result of the latest check, read by DownloadAsync; null when the feed had nothing newer
    /// or no check has succeeded.
    /// </summary>
    private UpdateInfo? _pending;
    /// <summary>
    /// The asset a download finished or confirmed during this run, preferred over Waiting() when
    /// applying.
    /// </summary>
    private VelopackAsset? _fetched;

    /// <summary>
    /// True once the updater has been handed this copy, so its exit must not be read as a fault.
    /// </summary>
    internal bool HandedOver { get; private set; }

    public VelopackUpdateService(
        IRaldalioApiClient api,
        IConfiguration configuration,
        ILogger<VelopackUpdateService> logger,
        IDraftInventory drafts)
        : this(api, configuration, logger, new InstallRecord(logger), drafts)
    {
    }

    /// <summary>
    /// The record is passed in, and drafts may be null; with null drafts HoldsUnconfirmedWrites
    /// always answers false.
    /// </summary>
    internal VelopackUpdateService(
        IRaldalioApiClient api,
        IConfiguration configuration,
        ILogger<VelopackUpdateService> logger,
        InstallRecord record,
        IDraftInventory? drafts = null)
    {
        _api = api;
        _logger = logger;
        _config = new UpdateConfiguration();
        configuration.GetSection("Updates").Bind(_config);
        _record = record;
        _drafts = drafts;
        // Runs before the manager is built and before any property reads the record.
        _record.CarryAcross();

        // With updates disabled or no feed URL, _manager stays null and each manager-dependent
        // member degrades.
        if (IsEnabled)
            InitialiseManager();
    }

    public bool IsEnabled =>
        _config.Enabled && !string.IsNullOrWhiteSpace(_config.ResolvedFeedUrl);

    /// <summary>
    /// IsInstalled is false when the executable is not running from a Velopack install, so such a
    /// copy never checks, downloads or applies.
    /// </summary>
    private bool CanSelfUpdate =>
        IsEnabled && _manager is { IsInstalled: true };

    /// <summary>See <see cref="IUpdateService.AppliesUpdatesAtLaunch"/>.</summary>
    public bool AppliesUpdatesAtLaunch => _config.AppliesUpdatesAtLaunch;

    public string CurrentVersion =>
        _manager?.CurrentVersion?.ToString()
        ?? Assembly.GetExecutingAssembly().GetName().Version?.ToString(3)
        ?? "0.0.0";

    public DateTime? InstalledOnUtc => _record.InstalledOnUtc(CurrentVersion);

    public string Channel => _config.DefaultChannel;

    public DateTime? LastCheckedUtc => _record.LastCheckedUtc;

    public string? AvailableVersion { get; private set; }

    public string? JustUpdatedVersion => App.JustUpdatedVersion;

    public string? LastSeenVersion => _record.LastSeenVersion;

    /// <summary>
    /// Example: notes seen for "1.3.0", current "1.4.0", last seen "1.3.0" gives true; once "1.4.0"
    /// is marked seen it gives false.
    /// </summary>
    public bool ShouldShowReleaseNotes =>
        _record.NotesSeenForVersion != CurrentVersion
        && (JustUpdatedVersion is not null
            || (LastSeenVersion is not null && LastSeenVersion != CurrentVersion));

    public void MarkReleaseNotesSeen(string version) => _record.RecordNotesSeen(version);

    public void RecordSignedIn() => _record.RecordSignedIn(CurrentVersion);

    private void InitialiseManager()
    {
        try
        {
            var source = new SimpleWebSource(_config.ResolvedFeedUrl!.TrimEnd('/'));
            // The channel is fixed from configuration, so the feed is read for that channel only.
            _manager = new UpdateManager(source, new UpdateOptions { ExplicitChannel = _config.DefaultChannel });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Could not initialise the updater; sign-in is unaffected");
            _manager = null;
        }
    }

    public async Task<UpdateCheckResult> CheckAsync(CancellationToken cancellationToken = default)
    {
        if (!CanSelfUpdate)
            return new UpdateCheckResult(UpdateCheckOutcome.Disabled);

        try
        {
            var check = _manager!.CheckForUpdatesAsync();
            // Reading t.Exception marks a faulted check as observed, so a failure that arrives
            // after WaitAsync has given up is not left unobserved.
            _ = check.ContinueWith(
                t => t.Exception,
                CancellationToken.None,
                TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
            // Cancelling stops this wait only; the check itself carries on in the background.
            _pending = await check.WaitAsync(cancellationToken);
            _record.RecordCheck();
            // Runs before the null test, so "nothing newer" (a null version) also counts toward
            // marking a download as withdrawn.
            NoteWithdrawal(_pending?.TargetFullRelease.Version);

            if (_pending is null)
            {
                AvailableVersion = null;
                return new UpdateCheckResult(UpdateCheckOutcome.UpToDate);
            }

            AvailableVersion = _pending.TargetFullRelease.Version.ToString();
            return new UpdateCheckResult(UpdateCheckOutcome.Available, AvailableVersion);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is reported as Failed, like an unreachable feed.
            return new UpdateCheckResult(UpdateCheckOutcome.Failed);
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "Update check could not reach the feed");
            return new UpdateCheckResult(UpdateCheckOutcome.Failed);
        }
    }

    public async Task<bool> DownloadAsync(IProgress<int> progress, CancellationToken cancellationToken = default)
    {
        // Copied once so a check that replaces _pending during the download cannot change which
        // release is fetched.
        var pending = _pending;
        if (pending is null || _manager is null)
            return false;

        try
        {
            await _downloading.WaitAsync(cancellationToken);
        }
        catch (OperationCanceledException)
        {
            return false;
        }

        try
        {
            // Skips the transfer when this run already fetched that version, or a package of that
            // version is already waiting on disk from an earlier run.
            if (_fetched?.Version == pending.TargetFullRelease.Version
                || Waiting()?.Version == pending.TargetFullRelease.Version)
            {
                // Keeps _fetched set so the apply methods use this asset without reading the disk
                // again.
                _fetched ??= pending.TargetFullRelease;
                progress.Report(100);
                return true;
            }

            await _manager.DownloadUpdatesAsync(pending, p => progress.Report(p), cancellationToken);
            _fetched = pending.TargetFullRelease;
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Update could not be downloaded; revealing the sign-in form");
            return false;
        }
        finally
        {
            // Runs on every path after the wait succeeded, including early returns and failures; a
            // cancelled wait returns before taking the semaphore, so it releases nothing.
            _downloading.Release();
        }
    }

    /// <summary>
    /// Hands the downloaded update to the updater, which restarts the application, and closes this
    /// copy.
    /// </summary>
    public bool ApplyAndRestart() => ApplyAndRestart([]);

    public bool ApplyAndRestart(IReadOnlyList<string> restartArgs)
    {
        if (_manager is null)
            return false;

        // A package downloaded by an earlier run still counts when this run fetched nothing.
        var asset = _fetched ?? Waiting();
        if (asset is null)
        {
            _logger.LogInformation("Not applying an update: no downloaded package is on this computer");
            return false;
        }

        // Each guard declines the apply rather than risk closing other windows or unsaved drafts;
        // those properties log their own reason.
        if (OtherCopiesOpen)
            return false;

        if (HoldsUnconfirmedWrites())
            return false;

        try
        {
            // Recorded before the hand-off, so if the restarted copy is still the old version
            // MayApplyAtLaunch can hold back a repeat.
            _record.RecordApplyAttempt(asset.Version.ToString());
            _manager.WaitExitThenApplyUpdates(asset, silent: true, restart: true, restartArgs: [.. restartArgs]);
            HandedOver = true;
            _logger.LogInformation("Handed {Version} to the updater; this copy closes", asset.Version);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Update could not be applied; revealing the sign-in form");
            return false;
        }

        var app = System.Windows.Application.Current;
        // Shutdown is invoked on the WPF UI thread; the updater waits for this process to exit
        // before applying.
        app?.Dispatcher.Invoke(app.Shutdown);
        return true;
    }

    public bool ApplyOnQuit(string version)
    {
        // HandedOver stops a second hand-off when ApplyAndRestart has already passed this copy to
        // the updater.
        if (_manager is null || HandedOver)
            return false;

        var asset = _fetched ?? Waiting();
        // Applies only the version the caller names, compared without regard to case, so a package
        // that changed meanwhile is not installed unasked.
        if (asset is null || !string.Equals(asset.Version.ToString(), version, StringComparison.OrdinalIgnoreCase))
            return false;

        if (OtherCopiesOpen || HoldsUnconfirmedWrites())
            return false;

        try
        {
            _record.RecordApplyAttempt(asset.Version.ToString());
            // restart is false: the update installs after exit and the application is not started
            // again.
            _manager.WaitExitThenApplyUpdates(asset, silent: true, restart: false);
            HandedOver = true;
            _logger.LogInformation("Handed {Version} to the updater as the app closes; it is not started again", asset.Version);
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Update could not be handed over as the app closes; the next launch installs it");
            return false;
        }
    }

    /// <summary>
    /// True when there are drafts the user has made here that are not confirmed on the disk, or
    /// when the drafts cannot be read.
    /// </summary>
    internal bool HoldsUnconfirmedWrites()
    {
        // With no draft inventory there is nothing to hold back an update.
        if (_drafts is null)
            return false;

        try
        {
            // Flushes first so drafts that are only waiting to be written can reach Saved before
            // they are counted.
            _drafts.FlushAsync().GetAwaiter().GetResult();
            var held = _drafts.Current.Count(d => d.State != DraftSaveState.Saved);
            if (held > 0)
                _logger.LogInformation("Not applying an update: {Count} draft(s) are not confirmed on the disk", held);
            return held > 0;
        }
        catch (Exception ex)
        {
            // A drafts store that cannot be read is not evidence that nothing is held: defer.
            _logger.LogWarning("Not applying an update: held drafts could not be read ({Exception})", ex.GetType().Name);
            return true;
        }
    }

    /// <summary>
    /// Both the read and the write are scoped to CurrentVersion in the record.
    /// </summary>
    public DateTime? HeldWorkWaitSinceUtc => _record.HeldWorkWaitSince(CurrentVersion);

    public void RecordHeldWorkWait(DateTime? sinceUtc)
        => _record.RecordHeldWorkWait(sinceUtc, CurrentVersion);

    public bool OtherCopiesOpen
    {
        get
        {
            try
            {
                var processPath = Environment.ProcessPath;
                var installedFolder = processPath is not null
                    ? Path.GetDirectoryName(processPath)
                    : null;
                // Without a known executable folder or its parent there is no install root to
                // compare against, so no other copy is reported.
                if (installedFolder is null
                    || Directory.GetParent(installedFolder) is not { } root)
                    return false;

                // The trailing separator keeps a sibling folder whose name only begins with the
                // root's name from matching. Example: with the root at C:\X, the prefix is
                // "C:\X\", so C:\X2\app.exe does not count.
                var prefix = Path.TrimEndingDirectorySeparator(root.FullName) + Path.DirectorySeparatorChar;
                var self = Environment.ProcessId;
                // Only processes with the same image name as this one are examined.
                foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processPath)))
                {
                    using (process)
                    {
                        if (process.Id == self)
                            continue;

                        // A scheduled refresh runs the same image but does not count as an open copy.
                        if (RefreshAgent.IsRunningRefresh(process))
                            continue;

                        // A process whose image lies anywhere under the install root counts as an
                        // open copy.
                        string? path;
                        try
                        {
                            // A process whose module cannot be read is skipped.
                            path = process.MainModule?.FileName;
                        }
                        catch
                        {
                            continue;
                        }

                        if (path is not null && path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                        {
                            _logger.LogInformation("Not applying an update: another copy is open (process {Id})", process.Id);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A read this cannot perform is not evidence of a second copy.
                _logger.LogInformation(ex, "Could not check for other copies before an update");
            }

            return false;
        }
    }

    /// <summary>
    /// Reads the package waiting on disk, not _fetched, so it reflects downloads from earlier runs
    /// too.
    /// </summary>
    public string? DownloadedVersion => Waiting()?.Version.ToString();

    public string? WithdrawnVersion => _record.WithdrawnVersion;

    /// <summary>
    /// Compares what was downloaded with what the feed now serves and remembers a withdrawal, or
    /// forgets one once the feed offers the downloaded version again.
    /// </summary>
    private void NoteWithdrawal(SemanticVersion? newestOnFeed)
    {
        try
        {
            // With nothing downloaded there is nothing to withdraw, and any recorded withdrawal is
            // left as it is.
            var downloaded = Waiting()?.Version;
            if (downloaded is null)
                return;

            // Example: downloaded 2.1.0 and the feed's newest is 2.0.5 or nothing newer, so 2.1.0
            // is recorded as withdrawn; if the feed offers 2.1.0 again the record is cleared; if
            // it offers 2.2.0 the record is unchanged.
            var judged = UpdateWithdrawal.Judge(downloaded, newestOnFeed);
            if (judged is true)
                _record.RecordWithdrawn(downloaded.ToString());
            else if (judged is false && _record.WithdrawnVersion == downloaded.ToString())
                _record.RecordWithdrawn(null);
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "Could not compare the downloaded update with the feed");
        }
    }

    private VelopackAsset? Waiting()
    {
        // Reading the pending update is skipped entirely when this copy cannot update itself.
        if (!CanSelfUpdate || _manager is not { } manager)
            return null;

        try
        {
            // UpdatePendingRestart is a package that has been downloaded but not yet applied.
            return manager.UpdatePendingRestart;
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "Could not read the downloaded update");
            return null;
        }
    }

    public static readonly TimeSpan RetryAfterFailedApply = TimeSpan.FromMinutes(30);

    /// <summary>
    /// See <see cref="IUpdateService.MayApplyAtLaunch"/>. A version whose apply was attempted
    /// recently without taking effect is not applied again at launch until
    /// <see cref="RetryAfterFailedApply"/> has passed.
    /// </summary>
    public bool MayApplyAtLaunch(string version)
    {
        // Any version other than the last one attempted may apply. Example: "2.1.0" attempted at
        // 10:00 while "2.0.0" is still running is refused at 10:10 and allowed again from 10:30.
        if (_record.LastApplyAttempt is not (var attempted, var at) || attempted != version)
            return true;
        // Running the attempted version means the earlier apply took effect.
        if (CurrentVersion == version)
            return true;
        if (DateTime.UtcNow - at >= RetryAfterFailedApply)
            return true;

        _logger.LogWarning(
            "Not applying {Version} at launch: it was attempted {Minutes:N0} minutes ago and this is still {Current}",
            version, (DateTime.UtcNow - at).TotalMinutes, CurrentVersion);
        return false;
    }

    public async Task<string?> GetReleaseNotesAsync(string version)
    {
        try
        {
            return await _api.GetReleaseNotesAsync(version);
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "Release notes for {Version} could not be fetched", version);
            return null;
        }
    }

    public async Task<(bool UpdateRequired, string Message)> CheckMinimumVersionAsync()
    {
        // An install that cannot update itself is not held to a minimum version.
        if (!CanSelfUpdate)
            return (false, null);

        try
        {
            VersionInfoDto? info = await _api.CheckVersionAsync(CurrentVersion);
            // The minimum required version is returned as the message text; a null reply means no
            // update is required.
            return info is null ? (false, null) : (info.UpdateRequired, info.MinimumRequiredVersion);
        }
        catch (Exception ex)
        {
            _logger.LogInformation(ex, "Minimum-version check could not reach the API");
            return (false, null);
        }
    }
}

using Raldalio.Client.Offline;
using EvtaRel.Hybrid.Offline;
using System.Diagnostics;
using System.IO;

namespace EvtaRel.Hybrid;

/// <summary>
/// What is left of this product once it has been uninstalled: work the person had not published, the material it copied
/// out to work on, and the profile its browser engine kept.
/// </summary>
internal static class UninstallCleanup
{
    /// <summary>How long the uninstall waits on the offline data being erased.</summary>
    public static readonly TimeSpan OfflineEraseLimit = TimeSpan.FromSeconds(6);

    /// <summary>How long it waits for the browser engine to let go of its profile.</summary>
    public static readonly TimeSpan ProfileReleaseLimit = TimeSpan.FromSeconds(6);

    /// <summary>
    /// How long clearing the browsing data is given when the profile itself could not be removed.
    /// </summary>
    /// <remarks>
    /// Whatever removing the refresh task was given is taken off this.
    /// </remarks>
    public static readonly TimeSpan BrowsingDataLimit = TimeSpan.FromSeconds(12);

    /// <summary>How long removing the scheduled refresh task is given.</summary>
    public static readonly TimeSpan RefreshTaskLimit = TimeSpan.FromSeconds(2);

    /// <summary>How long a profile left by a build that is no longer installed is worth waiting on.</summary>
    public static readonly TimeSpan StaleProfileLimit = TimeSpan.FromSeconds(1);

    /// <summary>What the custom action's own timeout has to exceed, so that it reports the work rather than being killed mid-way through it.</summary>
    public static IReadOnlyList<TimeSpan> Limits { get; } = [OfflineEraseLimit, StaleProfileLimit, ProfileReleaseLimit, BrowsingDataLimit];

    public static void Run()
    {
        // The scheduler is created only inside the returned delegate, so when no task was marked,
        // nothing is created.
        var removeRefreshTask = RefreshTaskRemoval(new FileRefreshTaskMark(), () => new SchtasksRefreshTask());
        Run(UninstallFootprint.ThisComputer,
            limit => UninstallOfflineErase.ThisComputer().Run(limit),
            ProfileFolder.TryDelete,
            BrowsingDataEraser.TryClear,
            DateTime.UtcNow,
            removeRefreshTask);
    }

    /// <summary>
    /// The bounded removal of this machine's one task, or none when there was none — so that the common case never spends
    /// the process it would have to start.
    /// </summary>
    internal static Func<TimeSpan, bool>? RefreshTaskRemoval(IRefreshTaskMark mark, Func<IRefreshTaskScheduler> scheduler)
    {
        // Reading the mark is inside the try, so a mark that cannot be read means nothing is
        // removed.
        try { return mark.IsSet ? limit => scheduler().Remove(limit) : null; }
        catch (Exception) { return null; }       // unknown whether one was scheduled
    }

    /// <summary>
    /// The work over a footprint and a clock, so what it removes is decided once, by the test as well as by anything else.
    /// </summary>
    /// <remarks>
    /// Each step is tried on its own, so one that fails does not stop the rest.
    /// </remarks>
    internal static void Run(UninstallFootprint footprint, Func<TimeSpan, bool> eraseOffline, Func<string, TimeSpan, bool> deleteProfile, Func<string, TimeSpan, bool> clearBrowsingData, DateTime nowUtc, Func<TimeSpan, bool>? removeRefreshTask = null)
    {
        // The offline data is erased first, before any of the file and profile steps below.
        Try(() => { eraseOffline(OfflineEraseLimit); });

        var browsingData = BrowsingDataLimit;
        // The time given to removing the task is taken off what clearing the browsing data may
        // use, keeping the overall wait unchanged.
        if (removeRefreshTask is not null) { Try(() => { removeRefreshTask(RefreshTaskLimit); }); browsingData -= RefreshTaskLimit; }

        Try(() => FileDraftStore.TidyForUninstall(footprint.DraftsFolder, nowUtc, HeldItemFormat.EndAfter));
        // DateTime.MaxValue makes every file old enough, so anything not held open is removed.
        Try(() => TempFileSweep.Sweep(footprint.TempFolders, DateTime.MaxValue));
        Try(() => { if (File.Exists(footprint.TraceLog)) File.Delete(footprint.TraceLog); });

        // A profile folder that is missing is skipped. Each stale profile is waited on for at most
        // a second.
        foreach (var stale in footprint.StaleWebViewProfiles)
            Try(() => { if (Directory.Exists(stale)) deleteProfile(stale, StaleProfileLimit); });

        // The current profile, last.
        Try(() =>
        {
            if (!Directory.Exists(footprint.WebViewProfile)) return;
            // Once the profile is removed, there is no browsing data left to clear.
            if (deleteProfile(footprint.WebViewProfile, ProfileReleaseLimit)) return;

            // It could not be removed in time: its browsing data is cleared instead.
            if (Directory.Exists(footprint.WebViewProfile))
                clearBrowsingData(footprint.WebViewProfile, browsingData);
        });
    }

    private static void Try(Action step)
    {
        try { step(); } catch (Exception) { /* one that cannot be done is skipped rather than failing the rest */ }
    }
}

/// <summary>
/// The locations that matter once a product has gone, worked out on the machine the uninstall runs on.
/// </summary>
internal sealed record UninstallFootprint(IReadOnlyList<string> TempFolders, string TraceLog, string WebViewProfile, string DraftsFolder)
{
    public IReadOnlyList<string> StaleWebViewProfiles { get; init; } = [];

    /// <summary>The set of this computer's, as the uninstaller would resolve it at the moment it runs there.</summary>
    public static UninstallFootprint ThisComputer => new(
        TempFileSweep.Folders, ShellWindow.TraceLog, EvtaRel.Hybrid.WebViewProfile.Folder,
        Path.Combine(LocalDataFolder.Root, "drafts")) { StaleWebViewProfiles = EvtaRel.Hybrid.WebViewProfile.StaleFolders };
}

/// <summary>
/// Removes one browser engine's profile, and says whether it did.
/// </summary>
internal static class ProfileFolder
{
    private static readonly TimeSpan Pause = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Whether the folder is gone once the limit passed. Deletes its contents too, because a non-empty folder is not
    /// removed.
    /// </summary>
    public static bool TryDelete(string folder, TimeSpan limit)
    {
        // A folder that does not pass the check is never deleted, and the result is false.
        if (!IsProfileFolder(folder)) return false;   // rather remove nothing than everything

        var waiting = Stopwatch.StartNew();
        while (true)
        {
            // A folder already gone, including one removed by another process, counts as success.
            if (!Directory.Exists(folder)) return true;

            // The lock file is how the browser engine says an instance is using the profile; only once it can be removed
            // is the folder tried.
            if (BrowserHasLetGo(folder)) { try { Directory.Delete(folder, recursive: true); return true; } catch (IOException) { } catch (UnauthorizedAccessException) { } }

            // At least one attempt is always made, even with a zero limit. Retries come every 250
            // ms until the limit passes.
            if (waiting.Elapsed >= limit) return !Directory.Exists(folder);
            Thread.Sleep(Pause);
        }
    }

    /// <summary>
    /// Frees the profile's lock file when nothing has it open, and reports whether its profile can be removed.
    /// </summary>
    /// <remarks>
    /// Deleting is the test rather than whether the file exists: the engine holds it open for as long as it has the profile.
    /// </remarks>
    internal static bool BrowserHasLetGo(string folder)
    {
        var lockFile = Path.Combine(folder, "EBWebView", "lockfile");
        // A missing lock file also counts as let go.
        try { if (File.Exists(lockFile)) File.Delete(lockFile); return true; }
        catch (IOException) { return false; }            // somebody still has it, which is the whole question
        catch (UnauthorizedAccessException) { return false; }
    }

    /// <summary>Whether this looks like a browser profile folder, rather than one it is unsafe to empty.</summary>
    /// <remarks>A full path whose last part ends in <c>.WebView2</c> and that has a folder above it.</remarks>
    internal static bool IsProfileFolder(string folder)
    {
        if (string.IsNullOrWhiteSpace(folder) || !Path.IsPathFullyQualified(folder)) return false;

        // A trailing separator is trimmed, so "...\App.WebView2\" still matches.
        var name = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        if (!Path.GetFileName(name).EndsWith(".WebView2", StringComparison.OrdinalIgnoreCase)) return false;

        // A folder with nothing above it is never removed as somebody's profile.
        var parent = Path.GetDirectoryName(name);
        // For example, "C:\App.WebView2" is accepted because its parent is "C:\". A root such as
        // "C:\" has no file name ending in .WebView2, so it is already rejected above.
        return parent is { Length: > 0 };
    }
}

using System.Diagnostics;

namespace EvtaRel.Hybrid;

/// <summary>
/// Lets a new copy of the app end older copies of itself that are stuck without a window.
/// </summary>
/// <remarks>
/// A copy counts as stuck when it runs in the same session from the same executable, has no main window, and has been
/// running for at least <see cref="StartingLimit"/>.
/// </remarks>
internal static class StuckCopy
{
    /// <summary>How long a copy has to have been open to count as hopeless rather than merely busy.</summary>
    public static readonly TimeSpan StartingLimit = TimeSpan.FromSeconds(30);

    /// <summary>True when a copy is, to the best the question can be asked of it, the same copy that one is.</summary>
    public static bool IsStuck(bool sameSession, bool sameExe, bool hasWindow, TimeSpan runningFor)
        => sameSession && sameExe && !hasWindow && runningFor >= StartingLimit;

    /// <summary>Ends every copy of this one that is stuck behind the mutex, and says so. Returns whether any were ended.</summary>
    public static bool EndAll(string why)
    {
        try
        {
            // Without a path there is nothing to compare the other copies' executables against, so
            // no copy is ended.
            var path = Environment.ProcessPath;
            if (path is null) return false;                                         // there is nothing to be sure of

            using var self = Process.GetCurrentProcess();
            var session = self.SessionId;
            var ended = false;

            // The lookup is by file name only, so copies with the same name run from another
            // folder also come back here; the path comparison in IsStuck leaves them out.
            foreach (var match in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(path)))
            {
                // Each Process is disposed, whether it is skipped, ended or throws.
                using (match)
                {
                    if (match.Id == Environment.ProcessId) continue;                // not this one
                    // A refresh run is the same executable and may have no window, so it is passed
                    // over before IsStuck could end it.
                    if (Offline.RefreshAgent.IsRunningRefresh(match)) continue;     // not another window

                    try
                    {
                        // Reading another process's module can throw, for example when access is
                        // denied. The catch below skips only that copy.
                        var theirs = match.MainModule?.FileName;
                        // StartTime is local time, so it is compared with local now. A copy open
                        // for 29 seconds with no window is not yet stuck; at 30 it is.
                        var runningFor = DateTime.Now - match.StartTime;
                        if (!IsStuck(match.SessionId == session, string.Equals(theirs, path, StringComparison.OrdinalIgnoreCase), match.MainWindowHandle != IntPtr.Zero, runningFor))
                            continue;

                        UpdateLog.Write("start", $"Ending copy {match.Id}, started {match.StartTime:yyyy-MM-dd HH:mm:ss} and now with no window: {why}");
                        match.Kill();
                        // Counted as ended even if it has not exited within the 5 seconds.
                        match.WaitForExit(5000);
                        ended = true;
                    }
                    catch (Exception) { }
                }
            }
            return ended;
        }
        catch (Exception) { return false; }
    }
}

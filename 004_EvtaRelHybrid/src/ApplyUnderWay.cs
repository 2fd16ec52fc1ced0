using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace EvtaRel.Hybrid;

/// <summary>
/// Handles a launch that lands while a previous launch's update is still being applied:
/// instead of starting against files that are being replaced, it hands over to a waiter
/// that reopens the application once the updater has finished.
/// </summary>
internal static class ApplyUnderWay {
    /// <summary>
    /// How long after Apply returned a launch is still taken to meet the update being installed.
    /// </summary>
    public static readonly TimeSpan Window = TimeSpan.FromMinutes(3);

    /// <summary>
    /// <paramref name="attempt"/> is the version Apply installed and the time it returned,
    /// if any. True when that version differs from <paramref name="runningVersion"/>
    /// (ignoring case) and the attempt is not in the future and younger than
    /// <see cref="Window"/>.
    /// </summary>
    public static bool Looks(
        (string Version, DateTime AtUtc)? attempt,
        string runningVersion,
        DateTime nowUtc) =>
        attempt is { } value &&
        !string.Equals(value.Version, runningVersion, StringComparison.OrdinalIgnoreCase) &&
        nowUtc - value.AtUtc is { Ticks: >= 0 } elapsed && elapsed < Window;

    /// <summary>
    /// True when an update looks under way (see <see cref="Looks"/>, measured against the
    /// installed version where it can be read) and an Update.exe from the application
    /// root is running. A hidden PowerShell waiter is then started that waits for that
    /// updater and starts the application again through Update.exe.
    /// </summary>
    public static bool HandOver(string runningVersion) {
        // Any failure here only means the launch goes ahead as usual, so every path out answers
        // false rather than throwing.
        try {
            var attempt = new InstallRecord(NullLogger.Instance).LastApplyAttempt;
            // The installed version is preferred because the running build may already be the new
            // one; only when sq.version cannot be read does the running version stand in.
            if (!Looks(attempt, InstalledVersion() ?? runningVersion, DateTime.UtcNow)) {
                return false;
            }
            // The application root is taken as the parent of the running build's folder, where
            // Update.exe is looked for.
            var root = Directory.GetParent(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory))?.FullName;
            if (root == null) {
                return false;
            }
            var updateExe = Path.Combine(root, "Update.exe");
            if (!File.Exists(updateExe)) {
                return false;
            }
            // A recent Apply alone is not enough: the handover happens only while an updater from
            // this root is actually running.
            var installing = InstallingUpdater(updateExe);
            if (installing is null) {
                return false;
            }
            var powershell = Path.Combine(Environment.SystemDirectory, "WindowsPowerShell", "v1.0", "powershell.exe");
            if (!File.Exists(powershell)) {
                return false;
            }
            // The cast is safe here because null was ruled out just above.
            var script = WaiterScript((int)installing, updateExe, root);
            var waiter = Process.Start(new ProcessStartInfo(powershell) {
                ArgumentList = {
                    "-NoProfile", "-NonInteractive", "-WindowStyle", "Hidden",
                    "-EncodedCommand", Convert.ToBase64String(Encoding.Unicode.GetBytes(script))
                },
                WorkingDirectory = root,
                UseShellExecute = false,
                CreateNoWindow = true
            });
            if (waiter == null) {
                return false;
            }
            waiter.Dispose();
            // The waiter is not awaited; its handle is released and this launch reports true so
            // the caller stops starting.
            UpdateLog.Write("start", $"Opened while the updater installs {attempt.Value.Version} (process {installing}); the app opens again when it has finished");
            return true;
        } catch (Exception ex) {
            UpdateLog.Write("start", "Could not tell whether an update is being installed (" + ex.GetType().Name + "); starting as usual");
            return false;
        }
    }

    /// <summary>
    /// Waits until the given updater process is gone, for at most 120 seconds, then starts
    /// the application through Update.exe in the application root. The script is passed
    /// encoded, so no path goes through argument parsing.
    /// </summary>
    internal static string WaiterScript(int installing, string updateExe, string root) {
        // Single quotes in PowerShell are literal, and a quote inside is written twice, so a path
        // with an apostrophe stays one string.
        static string Quote(string s) => "'" + s.Replace("'", "''") + "'";
        // Invariant culture keeps the id free of group separators; SilentlyContinue lets the start
        // go ahead when the updater has already exited or the wait times out.
        return $"Wait-Process -Id {installing.ToString(CultureInfo.InvariantCulture)} -Timeout 120 -ErrorAction SilentlyContinue; " +
               $"Start-Process -FilePath {Quote(updateExe)} -ArgumentList 'start' -WorkingDirectory {Quote(root)}";
    }

    /// <summary>
    /// The version recorded in the sq.version file beside the running application
    /// (<c>&lt;version&gt;</c>), or null when it cannot be read.
    /// </summary>
    private static string? InstalledVersion() {
        try {
            var path = Path.Combine(AppContext.BaseDirectory, "sq.version");
            if (!File.Exists(path)) {
                return null;
            }
            // Only the first version element is taken, trimmed of surrounding space.
            var match = Regex.Match(File.ReadAllText(path), @"<version>([^<]+)</version>");
            return match.Success ? match.Groups[1].Value.Trim() : null;
        }
        catch {
            return null;
        }
    }

    /// <summary>
    /// The process id of a running Update.exe started from the given path, other than the
    /// process that started this instance.
    /// </summary>
    private static int? InstallingUpdater(string updateExe) {
        // The updater that started this process is skipped, since it is not installing anything
        // while it waits for this launch.
        var self = ParentProcessId();
        foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(updateExe))) {
            using (process) {
                if (process.Id == self) {
                    continue;
                }
                string? path;
                try {
                    path = process.MainModule?.FileName;
                }
                catch {
                    // Another session's or an elevated process: its path cannot be read.
                    continue;
                }
                // Both paths are made full so that relative or differently written forms of the
                // same file compare equal, ignoring case.
                if (path != null && string.Equals(Path.GetFullPath(path), Path.GetFullPath(updateExe), StringComparison.OrdinalIgnoreCase)) {
                    return process.Id;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// The basic process information the system reports, used to read the parent process id.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct ProcessBasicInformation {
        public IntPtr ExitStatus;
        public IntPtr PebBaseAddress;
        public IntPtr AffinityMask;
        public IntPtr BasePriority;
        public IntPtr UniqueProcessId;
        public IntPtr InheritedFromUniqueProcessId;
    }

    /// <summary>
    /// Information class 0 is the basic process information, whose last field is the parent id.
    /// </summary>
    [DllImport("ntdll.dll")]
    private static extern int NtQueryInformationProcess(IntPtr handle, int infoClass, ref ProcessBasicInformation info, int size, out int returned);

    private static int? ParentProcessId() {
        try {
            using var self = Process.GetCurrentProcess();
            var info = new ProcessBasicInformation();
            // A non-zero status means the call failed; the parent is then unknown and no updater
            // is skipped.
            if (NtQueryInformationProcess(self.Handle, 0, ref info, Marshal.SizeOf(info), out _) != 0) {
                return null;
            }
            return (int)info.InheritedFromUniqueProcessId;
        }
        catch {
            return null;
        }
    }
}

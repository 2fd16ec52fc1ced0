using System.IO;

namespace EvtaRel.Hybrid;

/// <summary>
/// The folders this application leaves material in that the application itself does not remove, and the age at which what
/// is left there stops being worth keeping.
/// </summary>
/// <remarks>
/// Nothing is deleted unless that age has passed, and a file another process has open is left alone.
/// </remarks>
public static class TempFileSweep
{
    /// <summary>Material in these is copied out of the installation or the database and becomes stale once it has been used.</summary>
    public static readonly TimeSpan MaxAge = TimeSpan.FromDays(7);

    /// <summary>The folders the sweep looks at: the shell's own, and the one holding the outbound mailer's staged copies.</summary>
    public static IReadOnlyList<string> Folders =>
    [
        ShellFileOpener.Folder,
        OutlookMail.StagingFolder,
    ];

    /// <summary>
    /// The folders cleared at start-up.
    /// </summary>
    public static IReadOnlyList<string> AtStart =>
    [
        OutlookMail.StagingFolder,
    ];

    /// <summary>Clears the folders in the background, so start-up does not wait on the file system.</summary>
    public static void StartInBackground()
        => Task.Run(() => Sweep(AtStart, DateTime.UtcNow - MaxAge));

    /// <summary>
    /// Reparse points are skipped during the walk, so a link inside a swept folder is never
    /// followed into somewhere else.
    /// </summary>
    private static readonly EnumerationOptions Within = new()
    {
        RecurseSubdirectories = true, AttributesToSkip = FileAttributes.ReparsePoint, IgnoreInaccessible = true,
    };

    /// <summary>
    /// Deletes everything in <paramref name="folders"/> last touched before the given instant. Returns how many files it
    /// removed. What another copy is using is not touched.
    /// </summary>
    public static int Sweep(IEnumerable<string> folders, DateTime olderThanUtc)
    {
        var removed = 0;

        foreach (var folder in folders)
        {
            try
            {
                if (!Directory.Exists(folder)) continue;
                // The sweep works only on a folder reached without going through a link.
                if (ReachedThroughLink(folder)) continue;

                // The listing is taken in full before anything is deleted, so deleting does not
                // disturb the enumeration.
                foreach (var file in Directory.EnumerateFiles(folder, "*", Within).ToList())
                    if (LastTouchedUtc(file) < olderThanUtc && TryDelete(file)) removed++;

                // Longest paths first: a child's path is always longer than its parent's, so
                // children are emptied and removed before the folder holding them.
                foreach (var dir in Directory.EnumerateDirectories(folder, "*", Within).ToList().OrderByDescending(d => d.Length))
                {
                    try { if (!Directory.EnumerateFileSystemEntries(dir).Any()) Directory.Delete(dir); }
                    catch (Exception) { }                          // filled back in since the listing; left rather than guessed at
                }
            }
            catch (Exception) { }
        }

        return removed;
    }

    /// <summary>
    /// Whether reaching the folder from <c>%TEMP%</c> passes through a link — which would make the sweep delete
    /// someone else's folder rather than its own.
    /// </summary>
    /// <remarks>
    /// The attribute check reports only the folder's own name, never its parents, so every level up to <c>%TEMP%</c> is checked.
    /// </remarks>
    internal static bool ReachedThroughLink(string folder)
    {
        var temp = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Path.GetTempPath()));
        // For a folder outside %TEMP%, the walk continues to the drive root, and a link anywhere
        // on the way counts.
        for (var level = new DirectoryInfo(Path.GetFullPath(folder)); level is not null; level = level.Parent)
        {
            // The walk stops at %TEMP% without testing it, so a link at %TEMP% or above it is not
            // counted.
            if (string.Equals(Path.TrimEndingDirectorySeparator(level.FullName), temp, StringComparison.OrdinalIgnoreCase)) return false;
            if (level.Exists && level.Attributes.HasFlag(FileAttributes.ReparsePoint)) return true;
        }
        return false;
    }

    private static DateTime LastTouchedUtc(string file)
    {
        // A copied file can keep an old write time while its creation time shows when it arrived.
        // The later of the two is used, so the file's age counts from its arrival.
        var created = File.GetCreationTimeUtc(file);
        var written = File.GetLastWriteTimeUtc(file);
        return created > written ? created : written;
    }

    private static bool TryDelete(string file)
    {
        try
        {
            // With no sharing, the open fails while any other handle is open. When it succeeds,
            // the file is deleted as the stream closes.
            using (new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.None, 1, FileOptions.DeleteOnClose)) { }
            // Success is judged by whether the file is gone, not by the open succeeding.
            return !File.Exists(file);
        }
        catch (Exception) { return false; }
    }
}

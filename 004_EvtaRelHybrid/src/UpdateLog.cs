namespace EvtaRel.Hybrid;

/// <summary>
/// Where the updater's own account of what it did goes: a file under the local data folder that a
/// user can be asked to look at.
/// </summary>
internal static class UpdateLog
{
    /// <summary>The size past which the live file is set aside.</summary>
    public const long MaxBytes = 256 * 1024;

    /// <summary>
    /// Serialises the size check, move and append among threads of this process only.
    /// </summary>
    private static readonly System.Threading.Lock Gate = new();

    /// <summary>The live file.</summary>
    public static string FilePath =>
        Path.Combine(LocalDataFolder.Root, "logs", "update.log");

    /// <summary>
    /// Appends one line. Never throws: the log is written from the update path, and a log file that
    /// will not open must not be what stops an update.
    /// </summary>
    public static void Write(string source, string message)
        => WriteTo(FilePath, source, message, DateTime.Now);

    /// <summary>
    /// One line, to <paramref name="path"/>. A file already past <see cref="MaxBytes"/> is moved
    /// aside before the line is written, replacing any earlier one, so the log cannot grow without
    /// bound.
    /// </summary>
    internal static void WriteTo(string path, string source, string message, DateTime now)
    {
        // Every failure is swallowed below, including directory creation, the move and the append.
        try
        {
            using (Gate.EnterScope())
            {
                // GetDirectoryName is non-null for a rooted file path such as FilePath.
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                var info = new FileInfo(path);
                // The move happens only once the file exceeds MaxBytes, so the live file can end
                // at MaxBytes plus one line.
                if (info is { Exists: true, Length: > MaxBytes })
                    File.Move(path, OldPath(path), overwrite: true);

                // The process id tells apart lines from copies that write to the same file.
                File.AppendAllText(path,
                    $"{now:yyyy-MM-dd HH:mm:ss.fff} [{Environment.ProcessId}] {source}: {message}{Environment.NewLine}");
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>The one file the previous history is kept in.</summary>
    internal static string OldPath(string path) => Path.ChangeExtension(path, ".old.log");
}

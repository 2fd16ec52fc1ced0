namespace EvtaRel.Hybrid;

/// <summary>
/// Writes a file so that a crash or a power cut leaves either the old contents or the new ones,
/// never a part: the new contents go to a file beside it, are flushed to the disk, and then
/// replace the old file in one move.
/// </summary>
internal static class DurableFile
{
    public static void WriteAllText(string path, string contents)
        => WriteAllBytes(path, System.Text.Encoding.UTF8.GetBytes(contents));

    public static void WriteAllBytes(string path, byte[] bytes)
    {
        var next = path + ".new";
        using (var stream = new FileStream(next, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            stream.Write(bytes);
            stream.Flush(flushToDisk: true);
        }
        File.Move(next, path, overwrite: true);
    }
}

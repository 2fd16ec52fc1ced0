using System.Security.Cryptography;
using System.Text;
using EvtaRel.UI.Services.Drafts;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// Keeps the UI's held drafts in files of this Windows user's own under the data folder, one file
/// a key, so a draft outlives a restart. A write goes through <see cref="DurableFile"/>.
/// </summary>
internal sealed class FileDraftStore(string folder) : IDraftFile
{
    /// <summary>The file a key is held in: its hash, so any key makes a safe file name.</summary>
    private string FileOf(string key) =>
        Path.Combine(folder, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(key))) + ".json");

    public string? Read(string key)
    {
        try
        {
            var path = FileOf(key);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public bool Write(string key, string contents)
    {
        try
        {
            PrivateFolder.Ensure(folder);
            DurableFile.WriteAllText(FileOf(key), contents);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>
    /// At uninstall: removes the drafts last written longer ago than <paramref name="endAfter"/>,
    /// as held work ends, and the folder once nothing is left in it.
    /// </summary>
    public static void TidyForUninstall(string folder, DateTime nowUtc, TimeSpan endAfter)
    {
        if (!Directory.Exists(folder)) return;
        foreach (var file in Directory.EnumerateFiles(folder))
        {
            if (File.GetLastWriteTimeUtc(file) + endAfter <= nowUtc) File.Delete(file);
        }
        if (!Directory.EnumerateFileSystemEntries(folder).Any()) Directory.Delete(folder);
    }
}

/*
 * Decides which file and folder paths the offline store accepts, and holds the reason strings
 * stores give when they refuse or fail an operation.
 */
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client.Offline;

public static class OfflineFileRules
{
    public const string PartialSuffix = ".partial";
    public const string NotAllowed = "The path is not one this store keeps.";
    public const string NoSpace = "There is not enough free space.";
    public const string DiskRefused = "The disk refused the write.";
    public const string ReadBackDiffers = "The file read back different from what was written.";
    public const string CouldNotRead = "The file could not be read.";
    public const string CouldNotList = "The folder could not be listed.";

    public static IReadOnlyList<string> Areas { get; } = new[] { "offline/", "items/" };

    /// <summary>
    /// A file must canonicalize, must not end in the partial suffix, and must lie strictly inside
    /// an area. "items/" alone fails and "items/a" passes if canonicalization keeps it. On failure
    /// canonical is empty.
    /// </summary>
    public static bool TryFile(string path, out string canonical)
    {
        canonical = string.Empty;
        if (!SealedPath.TryCanonical(path, out var candidate)) return false;
        if (candidate.EndsWith(PartialSuffix, StringComparison.Ordinal)) return false;
        if (!Areas.Any(area => candidate.StartsWith(area, StringComparison.Ordinal) && candidate.Length > area.Length)) return false;

        canonical = candidate;
        return true;
    }

    /// <summary>
    /// Unlike TryFile, the area itself is allowed: "offline/" loses its slash, canonicalizes, gets
    /// the slash back and matches. A prefix without a trailing slash fails.
    /// </summary>
    public static bool TryFolder(string? prefix, out string canonical)
    {
        canonical = string.Empty;
        if (string.IsNullOrEmpty(prefix) || !prefix.EndsWith('/')) return false;
        if (!SealedPath.TryCanonical(prefix[..^1], out var folder)) return false;
        var withSlash = folder + "/";
        if (!Areas.Any(area => withSlash.StartsWith(area, StringComparison.Ordinal))) return false;

        canonical = withSlash;
        return true;
    }
}

/*
 * Checks a relative path for a sealed file and folds it into one canonical spelling. The private
 * TryCanonical lowers ASCII capitals and turns backslashes into slashes, then checks each part
 * between slashes and stops at the first failure with a reason. Canonical turns that reason into
 * an ArgumentException, and the public TryCanonical discards it. For example, "Notes\\A.json"
 * becomes "notes/a.json".
 */
using System.Buffers;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// What a sealed file may be called: a short path of ASCII words joined by /, with no folder named by
/// dots and no Windows device name.
/// </summary>
public static class SealedPath
{
    /// <summary>
    /// Checked on the given length, and folding never changes the length.
    /// </summary>
    public const int MaxLength = 120;

    /// <summary>
    /// A lower-case ordinal set is enough because parts are folded before the lookup.
    /// </summary>
    private static readonly HashSet<string> DeviceNames = new(StringComparer.Ordinal)
    {
        "con", "prn", "aux", "nul",
        "com0", "com1", "com2", "com3", "com4", "com5", "com6", "com7", "com8", "com9",
        "lpt0", "lpt1", "lpt2", "lpt3", "lpt4", "lpt5", "lpt6", "lpt7", "lpt8", "lpt9",
    };

    /// <summary>The folded path, or ArgumentException saying why it is not one.</summary>
    public static string Canonical(string relativePath)
    {
        if (!TryCanonical(relativePath, out var canonical, out var reason))
            throw new ArgumentException("Not a sealed file path: " + reason + ".", nameof(relativePath));

        return canonical;
    }

    public static bool TryCanonical(string relativePath, out string canonical)
        => TryCanonical(relativePath, out canonical, out _);

    private static bool TryCanonical(string relativePath, out string canonical, out string reason)
    {
        canonical = string.Empty;

        if (string.IsNullOrEmpty(relativePath))
        {
            reason = "it is empty";
            return false;
        }

        if (relativePath.Length > MaxLength)
        {
            reason = $"it is longer than {MaxLength} characters";
            return false;
        }

        // Only 'A' to 'Z' are lowered, by adding 32 (65 becomes 97). Other characters pass through
        // here, and any non-ASCII character is rejected later by the per-part check.
        var folded = string.Create(relativePath.Length, relativePath, static (folded, given) =>
        {
            for (var index = 0; index < given.Length; index++)
            {
                var c = given[index];
                folded[index] = c is >= 'A' and <= 'Z' ? (char)(c + 32) : c == '\\' ? '/' : c;
            }
        });

        // Runs after folding, so a leading backslash is caught too. Index 0 exists because empty
        // input has already been rejected.
        if (folded[0] == '/')
        {
            reason = "it starts at a root";
            return false;
        }

        // Split keeps empty entries, so "a//b" or a trailing slash yields an empty part.
        foreach (var part in folded.Split('/'))
        {
            if (part.Length == 0)
            {
                reason = "it has an empty part";
                return false;
            }

            if (part is "." or "..")
            {
                reason = "it names a folder by dots";
                return false;
            }

            foreach (var c in part)
            {
                var within = c is (>= 'a' and <= 'z' or >= '0' and <= '9' or '_' or '-' or '.');
                if (!within)
                {
                    reason = "it holds a character outside a-z, 0-9, dot, underscore and hyphen";
                    return false;
                }
            }

            // Rejects names such as "a." and also "...", which the dots check above lets through.
            if (part[^1] == '.')
            {
                reason = "a part ends in a dot";
                return false;
            }

            // Compares only the text before the first dot, so "con.txt" and "nul.tar.gz" fail
            // while "console" passes.
            var root = part.Split('.')[0];
            if (DeviceNames.Contains(root))
            {
                reason = "a part is a Windows device name";
                return false;
            }
        }

        // The result is the folded input itself, with nothing trimmed or joined.
        canonical = folded;
        reason = string.Empty;
        return true;
    }
}

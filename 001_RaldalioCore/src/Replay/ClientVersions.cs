using System;

namespace Raldalio.Core.Replay;

/// <summary>
/// Reads the version an app reports, and compares it with a minimum.
/// </summary>
public static class ClientVersions
{
    /// <summary>The longest version text that is read at all.</summary>
    public const int MaxLength = 32;

    /// <summary>
    /// The version in <paramref name="text"/>, with an optional leading "v" and any pre-release or
    /// build suffix dropped, and missing parts read as 0; null when it is not a version.
    /// </summary>
    public static Version? Parse(string? text)
    {
        if (string.IsNullOrWhiteSpace(text)) return null;
        var trimmed = text.Trim();
        // Length is checked after trimming and before any parsing.
        if (trimmed.Length > MaxLength) return null;
        if (trimmed.StartsWith('v') || trimmed.StartsWith('V')) trimmed = trimmed.Substring(1);
        // This drops a pre-release or build tail: "1.4.2-beta+7" is read as "1.4.2".
        var suffix = trimmed.IndexOfAny(new[] { '-', '+' });
        if (suffix >= 0) trimmed = trimmed.Substring(0, suffix);
        // Version.TryParse needs two to four parts, so a bare "7" is refused.
        if (!Version.TryParse(trimmed, out var parsed)) return null;
        return new Version(parsed.Major, parsed.Minor, Math.Max(parsed.Build, 0), Math.Max(parsed.Revision, 0));
    }

    /// <summary>
    /// Whether <paramref name="version"/> is below <paramref name="floor"/>. No floor means
    /// nothing is below it; a version that cannot be read is below any floor.
    /// </summary>
    public static bool IsBelow(string? version, string? floor)
    {
        var minimum = Parse(floor);
        // A floor that cannot be read never marks a version as below it.
        if (minimum is null) return false;
        var current = Parse(version);
        return current is null || current < minimum;
    }
}

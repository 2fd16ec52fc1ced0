using System.Text.RegularExpressions;
using ValraNix.DocumentStorage.Abstractions;

namespace ValraNix.DocumentStorage.Services;

/// <summary>
/// Composes the storage path for a document from the owning entity's hierarchical
/// location. Every segment of <see cref="DocumentLocation"/> becomes a real directory level,
/// so per-tenant / per-entity compliance wipes reduce to a single prefix delete.
/// </summary>
public class DocumentPathGenerator
{
    /// <summary>
    /// Anchored to the whole segment and refuses "." or ".." on their own, so a segment can never
    /// be empty, hold a separator or climb a level; a name like "a..b" still passes.
    /// </summary>
    private static readonly Regex SafeSegment = new(@"^(?!\.{1,2}$)[A-Za-z0-9_.-]+$", RegexOptions.Compiled);

    /// <summary>
    /// Generates the relative storage path for a new document, beneath the tenant's root:
    ///   tenants/{TenantId}/{EntityType}/{EntityId}/{Category}/{yyyy}/{MM}/{guid}-{sanitizedfilename}.{ext}
    /// Every location segment is validated against traversal and separator injection.
    /// Example: tenants/tenant-a/Invoice/42/Receipt/2026/06/abc123-receipt.jpg
    /// </summary>
    public string GeneratePath(DocumentLocation location, string originalFileName)
    {
        ArgumentNullException.ThrowIfNull(location);

        RequireSegment(location.TenantId, nameof(location.TenantId));
        RequireSegment(location.EntityType, nameof(location.EntityType));
        RequireSegment(location.EntityId, nameof(location.EntityId));
        RequireSegment(location.Category, nameof(location.Category));

        if (string.IsNullOrWhiteSpace(originalFileName))
        {
            throw new ArgumentException("OriginalFileName cannot be empty", nameof(originalFileName));
        }

        // The extension is lowercased but not run through the segment rules; it comes from the
        // part after the last dot only.
        var extension = Path.GetExtension(originalFileName).ToLowerInvariant();
        // Fifty is measured after sanitizing, so the generated file name stays at most 50
        // characters plus the extension and the 32-character guid.
        var sanitizedFileName = SanitizeFileName(Path.GetFileNameWithoutExtension(originalFileName), 50);
        // The "N" format gives 32 hex digits with no dashes, which keeps two uploads of the same
        // file name in the same month from colliding.
        var guid = Guid.NewGuid().ToString("N");
        // The year and month come from UTC, so an upload near midnight can land in a different
        // month folder than local time shows.
        var now = DateTime.UtcNow;

        return $"tenants/{location.TenantId}/{location.EntityType}/{location.EntityId}/{location.Category}/{now:yyyy}/{now:MM}/{guid}-{sanitizedFileName}{extension}";
    }

    /// <summary>
    /// Checks that a storage path lives under the expected tenant, guarding against moving or
    /// exposing another tenant's documents. Containment + dot-segment traversal check.
    /// </summary>
    public bool ValidateTenantPath(string storagePath, string expectedTenantId)
    {
        if (string.IsNullOrWhiteSpace(storagePath) || string.IsNullOrWhiteSpace(expectedTenantId))
        {
            return false;
        }

        // Reject "." / ".." segments and any Windows "\" separator, so a path like
        // "tenants/a/../b/x" cannot slip through a plain prefix check.
        if (storagePath.Split('/', StringSplitOptions.RemoveEmptyEntries)
            .Any(segment => segment is "." or ".."))
        {
            return false;
        }
        if (storagePath.Contains('\\'))
        {
            return false;
        }

        var prefix = $"tenants/{expectedTenantId}/";
        // Matching ignores case, so "Tenants/TENANT-A/" is accepted for tenant "tenant-a".
        return storagePath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Extracts the tenant id — the second segment of the tenant-first layout
    /// (tenants/{tenantId}/{EntityType}/{EntityId}/{Category}/{Year}/{Month}/{file}).
    /// </summary>
    public string? ExtractTenantIdFromPath(string storagePath)
    {
        var parts = storagePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Only paths whose first segment is exactly "tenants" give an id; the comparison here is
        // case-sensitive.
        if (parts.Length >= 2 && parts[0] == "tenants")
        {
            return parts[1];
        }

        return null;
    }

    private static void RequireSegment(string value, string field)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            throw new ArgumentException($"{field} cannot be empty", nameof(DocumentLocation));
        }
        if (!SafeSegment.IsMatch(value))
        {
            throw new ArgumentException(
                $"{field} '{value}' is not a valid path segment: letters, digits, '_', '-' and '.' only.",
                nameof(DocumentLocation));
        }
    }

    /// <summary>
    /// Sanitizes a user-provided file name for safe storage as a path segment.
    /// Removes special characters, normalizes separators, truncates to max length.
    /// </summary>
    private static string SanitizeFileName(string fileName, int maxLength)
    {
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return "document";
        }

        // Dots are replaced too, so a name like "a.b" becomes "a-b" and the extension stays the
        // only dot.
        var sanitized = Regex.Replace(fileName, @"[^a-zA-Z0-9-_]", "-");
        sanitized = Regex.Replace(sanitized, @"-+", "-");
        sanitized = sanitized.Trim('-');

        if (sanitized.Length > maxLength)
        {
            // Cutting at the limit can leave a trailing dash, which is trimmed again.
            sanitized = sanitized[..maxLength].TrimEnd('-');
        }

        // A name made only of symbols trims to empty and falls back to "document".
        return string.IsNullOrWhiteSpace(sanitized) ? "document" : sanitized.ToLowerInvariant();
    }
}

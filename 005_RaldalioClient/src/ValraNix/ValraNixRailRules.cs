using Raldalio.Core;
using Raldalio.Core.Enums;

namespace Raldalio.Client.ValraNix;

/// <summary>The rail a trades organisation is shown on the day it opens a ValraNix one</summary>
public static class ValraNixRailRules
{
    /// <summary>The ids the <see cref="App"/> names its platform sections by</summary>
    public const string Organisations = "organisations";

    /// <summary>
    /// The failures section's id, also the key of its rail item.
    /// </summary>
    public const string Failures = "failures";

    /// <summary>
    /// The settings section's id; it has no rail item but Reaches still accepts it.
    /// </summary>
    public const string Settings = "settings";

    /// <summary>What stands in the rail while the organisation is only being opened</summary>
    /// <remarks>
    ///     A tenant with no section of its own is at its front door, so one page belongs
    ///     there: before the branch resolves and while the whole rail stands empty.
    /// </remarks>
    public const string Landing = "/organisations";

    /// <summary>
    ///     Whether a tenant is ValraNix: a tenant with no type is not.
    /// </summary>
    public static bool IsValraNix(TenantTypeId? type)
        => type is { } id && TenantKinds.IsPlatform((int)id);

    /// <summary>
    ///     Which of the rail's items the page now open belongs to
    ///     (The rail must follow the page, not stay with the page it opened on).
    /// </summary>
    /// <remarks>
    ///     The page's path is matched by its first segment to an item's key; an empty
    ///     path is the organisations page, and a page that owns no item gives none.
    /// </remarks>
    public static string? CurrentKey(string path)
    {
        // Query and fragment are cut first so "/organisations?org=x" still matches the
        // organisations item.
        var trimmed = PathOf(path);
        if (trimmed.Length == 0)
        {
            return Organisations;
        }
        // Settings and platform/failures give null here because only item keys match, even though
        // Reaches accepts them.
        return Items.FirstOrDefault(i => FirstSegment(trimmed).Equals(i.Key, StringComparison.OrdinalIgnoreCase))?.Key;
    }

    /// <summary>Whether the address is one this rail can stand for</summary>
    /// <remarks>
    ///     A page this rail cannot hold is left alone, and the rail settles on its own
    ///     the instant the service hears where the page is.
    /// </remarks>
    public static bool Reaches(string path)
    {
        // An empty or null path, or one only of slashes, counts as the landing page.
        var first = FirstSegment(PathOf(path));
        if (first.Length == 0)
        {
            return true;
        }
        if (Items.Any(i => i.Key.Equals(first, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }
        // Settings has no item of its own but belongs to the rail.
        if (first.Equals(Settings, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }
        // The platform/failures address is reached too.
        return PathOf(path).Equals("platform/failures", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Null for a key that names no item, including settings.
    /// </summary>
    public static string? NameOf(string key)
        => Items.FirstOrDefault(i => i.Key.Equals(key, StringComparison.OrdinalIgnoreCase))?.Label;

    private static string PathOf(string path)
    {
        // A null path is treated as empty, which CurrentKey reads as the organisations page.
        var trimmed = path ?? string.Empty;
        // The address carries its own question mark (?org=...) and fragment:
        // neither is part of the route.
        var cut = trimmed.IndexOfAny(['?', '#']);
        if (cut >= 0)
        {
            // "failures?x=1#top" becomes "failures" before the slashes are trimmed.
            trimmed = trimmed[..cut];
        }
        return trimmed.Trim('/');
    }

    private static string FirstSegment(string path)
    {
        var cut = path.IndexOf('/');
        // "failures/42" gives "failures"; a path with no slash is its own first segment.
        return cut >= 0 ? path[..cut] : path;
    }

    public sealed record Item(string Key, string Label, string Icon);

    /// <summary>
    /// The order here is the order the rail shows, and CurrentKey takes the first match.
    /// </summary>
    public static readonly IReadOnlyList<Item> Items =
    [
        new(Organisations, "Organisations", "building"),
        new(Failures, "Failures", "alert"),
    ];
}

namespace Raldalio.Core;

// The old inbox names, and what they read as now. "/inbox" said to a remembered session is
// easier to honour here, in one place, than in the middleware that sees it too late and the
// client that would break its bookmarks without noticing.
public static class ToDoListRename
{
    /// <summary>
    /// These names stay here because sessions and bookmarks made before the rename still send them.
    /// </summary>
    public const string OldRoute = "/inbox";
    public const string OldApiSegment = "inbox";
    public const string OldPermissionKey = "INBOX_VIEW";
    public const string OldRailKey = "inbox";
    public const string OldCardPrefix = "inbox";
    public const string OldPhoneChannel = "inbox.quiet";

    // The things a signed-in session already has handed it by name.
    public static string? NewId(string? id) => id switch
    {
        null => null,
        OldCardPrefix => "to-do-list",
        _ when id.StartsWith(OldCardPrefix + "-", StringComparison.Ordinal)
            => "to-do-list" + id[OldCardPrefix.Length..],
        _ => id,
    };

    /// <summary>
    /// Only "/inbox" itself, or followed by "?" or "/", is moved: "/inbox?x=1" becomes
    /// "/to-do-list?x=1", while "/inboxes" stays as it is.
    /// </summary>
    public static string NewRoute(string route) =>
        route == OldRoute || route.StartsWith(OldRoute + "?", StringComparison.Ordinal)
        || route.StartsWith(OldRoute + "/", StringComparison.Ordinal)
            ? "/to-do-list" + route[OldRoute.Length..]
            : route;
}

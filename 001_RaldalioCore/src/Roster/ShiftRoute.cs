namespace Raldalio.Core.Roster;

/// <summary>
/// The one place a link to a specific shift on the roster is built.
/// </summary>
public static class ShiftRoute
{
    /// <summary>The roster's link for one shift key, escaped exactly once.</summary>
    public static string For(string key) => "/appointments?visit=" + Uri.EscapeDataString(key);

    /// <summary>One shift's link, keyed by its id.</summary>
    public static string For(int shiftId) => For("s" + shiftId);
}

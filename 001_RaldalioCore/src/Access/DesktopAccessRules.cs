namespace Raldalio.Core.Access;

// The desktop's per-agency row. An explicit row wins, at either answer; with no row the
// answer is the opposite of the table flag.
public static class DesktopAccessRules
{
    /// <summary>
    /// With no row, a true table flag turns the desktop off.
    /// </summary>
    public static bool IsOn(bool? orgRow, bool orgTable)
        => orgRow ?? !orgTable;
}

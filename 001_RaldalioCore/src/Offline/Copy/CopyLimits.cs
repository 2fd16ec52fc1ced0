namespace Raldalio.Core.Offline.Copy;

/// <summary>
/// The limits a copy works within, each named once.
/// </summary>
public static class CopyLimits
{
    /// <summary>People on one directory or roster page.</summary>
    public const int PeoplePerPage = 25;

    /// <summary>How long a page build may take, in seconds.</summary>
    public const int PageSeconds = 8;

    /// <summary>How long a page build may take.</summary>
    public static readonly TimeSpan PageTime = TimeSpan.FromSeconds(8);

    /// <summary>The largest sync request body, in bytes.</summary>
    public const int MaxSyncBody = 262144;
    public const int MaxPendingBeforeReplace = 8;

    /// <summary>How often a due phone-driven sync runs a full pass instead of a narrow one.</summary>
    public static readonly TimeSpan FullRefreshAfter = TimeSpan.FromHours(4);

    /// <summary>The free space floor, in bytes: 200 MiB.</summary>
    public const long FreeSpaceFloor = 200 * 1024 * 1024;

    /// <summary>The longest a resume token may be.</summary>
    public const int TokenMax = 8192;

    /// <summary>The window the recently-asked directory addition covers.</summary>
    public static readonly TimeSpan RecentWindow = TimeSpan.FromDays(7);
}

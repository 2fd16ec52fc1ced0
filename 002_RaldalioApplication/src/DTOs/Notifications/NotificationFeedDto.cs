namespace Raldalio.Application.DTOs.Notifications;

/// <summary>
///  The notifications for the in-app bell + notification window, <see cref="Dropped"/>
///  counting the older ones left out. <see cref="ModulesStamp"/> rides every feed response
///  so a device whose Copy is still serving, e.g. parked in <c>app_unlock</c>, re-pulls
///  versions without waiting out its staleness window.
/// </summary>
public sealed class NotificationFeedDto
{
    /// <summary>
    /// Items starts empty, so a feed with nothing in it still serializes an empty array.
    /// </summary>
    public List<NotificationFeedItemDto> Items { get; set; } = [];
    /// <summary>
    /// Dropped counts the older notifications left out of Items, so zero means the list is
    /// complete.
    /// </summary>
    public int Dropped { get; set; }
    public string? ModulesStamp { get; set; }
}

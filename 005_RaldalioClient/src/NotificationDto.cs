/*
 * Two plain data holders: a notification with its read state and optional action, and the fields
 * of a request to create a test notification.
 */
namespace Raldalio.Client;

public class NotificationDto
{
    public long Id { get; set; }
    /// <summary>
    /// These strings start empty, so a new instance never holds null in them.
    /// </summary>
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public int Priority { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool IsRead { get; set; }
    public DateTime? ReadAt { get; set; }
    public string? ActionUrl { get; set; }
    public string? ActionLabel { get; set; }
    public string? RelatedEntityId { get; set; }
}

public class CreateTestNotificationRequest
{
    public string? Title { get; set; }
    public string? Message { get; set; }
    public string? Type { get; set; }
    /// <summary>
    /// Priority is a string here but an int on NotificationDto, and any field here may be left
    /// null.
    /// </summary>
    public string? Priority { get; set; }
    public string? ActionUrl { get; set; }
    public string? ActionLabel { get; set; }
}

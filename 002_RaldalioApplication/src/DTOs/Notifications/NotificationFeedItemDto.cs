namespace Raldalio.Application.DTOs.Notifications;

/// <summary>
///  The honest metadata of one feed row — never the notified act's content
///  (exactly who and when, not what someone did). <see cref="Route"/> is null with the
///  module off: an inert row, no link and not an error.
/// </summary>
public sealed class NotificationFeedItemDto
{
    public long Id { get; set; }
    /// <summary>
    /// Kind, Line and Subject default to empty strings, so none of them is ever serialized as null.
    /// </summary>
    public string Kind { get; set; } = "";
    public string Line { get; set; } = "";
    public string Subject { get; set; } = "";
    /// <summary>
    /// A null Route marks an inert row, so the app shows it without a link and does not treat it as
    /// an error.
    /// </summary>
    public string? Route { get; set; }
    public DateTime CreatedAt { get; set; }
    public bool IsRead { get; set; }
}

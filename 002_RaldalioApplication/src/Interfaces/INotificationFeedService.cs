using Raldalio.Application.DTOs.Notifications;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// The bell's feed — the rows the two producing tracks left, as one viewer sees them
/// (notifications model, section 6 and 7): today's holdings widened to the whole
/// account, and only while the matter is still open. Mark-read is a read, not an
/// erasure (section 8); the office's finished-matter record is the one kept place.
/// </summary>
public interface INotificationFeedService
{
    /// <summary>The feed the viewer sees — the amber holdings and the blue tells together.</summary>
    Task<NotificationFeedDto> GetAsync(int viewerUserId, Guid viewerAccountId);

    /// <summary>Mark one row read; false when the id names no row of this account's.</summary>
    Task<bool> MarkReadAsync(Guid viewerAccountId, long id);

    /// <summary>
    /// Mark every open row in view read — the amber circle's pages are never
    /// flipped, and a closed matter's tell was read when it closed.
    /// </summary>
    Task<int> MarkAllReadAsync(Guid viewerAccountId);

    /// <summary>
    /// The × — the person dismisses the line from the panel. The row is hidden
    /// from their view only: the shared circle is not untold, and the office's
    /// permanent record is a different table. False when the id names no row of
    /// this account's.
    /// </summary>
    Task<bool> DeleteAsync(Guid viewerAccountId, long id);
}

using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// An offline-copy outcome, plus whether the request body could not be read and how long the
/// caller should wait before retrying.
/// </summary>
public sealed record OfflineCopyAnswer<T>(OfflineOutcome<T> Outcome, bool BodyUnreadable = false, int? RetryAfterSeconds = null)
{
    /// <summary>
    /// Lets a bare outcome be returned where an answer is expected, with a readable body and no
    /// retry delay.
    /// </summary>
    public static implicit operator OfflineCopyAnswer<T>(OfflineOutcome<T> outcome)
        => new(outcome, false, null);
}

/*
 * Lists the states of a sent message; members take values 0 through 12, and no two share one.
 */
namespace Raldalio.Core.Comms;

/// <summary>Where one sent message stands.</summary>
public enum CommsMessageStatus
{
    Queued,
    Sent,
    Delivered,
    Bounced,
    Complained,
    Failed,
    Skipped,
    Cancelled,
    SharedCopy,
    Invalid = 9,
    Scheduled = 10,
    Unchanged = 11,
    Unsubscribed = 12
}

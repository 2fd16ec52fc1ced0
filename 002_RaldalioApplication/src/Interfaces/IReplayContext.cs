namespace Raldalio.Application.Interfaces;

/// <summary>
/// What one request carries about a device replay: its keys and tokens, its replay
/// standing, the device's clock readings, the client version and when it arrived.
/// </summary>
public interface IReplayContext
{
    /// <summary>
    /// The request's own key within a device replay.
    /// </summary>
    string RequestKey { get; }

    string BaseToken { get; }

    string SentToken { get; }

    /// <summary>
    /// Where this request stands in replay.
    /// </summary>
    ReplayStamp Replay { get; }

    /// <summary>
    /// The device's clock, not the server's; null when none was sent. ArrivedUtc is the server-side
    /// time.
    /// </summary>
    DateTime? DeviceTimeUtc { get; }

    DateTime? DeviceSeenUtc { get; }

    string ClientVersion { get; }

    DateTime ArrivedUtc { get; }
}

using Raldalio.Application.Interfaces;

namespace Raldalio.Application.Replay;

/// <summary>
/// A filled-in <see cref="IReplayContext"/>. KEPT OUT OF
/// <see cref="ReplayHeaders"/> DELIBERATELY: that file is one of the shared header block — a
/// replay-only concern has no business riding along in it.
/// </summary>
public sealed class ReplayContext : IReplayContext
{
    public string? RequestKey { get; private set; }
    public string? BaseToken { get; private set; }
    public string? SentToken { get; private set; }
    public ReplayStamp Replay { get; private set; }
    public DateTime? DeviceTimeUtc { get; private set; }
    public DateTime? DeviceSeenUtc { get; private set; }
    public string? ClientVersion { get; private set; }
    /// <summary>
    /// Defaults to construction time, so a context that never receives headers still has an arrival
    /// time.
    /// </summary>
    public DateTime ArrivedUtc { get; private set; } = DateTime.UtcNow;

    /// <param name="arrivedUtc">
    /// Taken AT THE WIRE, not here: this is the synchronous edge of the request, and taking it any
    /// later lets every await before it count against the only fact the measure is made of.
    /// </param>
    public void Take(ReplayHeaders.Read headers, DateTime arrivedUtc)
    {
        // Every field is overwritten, including with nulls, so a second Take leaves nothing from
        // the first.
        RequestKey = headers.RequestKey;
        BaseToken = headers.BaseToken;
        SentToken = headers.SentToken;
        Replay = headers.Replay;
        DeviceTimeUtc = headers.DeviceTimeUtc;
        DeviceSeenUtc = headers.DeviceSeenUtc;
        ClientVersion = headers.ClientVersion;
        // The caller's wire time replaces the construction default; later awaits do not shift it.
        ArrivedUtc = arrivedUtc;
    }
}

using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Sending a phone's copy of its people to it, and hearing back what it kept.
/// The rule: on, once, anyone who has been here, and
/// then on through the same call answered with the progress marked off so
/// far. Which phone is asking is the card the request is signed
/// with, never an id the caller named: a request without one of
/// those gets nothing, the way a request without a login's session does.
/// </summary>
public interface IPhoneCopyService
{
    /// <summary>
    /// The phone id is passed in, but the doc above says which phone is asking comes from the
    /// signed request. The id and the signature have to agree.
    /// </summary>
    Task<OfflineCopyAnswer<CopySyncResponse>> SyncAsync(Guid phoneId, SignedDeviceRequest request,
        string? clientVersion, CancellationToken ct = default);

    /// <summary>
    /// The acknowledgement goes through the same signed-request check as SyncAsync. The client
    /// version is passed through optionally and may be null.
    /// </summary>
    Task<OfflineCopyAnswer<CopyAckResponse>> AckAsync(Guid phoneId, SignedDeviceRequest request,
        string? clientVersion, CancellationToken ct = default);
}

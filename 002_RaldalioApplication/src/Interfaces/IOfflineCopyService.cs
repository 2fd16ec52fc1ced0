using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// What the clients read and the acknowledgement — answered together. The client
/// writes only at one moment: after it has verifiably saved the copy. The contract
/// contains no logs, no responses, no history and no diagnostics: the acknowledgement
/// carries SyncFailed, a single finalised flag, the failure CODE — never its
/// explanation, which stays on the server.
/// </summary>
public interface IOfflineCopyService
{
    /// <summary>
    /// The client reads its copy here; this call writes no markers, which are written only by the
    /// acknowledgement, and a failure carries its code only, never its explanation.
    /// </summary>
    Task<OfflineCopyAnswer<CopySyncResponse>> SyncAsync(Guid deviceId, SignedDeviceRequest request, string? clientVersion, CancellationToken ct = default);

    /// <summary>
    /// The device states what it holds. Markers are written only by this call — never by a
    /// batch, never by retrieval of data. A spent one arrives here too: it pays the
    /// upload it spent, and is answered CLOSED, which is the client's terminal instruction.
    /// </summary>
    Task<OfflineCopyAnswer<CopyAckResponse>> AckAsync(Guid deviceId, SignedDeviceRequest request, string? clientVersion, CancellationToken ct = default);
}

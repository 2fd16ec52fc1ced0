using System.Text.Json;
using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Client.Offline.Copy;

/// <summary>
/// The copy verbs a device holds.
/// </summary>
public interface ICopySyncClient
{
    /// <summary>Routes in use. <see cref="CopySyncRoutes.Computer"/> unless overridden.</summary>
    CopySyncRoutes Routes => CopySyncRoutes.Computer;

    /// <summary>Gets the challenge.</summary>
    Task<CopyCall<DeviceChallengeResponse>> ChallengeAsync(Guid deviceId, CancellationToken cancellationToken = default);

    /// <summary>Asks what page comes after the one already held.</summary>
    Task<CopyCall<CopySyncResponse>> SyncAsync(Guid deviceId, SignedCopyBody body, CancellationToken cancellationToken = default);

    /// <summary>Confirms the synced watermark.</summary>
    Task<CopyCall<CopyAckResponse>> AckAsync(Guid deviceId, SignedCopyBody body, CancellationToken cancellationToken = default);

    /// <summary>The server's capability document.</summary>
    Task<CopyCall<JsonElement>> CapabilitiesAsync(CancellationToken cancellationToken = default);
}

/*
 * Declares the device calls to the server: enrol, challenge, check and PIN key replacement. Each
 * takes a TimeSpan budget and an optional cancellation token, and returns its reply wrapped in
 * DeviceCall. Bodies are passed as raw bytes, so the caller serializes them before the call.
 */
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline.Sealing;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Raldalio.Client.Offline;

/// <summary>What its users ask of OfflineDeviceClient and the other implementations.</summary>
public interface IOfflineDeviceClient
{
    Task<DeviceCall<EnrolDeviceResponse>> EnrolAsync(ReadOnlyMemory<byte> body, Guid sessionId, TimeSpan budget, CancellationToken cancellationToken = default);
    Task<DeviceCall<DeviceChallengeResponse>> ChallengeAsync(Guid deviceId, TimeSpan budget, CancellationToken cancellationToken = default);
    /// <summary>
    /// Signed calls pass the body bytes together with a DeviceRequestSignature. Here the session id
    /// may be null, while ReplacePinKeyAsync requires one.
    /// </summary>
    Task<DeviceCall<DeviceCheckResponse>> CheckAsync(Guid deviceId, ReadOnlyMemory<byte> body, DeviceRequestSignature signature, Guid? sessionId, TimeSpan budget, CancellationToken cancellationToken = default);
    Task<DeviceCall<PinKeyReplacedResponse>> ReplacePinKeyAsync(Guid deviceId, ReadOnlyMemory<byte> body, DeviceRequestSignature signature, Guid sessionId, TimeSpan budget, CancellationToken cancellationToken = default);
}

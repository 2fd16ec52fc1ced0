using System.Text.Json.Serialization;

using Raldalio.Application.DTOs.Offline;

namespace Raldalio.Client.Offline;

/// <summary>
/// The body of the enrolment request an offline device has not yet had
/// answered, kept under the device's own seal so that what it carries
/// survives until the answer comes back.
/// </summary>
public sealed record OfflinePendingRegistration(
    string DeviceSigningKey,
    string PinKeyPublic,
    string PinKeyId,
    string MachineName,
    OfflinePostureDto Posture,
    string ClientVersion,
    string NamingKeyId,
    [property: JsonConverter(typeof(Core.Offline.Copy.CopyUtcConverter))] DateTime SentAtUtc)
{
    /// <summary>The file these live in, in the account's own tree.</summary>
    public static OfflineHostRecordFile File { get; } = new(
        "offline/enrol-pending.bin", "offline.enrol-pending", 1);

    /// <summary>
    /// The naming key is passed in rather than stored here, and PinKeyId, NamingKeyId and SentAtUtc
    /// are kept locally but not sent in the request.
    /// </summary>
    public EnrolDeviceRequest Request(string namingKey) => new(
        DeviceSigningKey, PinKeyPublic, MachineName, Posture, ClientVersion, namingKey);
}

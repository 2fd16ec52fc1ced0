using System.Text.Json.Serialization;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Application.DTOs.Offline;

/// <summary>
/// The grant envelope. <see cref="ServerUtc"/> is the server's clock at issue and
/// <see cref="UsableUntilUtc"/> is how long this device may use the copy.
/// </summary>
public sealed record CopyGrant(
    string Status,
    [property: JsonConverter(typeof(CopyUtcConverter))] DateTime ServerUtc,
    [property: JsonConverter(typeof(CopyUtcConverter))] DateTime? UsableUntilUtc,
    int CopyFormat,
    string CopyReaderFloor,
    bool NarrowingOnly);

/// <summary>
/// The flattened, encrypted page: kind/name/path, the content hash, the access hash and the key id
/// in the clear, plus the sealed body.
/// </summary>
public sealed record CopyPageDto(
    string Kind,
    string Name,
    string Path,
    string ContentHash,
    string AccessHash,
    string KeyId,
    string Sealed);

/// <summary>
/// The purge confirmation. It carries the manifest back together with its hash, the pin key id
/// and the grant's ack-token.
/// </summary>
public sealed record CopyAckRequest(
    int Generation,
    string ManifestHash,
    IReadOnlyList<CopyManifestEntry> Manifest,
    string PinKeyId,
    string AckToken);

/// <summary>
/// Echoes the generation from the acknowledgement and returns fresh server time and usable-until;
/// Held and Removed count the pages kept and purged.
/// </summary>
public sealed record CopyAckResponse(
    int Generation,
    [property: JsonConverter(typeof(CopyUtcConverter))] DateTime ServerUtc,
    [property: JsonConverter(typeof(CopyUtcConverter))] DateTime? UsableUntilUtc,
    int Held,
    int Removed);

/// <summary>
/// Status is a number, with Code and Message beside it to tell refusals apart.
/// </summary>
public sealed record OfflineRefusal(int Status, string Code, string Message);

public sealed record OfflineOutcome<T>(T? Value, OfflineRefusal? Refusal)
{
    public static OfflineOutcome<T> Ok(T value) => new(value, null);
    /// <summary>
    /// Value is left at default, so callers should check IsOk or Refusal before reading it.
    /// </summary>
    public static OfflineOutcome<T> Refused(OfflineRefusal refusal) => new(default, refusal);
    /// <summary>
    /// Success is read only from Refusal being null, so an Ok built with a null value still counts
    /// as ok, and Value can be null on either path.
    /// </summary>
    public bool IsOk => Refusal is null;
}

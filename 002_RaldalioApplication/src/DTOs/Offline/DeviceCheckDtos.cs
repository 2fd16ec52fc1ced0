namespace Raldalio.Application.DTOs.Offline;

/// <summary>A fresh, single-use nonce the client signs into its next request.</summary>
/// <param name="Nonce">Opaque token the client signs into its next request.</param>
/// <param name="ServerUtc">Server UTC at issue, for clock-skew detection.</param>
/// <param name="ExpiresUtc">The nonce dies this long after issue; a signer retries on expiry.</param>
public sealed record DeviceChallengeResponse(string Nonce, DateTime ServerUtc, DateTime ExpiresUtc);

/// <summary>A signed device health check.</summary>
/// <param name="ClientVersion">The binary signing this — gates the unknown-future-client rule.</param>
/// <param name="Posture">What the device holds and at what strength — a snapshot it self-assesses.</param>
/// <param name="Counts">Numbers only, never contents.</param>
/// <param name="CopyGeneration">The generation the device holds; the office compares it to its own.</param>
/// <param name="CopySealedTo">The signing-key identity the held copy and key reveal are sealed to; detects a reseeded DB under a wiped device.</param>
public sealed record DeviceCheckRequest(
    string ClientVersion,
    OfflinePostureDto Posture,
    DeviceCountsDto Counts,
    int CopyGeneration,
    string? CopySealedTo = null);

/// <summary>Counts of operator state the device holds, raw so they travel with the health report.</summary>
/// <param name="Waiting">Queued writes awaiting the next routine reconnect (raw).</param>
/// <param name="NeedsYou">Queued writes the operator must resolve (raw).</param>
/// <param name="UnreportedViewSeq">Sequence of views the device has not yet reported.</param>
/// <param name="OnOldKey">Items the device still holds on an old key.</param>
public sealed record DeviceCountsDto(int Waiting, int NeedsYou, long UnreportedViewSeq, int OnOldKey);

/// <summary>What the daemon must act on: copy state, the retirement wipe order, and the version floor.</summary>
/// <param name="Status">OK, or a gating state the caller acts on.</param>
/// <param name="Reason">Machine-readable code explaining Status.</param>
/// <param name="ServerUtc">Server UTC, for clock-skew detection by the device.</param>
/// <param name="UsableUntilCapUtc">Hard stop: past it the device refuses to open the copy.</param>
/// <param name="CopyFormat">Format version the office copy is built on.</param>
/// <param name="CopyReaderFloor">The oldest client whose schema still reads this whole copy.</param>
/// <param name="MinimumVersion">The version floor; below it the device refuses work for its posture.</param>
/// <param name="Erase">Bundle code an administrator named, or null — the retirement wipe order.</param>
/// <param name="ClockSkewSeconds">Device minus server, where the device supplied its time.</param>
public sealed record DeviceCheckResponse(
    string Status,
    string Reason,
    DateTime ServerUtc,
    DateTime? UsableUntilCapUtc,
    int CopyFormat,
    string CopyReaderFloor,
    string MinimumVersion,
    string? Erase,
    int ClockSkewSeconds,
    string? EpochId = null,
    string? EpochReason = null,
    string? ServerStartId = null,
    bool? RefreshNow = null);

/// <summary>A signed check request: the nonce, the body the signature covers, and the signature.</summary>
/// <param name="Method">HTTP method. <c>POST</c> at v1.</param>
/// <param name="Path">Request path, case-sensitive.</param>
/// <param name="Body">JSON bytes exactly as sent; the hash binds to these bytes.</param>
/// <param name="Nonce">Nonce from the challenge endpoint or a previous check (v2).</param>
/// <param name="SignedAt"><c>yyyyMMddTHHmmssZ</c>.</param>
/// <param name="Signature">Base64 Ed25519 over the canonical signing bytes.</param>
/// <param name="Session">Carried after handshake. Absent on the first check; absent in v1.</param>
public sealed record SignedDeviceRequest(
    string Method,
    string Path,
    byte[] Body,
    string Nonce,
    string SignedAt,
    string Signature,
    DeviceCheckSession? Session = null);

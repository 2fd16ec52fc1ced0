namespace Raldalio.Application.DTOs.Offline;

/// <summary>One device row.</summary>
public sealed record OwnOfflineDeviceDto(
    Guid Id,
    string MachineName,
    string Status,
    string? Reason,
    DateTime StatusAt,
    DateTime EnrolledAt,
    DateTime? ApprovedAt,
    DateTime? LastCheckAt,
    DateTime? LastSyncAt,
    DateTime? UsableUntil,
    bool CanTurnOff,
    bool CanReportLostOrStolen);

/// <summary>The Keys the client holds.</summary>
public sealed record ReceiptsVerifyRequest(IReadOnlyList<string> Keys);

/// <summary>
/// Carries one verdict per key checked, plus the epoch id and its reason, either of which may be
/// absent.
/// </summary>
public sealed record ReceiptsVerifyResponse(
    IReadOnlyList<ReceiptVerdictDto> Receipts,
    string? EpochId,
    string? EpochReason);

/// <summary>
/// Only Key and State are always set; Outcome, ResultKind and ResultIds default to null when a
/// verdict has none.
/// </summary>
public sealed record ReceiptVerdictDto(
    string Key,
    string State,
    string? Outcome = null,
    string? ResultKind = null,
    string? ResultIds = null);

/// <summary>What a client keeps pending for a later submit: the staged
/// body's Guid, its length and hash, and its lifetime.</summary>
public sealed class StagedUploadDto
{
    public Guid ClientGuid { get; set; }
    public long Length { get; set; }
    /// <summary>
    /// Hash of the staged body, kept alongside Length so a later submit can be matched to what was
    /// staged.
    /// </summary>
    public string Sha256 { get; set; } = string.Empty;
    public DateTime ExpiresAtUtc { get; set; }
    public bool Repeat { get; set; }
}

using System;

namespace Raldalio.Application.DTOs.Offline;

/// <summary>One enrolled device, shaped for the Administration review queue and the
/// holder's own Status panel.</summary>
public sealed record OfflineDeviceDto(
    Guid Id,
    int HolderUserId,
    string HolderName,
    string MachineName,
    string Status,
    string Reason,
    DateTime StatusAt,
    DateTime EnrolledAt,
    DateTime? ApprovedAt,
    string? ApprovedByName,
    string? ApprovedAs,
    bool HasTpm2,
    string DiskProtection,
    bool? HelloSetUp,
    string Recall,
    bool? IsLocalAdmin,
    bool? PreBootPin,
    bool? Managed,
    DateTime PostureCheckedAt,
    string ClientVersion,
    DateTime? LastCheckAt,
    int? ClockSkewSeconds,
    DateTime? LastSyncAt,
    DateTime? UsableUntil,
    int CopyGeneration,
    string CountsReported,
    // Is this a mobile phone copy?
    bool IsPhone = false);

/// <summary>Bodies of the actions endpoints. <c>Reason</c> is optional for approve,
/// suspend and reactivate; <c>LostOrStolen</c> is optional for bar.</summary>
public sealed record OfflineDecisionRequest(string? Reason);

/// <summary>
/// Body for barring a device. Reason is nullable, so it may be left out, and LostOrStolen is a
/// plain bool rather than bool?, so a body that omits it binds as false and cannot be told apart
/// from an explicit false.
/// </summary>
public sealed record BarDeviceRequest(string? Reason, bool LostOrStolen);

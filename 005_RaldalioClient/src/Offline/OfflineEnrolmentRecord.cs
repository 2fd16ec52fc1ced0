using System;
using System.Text.Json.Serialization;
using Raldalio.Application.DTOs.Offline;
using Raldalio.Core.Offline;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline;

/// <summary>
/// The version-buddy plumbing for enrolment records: the store reads what it
/// wrote plus one newer field, and a block missing from an older file reads present-empty —
/// so an older computer keeps the enrolment rather than discarding it. The same contract as
/// every other client store.
/// </summary>
public sealed record OfflineEnrolmentRecord(
    Guid DeviceId,
    Guid TenantId,
    Guid AccountId,
    string UsernameHash,
    [property: JsonConverter(typeof(CopyUtcConverter))]
    DateTime EnrolledAtUtc,
    [property: JsonConverter(typeof(JsonStringEnumConverter))]
    OfflineDeviceStatus Status,
    string SealingKeyPublic,
    string DeviceKeyId,
    string PinKeyId,
    string NamingKeyId,
    /// <summary>
    /// Whether an accepted replacement demand waits this computer's PIN re-entry
    /// — set the moment a signed check accepts
    /// <see cref="DeviceVerdicts.KeyReplaceRequired"/>, cleared when the re-entry replaces
    /// the key; a record an older computer rewrote reads <c>false</c> — "no pending".
    /// </summary>
    bool PinKeyReplacePending)
{
    /// <summary>When the service said the collected status holds — one opposite are
    /// rendered as exactly that, limited rather than fact.</summary>
    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime? StatusServerUtc { get; init; }

    /// <summary>When this computer spoke to the service about the enrolment (enrolment,
    /// check, migration) — nothing when it never did.</summary>
    [JsonConverter(typeof(CopyUtcConverter))]
    public DateTime? CheckedAtUtc { get; init; }

    /// <summary>The computer account this enrolment serves — the file's address.
    /// </summary>
    [JsonIgnore]
    public OfflineAccount Account => new(TenantId, AccountId);
}

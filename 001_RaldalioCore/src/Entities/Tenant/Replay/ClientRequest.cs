/*
 * Records one request received from a client device, with its author, device and subject ids,
 * request and content hashes, outcome and result ids, device and arrival times, and version
 * stamps.
 */
namespace Raldalio.Core.Entities.Tenant.Replay;

public class ClientRequest
{
    public long Id { get; set; }
    public string TenantId { get; set; }
    public string AccountId { get; set; }
    public int AuthorId { get; set; }
    public string DeviceId { get; set; }
    public int? SubjectId { get; set; }
    public string LocalKey { get; set; }
    /// <summary>
    /// Only RequestKey, Family, Category, ContentHash and Outcome start as empty strings; every
    /// other string property here starts null.
    /// </summary>
    public string RequestKey { get; set; } = string.Empty;
    public string Family { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public string ContentHash { get; set; } = string.Empty;
    public string IdentityHash { get; set; }
    public string BaseToken { get; set; }
    public int? FingerprintVersion { get; set; }
    public string ResultKind { get; set; }
    public string ResultIds { get; set; }
    public string Outcome { get; set; } = string.Empty;
    public string PostToken { get; set; }
    public string PostValuesHash { get; set; }
    public string ItemId { get; set; }
    /// <summary>
    /// Device time is optional, while ArrivedUtc is non-nullable.
    /// </summary>
    public DateTime? DeviceTimeUtc { get; set; }
    public DateTime? ClampLowUtc { get; set; }
    public DateTime ArrivedUtc { get; set; }
    public string ClientVersion { get; set; }
    public string WriterVersion { get; set; }
    public int? SchemaVersion { get; set; }
    public string EpochId { get; set; }
}

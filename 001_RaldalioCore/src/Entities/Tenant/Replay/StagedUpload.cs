/*
 * Describes a file staged at StoragePath with its SHA-256 and length, and records which request
 * key claimed it and when it expires.
 */
namespace Raldalio.Core.Entities.Tenant.Replay;

public class StagedUpload
{
    public Guid ClientGuid { get; set; }
    public Guid AccountId { get; set; }
    public string StoragePath { get; set; } = string.Empty;
    public string Sha256 { get; set; } = string.Empty;
    public long Length { get; set; }
    public DateTime CreatedAt { get; set; }
    public string ClaimedByRequestKey { get; set; }
    public DateTime ExpiresAt { get; set; }
}

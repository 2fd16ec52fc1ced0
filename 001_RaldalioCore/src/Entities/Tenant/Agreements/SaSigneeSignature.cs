/*
 * Signature for one signee, keyed by SigneeId, holding a file name, a file path and raw bytes, all
 * nullable.
 */
namespace Raldalio.Core.Entities.Tenant.Agreements;

public class SaSigneeSignature
{
    public int SigneeId { get; set; }
    public string? FileName { get; set; }
    public string? FilePath { get; set; }
    public byte[]? SignatureData { get; set; }
    public DateTime DateCreated { get; set; }

    // Navigation properties
    public virtual SaSignee Signee { get; set; } = null!;
}

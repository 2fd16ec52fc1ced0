namespace Raldalio.Core.Entities.Master;

/// <summary>
/// Invitation code for one tenant user, with its own usage history; separate from
/// AccountInvitation.
/// </summary>
public class InvitationCode
{
    public Guid Id { get; set; }
    public string Code { get; set; } = string.Empty;
    public Guid TenantId { get; set; }
    public int TenantUserId { get; set; } // The TenantUser being invited
    public Guid CreatedBy { get; set; } // Admin who created this code
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Null means the code never expires.
    /// </summary>
    public DateTime? ExpiresAt { get; set; }
    public DateTime? UsedAt { get; set; }
    public Guid? UsedBy { get; set; } // UserAccountId (Master DB) of whoever used it
    /// <summary>
    /// Lets a code be switched off without deleting it or its usage rows.
    /// </summary>
    public bool IsActive { get; set; } = true;

    // Navigation properties
    public virtual Tenant Tenant { get; set; } = null!;
    public virtual UserAccount Creator { get; set; } = null!;
    public virtual UserAccount? UsedByAccount { get; set; }
    public virtual ICollection<InvitationCodeUsage> Usages { get; set; } = [];
}

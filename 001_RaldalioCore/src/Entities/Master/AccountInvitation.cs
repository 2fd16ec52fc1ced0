namespace Raldalio.Core.Entities.Master;

/// <summary>
/// A per-user invitation: an admin-created row (keyed to the tenant users row it targets)
/// holding a sealed code that the invitee redeems to attach a global UserAccount to that
/// user row, or decline. Independent from <see cref="InvitationCode"/>.
/// </summary>
public class AccountInvitation
{
    /// <summary>
    /// Keyed to a tenant and user row; the redeemed account is stored in UsedAccountId.
    /// </summary>
    public Guid Id { get; set; }
    public Guid TenantId { get; set; }
    public int UserId { get; set; }
    public AccountInvitationStatus Status { get; set; }
    public AccountInvitationChannel Channel { get; set; }
    public string? SentTo { get; set; }
    /// <summary>
    /// Holds the sealed code, not the plain code the invitee types.
    /// </summary>
    public string SealedCode { get; set; } = string.Empty;
    public DateTime CreatedAt { get; set; }
    public int CreatedByUserId { get; set; }
    public string CreatedByName { get; set; } = string.Empty;
    /// <summary>
    /// Time after which the invitation can no longer be redeemed.
    /// </summary>
    public DateTime ExpiresAt { get; set; }
    /// <summary>
    /// When Status last changed; null while it has never changed.
    /// </summary>
    public DateTime? StatusAt { get; set; }
    public Guid? UsedAccountId { get; set; }

    /// <summary>Count of failed code-entry attempts.</summary>
    public int ConfirmTries { get; set; }
    /// <summary>
    /// Second-step email confirmation state, with its own sealed code, expiry and counters.
    /// </summary>
    public string? ConfirmEmail { get; set; }
    public string? ConfirmSealed { get; set; }
    public DateTime? ConfirmExpiresAt { get; set; }
    public DateTime? ConfirmedAt { get; set; }
    /// <summary>Resend count within the row's life.</summary>
    public int ConfirmSends { get; set; }
}

using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Master;

/// <summary>
/// A computer sign-in. Two shapes share the table: WebAuthn passkeys (Kind=Passkey,
/// CredentialId + SignCount) and PIN computer keys (Kind=Pin, KeyPublic + KeyThumbprint
/// + PinVerifier). Peer of <see cref="CompletedGuide"/> / <see cref="DismissedHint"/> under
/// UserAccount.
/// </summary>
public class ComputerSignIn
{
    /// <summary>
    /// Tied to an account and one tenant user, so the same computer needs a separate row for each
    /// tenant.
    /// </summary>
    public Guid Id { get; set; }
    public ComputerSignInKind Kind { get; set; }
    public Guid UserAccountId { get; set; }
    public Guid TenantId { get; set; }
    public int UserId { get; set; }
    public string ComputerName { get; set; } = string.Empty;
    /// <summary>Passkey kind: base64url credential id; null on PIN rows.</summary>
    public string? CredentialId { get; set; }
    /// <summary>Passkey kind: last counter reading.</summary>
    public long SignCount { get; set; }
    /// <summary>
    /// PIN kind only; passkey rows leave it empty, not null.
    /// </summary>
    public string KeyPublic { get; set; } = string.Empty;
    /// <summary>PIN kind: SHA-256 hex of the public key bytes (per-account uniqueness).</summary>
    public string KeyThumbprint { get; set; } = string.Empty;
    /// <summary>
    /// PIN kind only; holds a verifier, never the PIN itself.
    /// </summary>
    public string? PinVerifier { get; set; }
    /// <summary>
    /// Counts consecutive wrong PINs; reset to zero after a correct one.
    /// </summary>
    public int WrongPinsInARow { get; set; }
    public DateTime PasswordConfirmedAt { get; set; }
    public ComputerSignInStatus Status { get; set; } = ComputerSignInStatus.Active;
    public ComputerSignInReason StatusReason { get; set; }
    public DateTime StatusAt { get; set; }
    public DateTime SetUpAt { get; set; }
    public DateTime? LastSignInAt { get; set; }

    // Navigation properties
    public virtual UserAccount UserAccount { get; set; } = null!;
}

using Raldalio.Application.DTOs.Auth;

namespace EvtaRel.UI.Services;

/// <summary>
/// Sign-in state carried from the welcome page to the desktop. Holds what the worker
/// returned — which tenants this account may open. Signing out clears it.
/// </summary>
public sealed class AuthFlow
{
    public Guid? UserAccountId { get; private set; }
    public string? Username { get; private set; }
    /// <summary>
    /// Cleared once a password is saved (PasswordChanged), a tenant is entered, or on Clear.
    /// </summary>
    public string? TemporaryPassword { get; private set; }
    public IReadOnlyList<TenantDto> Tenants { get; private set; } = System.Array.Empty<TenantDto>();
    /// <summary>
    /// The tenant last entered.
    /// </summary>
    public string? TenantName { get; private set; }
    public bool IsValraNix { get; private set; }

    public void Authenticated(Guid userAccountId, string username, IReadOnlyList<TenantDto> tenants, string? temporaryPassword = null)
    {
        // Replaces account details but leaves TenantName, IsValraNix and Landing from any earlier
        // tenant.
        UserAccountId = userAccountId;
        Username = username;
        Tenants = tenants;
        // A null temporary password here also clears one left from an earlier sign-in.
        TemporaryPassword = temporaryPassword;
    }

    /// <summary>
    /// One-shot: read and cleared by TakeForgotName.
    /// </summary>
    public string? ForgotName { get; set; }

    public string? TakeForgotName()
    {
        // Reading then nulling makes the name usable once; a second call returns null.
        var name = ForgotName;
        ForgotName = null;
        return name;
    }

    /// <summary>
    /// One-shot: set when a tenant is entered, read and cleared by TakeLanding.
    /// </summary>
    public bool Landing { get; private set; }

    public bool TakeLanding()
    {
        // Landing is true once per EnteredTenant; the next TakeLanding returns false.
        var landing = Landing;
        Landing = false;
        return landing;
    }

    public void EnteredTenant(string tenantName, bool valraNix = false)
    {
        TenantName = tenantName;
        IsValraNix = valraNix;
        Landing = true;
        // Entering a tenant ends the temporary-password step.
        TemporaryPassword = null;
    }

    /// <summary>
    /// Called after a successful password change. Clears the temporary password and
    /// updates Username to what the user typed.
    /// </summary>
    public void PasswordChanged(string username)
    {
        Username = username;
        TemporaryPassword = null;
    }

    public void Clear()
    {
        UserAccountId = null;
        Username = null;
        Tenants = Array.Empty<TenantDto>();
        TemporaryPassword = null;
        TenantName = null;
        IsValraNix = false;
        Landing = false;
        // Raised after every field is reset, so handlers see the signed-out state.
        Cleared?.Invoke();
    }

    public event Action? Cleared;
}

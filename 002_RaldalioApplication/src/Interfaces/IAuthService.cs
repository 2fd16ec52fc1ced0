using Raldalio.Application.DTOs.Auth;
using Raldalio.Core;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Authentication service interface
/// Handles login, logout, and tenant selection
/// </summary>
public interface IAuthService
{
    /// <summary>
    /// Authenticate user (no tenant selected yet)
    /// Returns user's available companies (tenants)
    /// </summary>
    /// <param name="request">Login credentials</param>
    /// <returns>Login response with available companies</returns>
    Task<LoginResponse> LoginAsync(LoginRequest request);

    /// <summary>
    /// The account holding this username. Null when the username is unknown.
    /// </summary>
    Task<Guid?> AccountForUsernameAsync(string username);

    /// <summary>
    /// Select a company (tenant) and create a session
    /// </summary>
    /// <param name="userAccountId">User account ID from login</param>
    /// <param name="request">Selected company</param>
    /// <param name="userAgent">Optional device description for the session</param>
    /// <returns>Login response with session</returns>
    Task<SelectTenantResponse> SelectTenantAsync(Guid userAccountId, SelectTenantRequest request, string? userAgent = null);

    /// <summary>
    /// Turn a picked company away without opening a session.
    /// </summary>
    Task<SelectTenantResponse> OpenRefusalAsync(Guid userAccountId, SelectTenantRequest request, bool onPhone, string? userAgent = null);

    /// <summary>
    /// Open a company for this account on the phone.
    /// </summary>
    Task<PhoneTenantEntry> SelectTenantOnPhoneAsync(Guid userAccountId, SelectTenantRequest request, string? userAgent = null);

    /// <summary>
    /// From inside a company, switch the phone's session to a different one.
    /// </summary>
    Task<SelectTenantResponse> SwitchTenantOnPhoneAsync(Guid sessionId, Guid userAccountId, Guid currentTenantId, SelectTenantRequest request, string? userAgent = null);

    /// <summary>The companies this account can sign in to (for the picker).</summary>
    Task<List<TenantDto>> TenantsOfAsync(Guid userAccountId);

    /// <summary>
    /// The companies this account sits in as a customer or a customer's helper.
    /// </summary>
    Task<List<TenantDto>> CustomerTenantsOfAsync(Guid userAccountId);

    /// <summary>Sign out — ends the session.</summary>
    Task LogoutAsync(Guid sessionId);

    /// <summary>Check whether a session is valid (not expired).</summary>
    Task<bool> ValidateSessionAsync(Guid sessionId);

    /// <summary>Whether a session is live and, if not, why.</summary>
    Task<SessionStanding> CheckSessionAsync(Guid sessionId);

    /// <summary>Update last activity timestamp for a session.</summary>
    Task UpdateSessionActivityAsync(Guid sessionId);

    /// <summary>
    /// Whether a sign-in PIN has been set for this account and company.
    /// </summary>
    Task<bool> HasPinAsync(Guid userAccountId, Guid tenantId);

    /// <summary>
    /// Set (or replace) the sign-in PIN for this account and company.
    /// </summary>
    Task SetPinAsync(Guid userAccountId, Guid tenantId, string pin);

    /// <summary>Whether the PIN given is the one set.</summary>
    Task<bool> VerifyPinAsync(Guid userAccountId, Guid tenantId, string pin);

    /// <summary>
    /// Remove the PIN for this account and company.
    /// </summary>
    Task ClearPinAsync(Guid userAccountId, Guid tenantId);
}

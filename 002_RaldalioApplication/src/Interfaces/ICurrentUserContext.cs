/*
 * Holds the identity of the current request, keeping the signed-in account apart from the
 * effective one used while impersonating. It also holds the session, the tenant and a few optional
 * seats. The setters fill these values in and Clear empties them.
 * CurrentUserContextExtensions.IsViewingAs reads IsImpersonating and EffectiveRoleId to decide
 * whose access applies.
 */
namespace Raldalio.Application.Interfaces;

/// <summary>
/// The signed-in user for the current request: the real account, the
/// effective one when impersonating, the session and the selected tenant.
/// </summary>
public interface ICurrentUserContext
{
    /// <summary>
    /// Real values stay with the signed-in account; the Effective values below are the ones used
    /// when acting as someone else.
    /// </summary>
    Guid? RealUserAccountId { get; }
    string? RealUserEmail { get; }
    string? RealUserDisplayName { get; }
    int? RealUserId { get; }

    Guid? EffectiveUserAccountId { get; }
    string? EffectiveUserEmail { get; }
    string? EffectiveUserDisplayName { get; }
    int? EffectiveUserId { get; }
    /// <summary>
    /// A non-null role here counts as viewing as someone else in IsViewingAs, even without
    /// impersonation.
    /// </summary>
    int? EffectiveRoleId { get; }

    bool IsImpersonating { get; }
    int? ImpersonatedUserId { get; }
    string? ImpersonatedUserName { get; }
    string? ImpersonatedUserRole { get; }

    Guid? SessionId { get; }
    Guid? TenantId { get; }
    string? TenantName { get; }
    int? TenantNumericId { get; }

    bool IsAuthenticated { get; }
    bool HasTenantSelected { get; }

    void SetUser(Guid userAccountId, string email, string? displayName = null);
    void SetSession(Guid sessionId);
    /// <summary>
    /// numericId is optional, so a tenant can be set while TenantNumericId stays null.
    /// </summary>
    void SetTenant(Guid tenantId, string tenantName, int? numericId = null);
    void Clear();
    void SetImpersonation(bool isImpersonating, int? impersonatedUserId, string? impersonatedUserName, string? impersonatedUserRole);
    void SetRealUserId(int realUserId);
    void SetEffectiveUserId(int effectiveUserId);
    void SetEffectiveRoleId(int? roleId);
    void SetImpersonatedUserAccount(Guid userAccountId, string email);

    bool IsImpersonationReadOnly { get; }
    void SetImpersonationAllowWrites(bool allowWrites);

    /// <summary>
    /// These members are marked obsolete, and the attribute's message points to the Real and
    /// Effective properties.
    /// </summary>
    [Obsolete("Use RealUserAccountId or EffectiveUserAccountId instead")]
    Guid? UserAccountId { get; }

    [Obsolete("Use RealUserEmail or EffectiveUserEmail instead")]
    string? UserEmail { get; }

    [Obsolete("Use RealUserDisplayName or EffectiveUserDisplayName instead")]
    string? UserDisplayName { get; }

    /// <summary>
    /// The defaults here return null and the setters do nothing, so an implementation that does not
    /// override them reports no client scope, client login, agency seat or pharmacy seat.
    /// </summary>
    int? ClientScopeUserId => null;
    void SetClientScope(int? clientUserId) { }

    int? ActingForUserId => null;
    uint? LoginTicks => null;
    void SetClientLogin(int? actingForUserId, uint? ticks) { }

    int? AgencyLoginId => null;
    string? AgencyActorName => null;
    int? OutsideRoleId => null;
    void SetAgencySeat(int? agencyId, string? typedName, int? outsideRoleId) { }

    int? PharmacyLoginId => null;
    int? PharmacyPersonId => null;
    void SetPharmacySeat(int? pharmacyId, int? personId, int? outsideRoleId) { }
}

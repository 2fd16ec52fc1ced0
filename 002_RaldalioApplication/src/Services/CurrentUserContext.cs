using Raldalio.Application.Interfaces;

namespace Raldalio.Application.Services
{
    /// <summary>
    /// Scoped service that holds the current user's session and tenant information.
    /// Populated by AuthenticationMiddleware on each request from the session cookie.
    /// </summary>
    public class CurrentUserContext : ICurrentUserContext
    {
        // ==================== REAL USER (NEVER CHANGES) ====================

        /// <summary>
        /// The real user's account ID (from UserAccount table).
        /// This is the actual person who is logged in.
        /// </summary>
        public Guid? RealUserAccountId { get; private set; }

        /// <summary>
        /// The real user's email address (login identity).
        /// </summary>
        public string? RealUserEmail { get; private set; }

        /// <summary>
        /// The real user's display name.
        /// </summary>
        public string? RealUserDisplayName { get; private set; }

        /// <summary>
        /// The real user's integer ID (from tbluser table).
        /// This is the actual authenticated user, never changes during impersonation.
        /// </summary>
        public int? RealUserId { get; private set; }

        /// <summary>
        /// The effective user's UserAccount ID.
        /// When impersonating: the impersonated user's UserAccount ID
        /// When not impersonating: equals RealUserAccountId
        /// </summary>
        public Guid? EffectiveUserAccountId
        {
            get
            {
                // While impersonating this returns only the impersonated account ID and never
                // falls back to the real one. It stays null until SetImpersonatedUserAccount has
                // run, even though IsImpersonating is already true.
                return IsImpersonating
                    ? _impersonatedUserAccountId
                    : RealUserAccountId;
            }
        }

        /// <summary>
        /// The effective user's email address.
        /// </summary>
        public string? EffectiveUserEmail
        {
            get
            {
                // Same rule as EffectiveUserAccountId: while impersonating it is null until
                // SetImpersonatedUserAccount supplies the email.
                return IsImpersonating
                    ? _impersonatedUserEmail
                    : RealUserEmail;
            }
        }

        /// <summary>
        /// The effective user's display name.
        /// </summary>
        public string? EffectiveUserDisplayName
        {
            get
            {
                // While impersonating, the name comes from SetImpersonation, not from
                // SetImpersonatedUserAccount, so the two can be set at different times.
                return IsImpersonating
                    ? ImpersonatedUserName
                    : RealUserDisplayName;
            }
        }

        /// <summary>
        /// The effective user's ID.
        /// Used in handlers for CreatedBy/ModifiedBy audit fields.
        /// When impersonating: the impersonated user's ID
        /// When not impersonating: equals RealUserId
        /// </summary>
        public int? EffectiveUserId { get; private set; }

        /// <summary>
        /// An effective role override carried from the session into the
        /// handlers. <c>null</c> for every session that lacks one, so the
        /// tbluser role still wins. Cleared together with the rest of the
        /// impersonation state.
        /// </summary>
        public int? EffectiveRoleId { get; private set; }

        /// <summary>See <see cref="EffectiveRoleId"/>.</summary>
        public void SetEffectiveRoleId(int? roleId) => EffectiveRoleId = roleId;

        // ==================== CLIENT SCOPE ====================

        /// <summary>
        /// When set, queries scoped to "this client's care" run against
        /// this user ID instead of the session user.
        ///
        /// Mutable per-request via <see cref="SetClientScope"/> because the
        /// dispatcher swaps the scope on each command without going through
        /// the auth-middleware session-load path.
        /// </summary>
        public int? ClientScopeUserId { get; private set; }

        /// <summary>
        /// Only this value changes. Passing null returns query scoping to the session user.
        /// </summary>
        public void SetClientScope(int? clientUserId) => ClientScopeUserId = clientUserId;

        // ==================== FAMILY MODE ====================
        //
        // When the logged-in user acts for another person, the acting-for
        // user is carried here. A family login is never a real
        // impersonation. ActingForUserId is null for an ordinary user.

        /// <summary>
        /// The user being acted for on this request when the logged-in user
        /// is in a role-group family or on a client login. null =
        /// ordinary self-scope.
        /// </summary>
        public int? ActingForUserId { get; private set; }

        // ==================== CLIENT PORTAL LOGIN ====================

        /// <summary>
        /// clock_timestamp seconds cut stamped at sign-in — the family
        /// login's session-invalidation token. null for ordinary sessions.
        /// </summary>
        public uint? LoginTicks { get; private set; }

        /// <summary>
        /// Both values are always written together. Passing two nulls is how family mode is
        /// switched off without a full Clear.
        /// </summary>
        public void SetClientLogin(int? actingForUserId, uint? ticks)
        {
            ActingForUserId = actingForUserId;
            LoginTicks = ticks;
        }

        // ==================== OUTSIDE-AGENCY LOGIN ====================

        /// <summary>
        /// consumer_user.consumeuserid of an outside-agency login; null for
        /// every other session.
        /// </summary>
        public int? AgencyLoginId { get; private set; }

        /// <summary>
        /// The agency worker's TYPED name — a display label only, never a
        /// security boundary.
        /// </summary>
        public string? AgencyActorName { get; private set; }

        /// <summary>
        /// The session's immutable role for outside (agency or pharmacy)
        /// logins. null for every other session, which reads the role from
        /// tbluser as before.
        /// </summary>
        public int? OutsideRoleId { get; private set; }

        /// <summary>
        /// OutsideRoleId is shared with SetPharmacySeat, so whichever seat setter runs last decides
        /// the outside role.
        /// </summary>
        public void SetAgencySeat(int? agencyId, string? typedName, int? outsideRoleId)
        {
            AgencyLoginId = agencyId;
            AgencyActorName = typedName;
            OutsideRoleId = outsideRoleId;
        }

        // ==================== PHARMACY LOGIN ====================

        /// <summary>
        /// consumer_pharmacy.consumepharmacyid of a pharmacy login.
        /// </summary>
        public int? PharmacyLoginId { get; private set; }

        /// <summary>
        /// tbluser.userid of the pharmacy login's contact person, resolved
        /// once at sign-in.
        /// </summary>
        public int? PharmacyPersonId { get; private set; }

        /// <summary>
        /// This overwrites the OutsideRoleId written by SetAgencySeat. It leaves AgencyLoginId and
        /// AgencyActorName untouched.
        /// </summary>
        public void SetPharmacySeat(int? pharmacyId, int? personId, int? outsideRoleId)
        {
            PharmacyLoginId = pharmacyId;
            PharmacyPersonId = personId;
            OutsideRoleId = outsideRoleId;
        }

        // ==================== IMPERSONATION ====================

        /// <summary>
        /// True while impersonating unless writes were explicitly allowed via
        /// <see cref="SetImpersonationAllowWrites"/>; writes are then blocked
        /// by ReadOnlyModeMiddleware.
        /// </summary>
        public bool IsImpersonationReadOnly => IsImpersonating && !_impersonationAllowWrites;

        /// <summary>
        /// Defaults to false, so a new impersonation is read-only until writes are explicitly
        /// allowed.
        /// </summary>
        private bool _impersonationAllowWrites;

        /// <summary>
        /// Write override for the impersonation session: ALLOW lifts the
        /// read-only lock, DENY restores it. Writes are denied until allowed.
        /// </summary>
        public void SetImpersonationAllowWrites(bool allowWrites) => _impersonationAllowWrites = allowWrites;

        /// <summary>
        /// True when impersonation is active.
        /// </summary>
        public bool IsImpersonating { get; private set; }

        /// <summary>
        /// The impersonated user's ID (tbluser).
        /// When IsImpersonating, this is the effective user.
        /// </summary>
        public int? ImpersonatedUserId { get; private set; }

        /// <summary>
        /// The impersonated user's name.
        /// </summary>
        public string? ImpersonatedUserName { get; private set; }

        /// <summary>
        /// The impersonated user's role.
        /// </summary>
        public string? ImpersonatedUserRole { get; private set; }

        /// <summary>
        /// The impersonated user's UserAccount ID (for naming standards).
        /// Set during impersonation, null otherwise.
        /// </summary>
        private Guid? _impersonatedUserAccountId;

        /// <summary>
        /// The impersonated user's email.
        /// Set during impersonation, null otherwise.
        /// </summary>
        private string? _impersonatedUserEmail;

        /// <summary>
        /// The current session ID.
        /// </summary>
        public Guid? SessionId { get; private set; }

        // ==================== TENANT PROPERTIES ====================

        /// <summary>
        /// The current tenant ID.
        /// </summary>
        public Guid? TenantId { get; private set; }

        /// <summary>
        /// The current tenant name.
        /// </summary>
        public string? TenantName { get; private set; }

        /// <summary>
        /// The numeric tenant ID for legacy integration.
        /// Used to query tblconsumer (legacy care system) without modifying it.
        /// </summary>
        public int? TenantNumericId { get; private set; }

        // ==================== COMPUTED PROPERTIES ====================

        /// <summary>
        /// True when a user account has been resolved from the session.
        /// </summary>
        public bool IsAuthenticated => RealUserAccountId.HasValue;

        /// <summary>
        /// True when a tenant has been selected for the current session.
        /// </summary>
        public bool HasTenantSelected => TenantId.HasValue;

        // ==================== OBSOLETE PROPERTIES (BACKWARD COMPATIBILITY) ====================
        // These are kept temporarily to avoid breaking existing code
        // They'll be removed once all code is updated to use Real/Effective properties

        /// <summary>
        /// OBSOLETE: Use RealUserAccountId or EffectiveUserAccountId instead.
        /// Kept for backward compatibility during refactoring.
        /// </summary>
        [Obsolete("Use RealUserAccountId or EffectiveUserAccountId instead")]
        public Guid? UserAccountId => EffectiveUserAccountId;

        /// <summary>
        /// OBSOLETE: Use RealUserEmail or EffectiveUserEmail instead.
        /// Kept for backward compatibility during refactoring.
        /// </summary>
        [Obsolete("Use RealUserEmail or EffectiveUserEmail instead")]
        public string? UserEmail => EffectiveUserEmail;

        /// <summary>
        /// OBSOLETE: Use RealUserDisplayName or EffectiveUserDisplayName instead.
        /// Kept for backward compatibility during refactoring.
        /// </summary>
        [Obsolete("Use RealUserDisplayName or EffectiveUserDisplayName instead")]
        public string? UserDisplayName => EffectiveUserDisplayName;

        // ==================== METHODS ====================

        /// <summary>
        /// Sets the user account information.
        /// Called by AuthenticationMiddleware during login or session validation.
        /// </summary>
        public void SetUser(Guid userAccountId, string email, string? displayName = null)
        {
            // Only the real identity is set here. The effective properties follow it only while
            // IsImpersonating is false.
            RealUserAccountId = userAccountId;
            RealUserEmail = email;
            // With no display name, the email doubles as the display name, so RealUserDisplayName
            // is never null after this call.
            RealUserDisplayName = displayName ?? email;
        }

        /// <summary>
        /// Sets the session ID.
        /// Called by AuthenticationMiddleware after session validation.
        /// </summary>
        public void SetSession(Guid sessionId)
        {
            // Nothing here ties the session to a user or tenant. Callers set those separately.
            SessionId = sessionId;
        }

        /// <summary>
        /// Sets the current tenant.
        /// Called by AuthenticationMiddleware when tenant is selected.
        /// </summary>
        public void SetTenant(Guid tenantId, string tenantName, int? numericId = null)
        {
            // The numeric ID is always overwritten, so a tenant switch without one resets
            // TenantNumericId to null.
            TenantId = tenantId;
            TenantName = tenantName;
            TenantNumericId = numericId;
        }

        /// <summary>
        /// Clears all user and tenant information.
        /// Called on logout or session expiry.
        /// </summary>
        public void Clear()
        {
            // Every identity, tenant and seat field is reset here, and the impersonation fields
            // are reset last via ClearImpersonation.
            RealUserAccountId = null;
            RealUserEmail = null;
            RealUserDisplayName = null;
            RealUserId = null;
            EffectiveUserId = null;
            SessionId = null;
            TenantId = null;
            TenantName = null;
            // Family mode does not survive logout.
            ActingForUserId = null;
            LoginTicks = null;
            // Outside-agency seat does not survive logout.
            AgencyLoginId = null;
            AgencyActorName = null;
            OutsideRoleId = null;
            // Pharmacy seat does not survive logout.
            PharmacyLoginId = null;
            PharmacyPersonId = null;
            TenantNumericId = null;
            ClearImpersonation();
        }

        /// <summary>
        /// Sets impersonation state.
        /// Called by ImpersonationMiddleware when admin impersonates a user.
        /// </summary>
        public void SetImpersonation(
            bool isImpersonating,
            int? impersonatedUserId,
            string? impersonatedUserName,
            string? impersonatedUserRole)
        {
            // Passing false here leaves the impersonated account ID and email in place. The
            // Effective getters ignore them while IsImpersonating is false.
            IsImpersonating = isImpersonating;
            ImpersonatedUserId = impersonatedUserId;
            ImpersonatedUserName = impersonatedUserName;
            ImpersonatedUserRole = impersonatedUserRole;
        }

        /// <summary>
        /// Sets the impersonated user's UserAccount (Guid) identity.
        /// Needed for naming standards and user display.
        /// </summary>
        public void SetImpersonatedUserAccount(Guid userAccountId, string email)
        {
            // These values are read only while IsImpersonating is true, so the order relative to
            // SetImpersonation does not matter to the getters.
            _impersonatedUserAccountId = userAccountId;
            _impersonatedUserEmail = email;
        }

        /// <summary>
        /// Sets the real user's integer ID (from tbluser table).
        /// Sets both RealUserId and EffectiveUserId initially (same user when not impersonating).
        /// </summary>
        public void SetRealUserId(int realUserId)
        {
            // The order of calls matters. If SetImpersonation(true, ...) ran first,
            // EffectiveUserId is left for SetEffectiveUserId to fill.
            RealUserId = realUserId;

            // Initially, effective user = real user
            // EffectiveUserId will be changed during impersonation
            if (!IsImpersonating)
            {
                // Without impersonation, the two IDs match. For example, SetRealUserId(42) gives
                // RealUserId = 42 and EffectiveUserId = 42.
                EffectiveUserId = realUserId;
            }
        }

        /// <summary>
        /// Sets the effective user's ID.
        /// Called by ImpersonationMiddleware when starting impersonation.
        /// </summary>
        public void SetEffectiveUserId(int effectiveUserId)
        {
            // This has no check against IsImpersonating, so a later SetRealUserId call will not
            // overwrite it while impersonating.
            EffectiveUserId = effectiveUserId;
        }

        /// <summary>
        /// Clears impersonation state (called from <see cref="Clear"/>).
        /// </summary>
        private void ClearImpersonation()
        {
            // EffectiveUserId is not reset here; Clear resets it before calling this method.
            IsImpersonating = false;
            ImpersonatedUserId = null;
            ImpersonatedUserName = null;
            ImpersonatedUserRole = null;
            _impersonatedUserAccountId = null;
            _impersonatedUserEmail = null;
            // The effective role override clears on the same lifecycle as the
            // rest of the impersonated user's state.
            EffectiveRoleId = null;
        }
    }
}

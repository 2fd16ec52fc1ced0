namespace Raldalio.Application.Constants;

/// <summary>
/// The action codes written to the MasterAuditLog — everything the platform
/// does that cannot be assigned to any one tenant, a sign-in, an account
/// created, an organisation switched on.
/// </summary>
public static class MasterAuditActions
{
    // Signing in
    public const string LoginFailed = "LoginFailed";

    // The platform's own accounts
    public const string UserAccountCreated = "UserAccountCreated";
    /// <summary>
    /// Paired with UserAccountReactivated; the two are kept as separate actions rather than a
    /// single status change.
    /// </summary>
    public const string UserAccountDeactivated = "UserAccountDeactivated";
    public const string UserAccountReactivated = "UserAccountReactivated";

    // Organisations being turned on and off
    public const string TenantCreated = "TenantCreated";
    /// <summary>
    /// The codes in this file mix two spellings, PascalCase and upper snake case, and each is
    /// stored as written, so a rename leaves the older log rows unmatched.
    /// </summary>
    public const string TenantStatusChanged = "TenantStatusChanged";
    public const string TenantDeleted = "TenantDeleted";
    /// <summary>
    /// Upper snake case, unlike its neighbours; a filter on the log has to match this exact form.
    /// </summary>
    public const string TenantModuleChanged = "TENANT_MODULE_CHANGED";
    public const string TenantDatabaseSealed = "TENANT_DATABASE_SEALED";

    /// <summary>
    /// These lie outside the groups above; they record access given or taken away.
    /// </summary>
    public const string AccessGranted = "AccessGranted";
    public const string AccessRevoked = "AccessRevoked";
}

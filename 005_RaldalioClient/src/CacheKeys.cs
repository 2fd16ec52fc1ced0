namespace Raldalio.Client;

/// <summary>
/// Helper class for generating cache keys following a consistent pattern.
/// </summary>
public static class CacheKeys
{
    #region User Cache Keys

    /// <summary>
    /// Gets the cache key for all users list.
    /// </summary>
    public static string UsersList => $"Users:All";

    /// <summary>
    /// Gets the cache key for a specific user.
    /// </summary>
    public static string User(int userId) => $"Users:{userId}";

    /// <summary>
    /// Gets the cache key for active users filter.
    /// </summary>
    public static string UsersActive => $"Users:Filter:Active";

    /// <summary>
    /// Gets the cache key for user photo.
    /// </summary>
    public static string UserPhoto(int userId) => $"Users:{userId}:Photo";

    #endregion
    #region Team Cache Keys

    /// <summary>
    /// Gets the cache key for all teams list.
    /// </summary>
    public static string TeamsList => $"Teams:All";

    /// <summary>
    /// Gets the cache key for a specific team.
    /// </summary>
    public static string Team(int teamId) => $"Teams:{teamId}";

    /// <summary>
    /// Gets the cache key for active teams filter.
    /// </summary>
    public static string TeamsActive => $"Teams:Filter:Active";

    /// <summary>
    /// Gets the cache key for team members.
    /// </summary>
    public static string TeamMembers(int teamId) => $"Teams:{teamId}:Members";

    #endregion
    #region Client Cache Keys

    /// <summary>
    /// Gets the cache key for all clients list.
    /// </summary>
    public static string ClientsList => $"Clients:All";

    /// <summary>
    /// Gets the cache key for a specific client.
    /// </summary>
    public static string Client(int clientId) => $"Clients:{clientId}";

    /// <summary>
    /// Gets the cache key for active clients filter.
    /// </summary>
    public static string ClientsActive => $"Clients:Filter:Active";

    #endregion
    #region Module Cache Keys

    /// <summary>
    /// Gets the cache key for all modules list.
    /// </summary>
    public static string ModulesList => $"Modules:All";

    /// <summary>
    /// Gets the cache key for a specific module.
    /// </summary>
    public static string Module(int moduleId) => $"Modules:{moduleId}";

    /// <summary>
    /// Gets the cache key for enabled modules filter.
    /// </summary>
    public static string ModulesEnabled => $"Modules:Filter:Enabled";

    #endregion
    #region Feature Flag Cache Keys

    /// <summary>
    /// Gets the cache key for all feature flags list.
    /// </summary>
    public static string FeatureFlagsList => $"FeatureFlags:All";

    /// <summary>
    /// Gets the cache key for a specific feature flag.
    /// </summary>
    public static string FeatureFlag(string flagKey) => $"FeatureFlags:{flagKey}";

    /// <summary>
    /// Gets the cache key for enabled feature flags.
    /// </summary>
    public static string FeatureFlagsEnabled => $"FeatureFlags:Filter:Enabled";

    #endregion

    #region Reference Data Cache Keys

    /// <summary>
    /// Gets the cache key for all reference data of a specific entity type.
    /// </summary>
    public static string ReferenceData(string entityType) => $"ReferenceData:{entityType}:All";

    #endregion

    #region Permission Cache Keys

    /// <summary>
    /// Gets the cache key for user permissions.
    /// </summary>
    public static string UserPermissions(int userId) => $"Permissions:User:{userId}";

    /// <summary>
    /// Gets the cache key for current user's permissions.
    /// </summary>
    public static string CurrentPermissions => $"Permissions:Current";

    /// <summary>
    /// Gets the cache key for permissions grouped.
    /// </summary>
    public static string PermissionsGrouped => $"Permissions:Grouped";

    #endregion

    #region Role Cache Keys

    /// <summary>
    /// Gets the cache key for all roles list.
    /// </summary>
    public static string RolesList => $"Roles:All";

    /// <summary>
    /// Gets the cache key for a specific role.
    /// </summary>
    public static string Role(int roleId) => $"Roles:{roleId}";

    /// <summary>
    /// Gets the cache key for roles with user details.
    /// </summary>
    public static string RolesWithDetails => $"Roles:WithDetails";

    /// <summary>
    /// Gets the cache key for current user's bundles.
    /// </summary>
    public static string Bundles => $"Roles:Bundles";

    #endregion

    #region Statistics Cache Keys

    /// <summary>
    /// Gets the cache key for user count statistics.
    /// </summary>
    public static string UserCount => $"Stats:Users:Count";

    /// <summary>
    /// Gets the cache key for team count statistics.
    /// </summary>
    public static string TeamCount => $"Stats:Teams:Count";

    #endregion

    #region Cache Patterns for Bulk Operations

    /// <summary>
    /// Provides cache patterns for bulk cache operations.
    /// </summary>
    public static class Patterns
    {
        /// <summary>
        /// Gets the pattern for all user cache entries.
        /// </summary>
        public static string AllUsers => $"Users:*";

        /// <summary>
        /// Gets the pattern for all team cache entries.
        /// </summary>
        public static string AllTeams => $"Teams:*";

        /// <summary>
        /// Gets the pattern for all client cache entries.
        /// </summary>
        public static string AllClients => $"Clients:*";

        /// <summary>
        /// Gets the pattern for all module cache entries.
        /// </summary>
        public static string AllModules => $"Modules:*";

        /// <summary>
        /// Gets the pattern for all feature flag cache entries.
        /// </summary>
        public static string AllFeatureFlags => $"FeatureFlags:*";

        /// <summary>
        /// Gets the pattern for all reference data cache entries.
        /// </summary>
        public static string AllReferenceData => $"ReferenceData:*";

        /// <summary>
        /// Gets the pattern for all permission cache entries.
        /// </summary>
        public static string AllPermissions => $"Permissions:*";

        /// <summary>
        /// Gets the pattern for all role cache entries.
        /// </summary>
        public static string AllRoles => $"Roles:*";

        /// <summary>
        /// Gets the pattern for all statistics cache entries.
        /// </summary>
        public static string AllStats => $"Stats:*";

        /// <summary>
        /// Gets a cache key pattern targeting all cache entries belonging to a specific tenant.
        /// </summary>
        public static string Tenant(Guid tenantId) => $"Tenant:{tenantId}:*";
    }

    #endregion
}

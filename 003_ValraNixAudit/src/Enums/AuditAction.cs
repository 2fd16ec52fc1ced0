namespace ValraNix.Audit.Enums
{
    /// <summary>
    /// Defines the type of action performed on an entity.
    /// Used to categorize audit log entries and filter them appropriately.
    /// </summary>
    public enum AuditAction
    {
        /// <summary>
        /// A new entity was created (INSERT operation).
        /// OldValues will be null, NewValues will contain the created entity's data.
        /// </summary>
        Create,

        /// <summary>
        /// An existing entity was modified (UPDATE operation).
        /// Both OldValues and NewValues will be populated with before/after snapshots.
        /// </summary>
        Update,

        /// <summary>
        /// An entity was removed (DELETE operation).
        /// OldValues will contain the deleted entity's data, NewValues will be null.
        /// </summary>
        Delete,

        /// <summary>
        /// Entity data was accessed/viewed by a user.
        /// Typically used for sensitive data access tracking and compliance.
        /// OldValues will be null, NewValues may contain the accessed data snapshot.
        /// </summary>
        View,

        /// <summary>
        /// Entity data was exported from the system.
        /// Useful for tracking data exports to external systems or formats.
        /// </summary>
        Export,

        /// <summary>
        /// Entity data was imported into the system.
        /// Tracks bulk data imports and initial data seeding.
        /// </summary>
        Import,

        /// <summary>
        /// A user logged into the system.
        /// Tracks authentication events for security monitoring.
        /// </summary>
        Login,

        /// <summary>
        /// A user logged out of the system.
        /// Marks the end of a user session for compliance tracking.
        /// </summary>
        Logout,

        /// <summary>
        /// An attempt to log in failed.
        /// Tracks failed login attempts for security analysis.
        /// </summary>
        LoginFailed,

        /// <summary>
        /// A configuration setting was changed.
        /// Tracks system configuration changes that affect all entities.
        /// </summary>
        ConfigChange,

        /// <summary>
        /// A security-related action was performed.
        /// Used for events like permission changes, access modifications, or security policy updates.
        /// </summary>
        Security,

        /// <summary>
        /// A custom action defined by the application.
        /// Use this for operations that don't fit standard CRUD patterns.
        /// The specific action should be specified in the Action field.
        /// </summary>
        Custom
    }
}

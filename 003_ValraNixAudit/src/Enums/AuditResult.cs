namespace ValraNix.Audit.Enums
{
    /// <summary>
    /// Represents the outcome of an audited action.
    /// Allows tracking of failed operations for troubleshooting and security analysis.
    /// </summary>
    public enum AuditResult
    {
        /// <summary>
        /// The action completed successfully without errors.
        /// This is the most common result and indicates normal operation.
        /// </summary>
        Success,

        /// <summary>
        /// The action failed completely.
        /// The ErrorMessage field should contain details about why the action failed.
        /// </summary>
        Failed,

        /// <summary>
        /// The action partially succeeded but encountered some issues.
        /// Useful for batch operations where some items succeed while others fail.
        /// </summary>
        PartialSuccess
    }
}

using ValraNix.Audit.Enums;
using ValraNix.Audit.Interfaces;
using System.Text.Json;

namespace ValraNix.Audit.Models
{
    /// <summary>
    /// Represents an audit log entry that records who did what, when, and to which record.
    /// This is an immutable record of all significant actions in the system.
    /// </summary>
    public class AuditEntry
    {
        /// <summary>
        /// Unique identifier for this audit entry.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// When the action occurred (UTC).
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// The type of action performed (Create, Update, Delete, View, etc.).
        /// This defines what operation was carried out on the entity.
        /// </summary>
        public string Action { get; set; } = string.Empty;

        /// <summary>
        /// The outcome of the action (Success, Failed, PartialSuccess).
        /// Allows tracking of failed operations and troubleshooting.
        /// </summary>
        public string Result { get; set; } = "Success";

        /// <summary>
        /// The type of entity affected by this action.
        /// Examples: "Order", "Product", "Contact", "Case".
        /// </summary>
        public string EntityType { get; set; } = string.Empty;

        /// <summary>
        /// Unique identifier of the entity that was affected, stored as a string for flexibility.
        /// Supports both simple keys (int, Guid) and composite keys by converting them to strings.
        /// For simple keys: entityId.ToString() -> "123" or "550e8400-e29b-41d4-a716-446655440000"
        /// For composite keys: JSON string -> "{\"key1\":\"val1\",\"key2\":\"val2\"}"
        /// Can be null for operations that don't target a specific entity, such as Login or Export.
        /// </summary>
        public string? EntityId { get; set; }

        /// <summary>
        /// Human-readable identifier of the entity for easier log reading.
        /// Examples: "Order #12345", "Product SKU-001".
        /// This helps administrators understand what was affected without needing to look up IDs.
        /// </summary>
        public string? EntityIdentifier { get; set; }

        /// <summary>
        /// Identifier of the effective user who performed the action.
        /// If impersonating, this is the user being impersonated.
        /// Nullable for system actions or anonymous operations.
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// Human-readable identifier of the effective user for easier log reading.
        /// Examples: full name followed by e-mail in parentheses, "System Job: CleanupOldRecords".
        /// Helps identify who performed the action without needing to look up IDs.
        /// </summary>
        public string? UserIdentifier { get; set; }

        /// <summary>
        /// Identifier of the real user who is performing impersonation.
        /// Only populated when WasImpersonated is true.
        /// This is the actual admin/super user behind the impersonation.
        /// </summary>
        public Guid? RealUserId { get; set; }

        /// <summary>
        /// Human-readable identifier of the real user performing impersonation.
        /// Only populated when WasImpersonated is true.
        /// Format: full name followed by e-mail in parentheses.
        /// </summary>
        public string? RealUserIdentifier { get; set; }

        /// <summary>
        /// Indicates whether this action was performed through impersonation.
        /// True when an admin/super user is acting as another user.
        /// False for normal user actions or system operations.
        /// </summary>
        public bool WasImpersonated { get; set; }

        /// <summary>
        /// User session identifier for tracking related actions.
        /// Allows grouping multiple actions from the same user session.
        /// </summary>
        public string? SessionId { get; set; }

        /// <summary>
        /// Tenant identifier for multi-tenant isolation, stored as Guid.
        /// Critical for SaaS applications serving multiple client organizations.
        /// </summary>
        public Guid TenantId { get; set; }

        /// <summary>
        /// Correlation ID to group related audit entries together.
        /// Useful for tracking complex multi-step operations or background jobs.
        /// </summary>
        public string? CorrelationId { get; set; }

        /// <summary>
        /// Display-ready description of the event, as supplied by the caller.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Compact identifier of the description template for the audit event.
        /// Null for rows that have no template.
        /// </summary>
        public string? DescriptionTemplateKey { get; set; }

        /// <summary>
        /// JSON-serialized argument values that fill placeholder slots in the description.
        /// Use GetTemplateArgsAsDictionary() or GetTemplateArgs() to deserialise.
        /// </summary>
        public string? TemplateArgs { get; set; }

        /// <summary>
        /// JSON representation of the entity's values before the change.
        /// Typically populated for Update and Delete operations.
        /// Enables viewing "before" snapshots without storing duplicate entity records.
        /// </summary>
        public string? OldValues { get; set; }

        /// <summary>
        /// JSON representation of the entity's values after the change.
        /// Typically populated for Create and Update operations.
        /// Enables viewing "after" snapshots without querying the current entity state.
        /// </summary>
        public string? NewValues { get; set; }

        /// <summary>
        /// Error message if the action failed.
        /// Helps troubleshoot issues with failed operations.
        /// </summary>
        public string? ErrorMessage { get; set; }

        /// <summary>
        /// IP address from which the action originated.
        /// Critical for security analysis and detecting suspicious access patterns.
        /// Supports both IPv4 and IPv6 formats.
        /// </summary>
        public string? IpAddress { get; set; }

        /// <summary>
        /// Deserialise OldValues into a strongly-typed object.
        /// Returns null if OldValues is null or empty.
        /// </summary>
        public T? GetOldValues<T>() where T : class
        {
            // Throws JsonException when OldValues holds an error or truncation wrapper that does
            // not fit T.
            return string.IsNullOrEmpty(OldValues)
                ? null
                : JsonSerializer.Deserialize<T>(OldValues);
        }

        /// <summary>
        /// Deserialise NewValues into a strongly-typed object.
        /// Returns null if NewValues is null or empty.
        /// </summary>
        public T? GetNewValues<T>() where T : class
        {
            return string.IsNullOrEmpty(NewValues)
                ? null
                : JsonSerializer.Deserialize<T>(NewValues);
        }

        /// <summary>
        /// Deserialise TemplateArgs into a typed record, one-to-one with template slots.
        /// </summary>
        public T? GetTemplateArgs<T>() where T : class
        {
            return string.IsNullOrEmpty(TemplateArgs)
                ? null
                : JsonSerializer.Deserialize<T>(TemplateArgs);
        }

        /// <summary>
        /// Deserialise TemplateArgs into a dictionary.
        /// Returns null when no args were stored.
        /// </summary>
        public Dictionary<string, string>? GetTemplateArgsAsDictionary()
        {
            // A string or null argument is read as itself; any other JSON value, such as a number
            // or object, as its JSON text, for example "3" or "{\"a\":1}".
            return string.IsNullOrEmpty(TemplateArgs)
                ? null
                : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(TemplateArgs)?
                    .ToDictionary(a => a.Key, a => a.Value.ValueKind is JsonValueKind.String or JsonValueKind.Null
                        ? a.Value.GetString()!
                        : a.Value.GetRawText());
        }
    }
}

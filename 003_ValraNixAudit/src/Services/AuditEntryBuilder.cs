using ValraNix.Audit.Enums;
using ValraNix.Audit.Models;
using System.Text.Json;

namespace ValraNix.Audit.Services
{
    /// <summary>
    /// Fluent builder for creating audit entries. Ensures all required fields
    /// are set and provides a clean, readable API for constructing audit entries.
    /// </summary>
    public class AuditEntryBuilder
    {
        /// <summary>
        /// Build returns this same instance, so calling setters after Build changes an entry
        /// already handed out.
        /// </summary>
        private readonly AuditEntry _entry;
        /// <summary>
        /// Tracks whether WithTenantId was called. Guid.Empty is a valid tenant value, so TenantId
        /// itself cannot show whether it was set.
        /// </summary>
        private bool _tenantIdSet;
        /// <summary>
        /// Cap on the serialized JSON length for values and template args. Longer output is wrapped
        /// in a truncation object, not stored raw.
        /// </summary>
        private const int ValuesMaxChars = 8000;
        /// <summary>
        /// Shared across all builders. IgnoreCycles writes null for a back-reference rather than
        /// throwing, and MaxDepth 8 makes deeper graphs throw, which SerializeValues records as an
        /// error object.
        /// </summary>
        private static readonly JsonSerializerOptions ValueOptions = new()
        {
            WriteIndented = false,
            MaxDepth = 8,
            ReferenceHandler = System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles
        };

        private AuditEntryBuilder()
        {
            // Id and Timestamp are fixed when the builder is created, not when Build runs. Result
            // starts as Success unless WithError or WithResult changes it.
            _entry = new AuditEntry
            {
                Id = Guid.NewGuid(),
                Timestamp = DateTime.UtcNow,
                Result = AuditResult.Success.ToString()
            };
            _tenantIdSet = false;
        }

        /// <summary>
        /// Creates a new audit entry builder instance.
        /// </summary>
        public static AuditEntryBuilder Create()
        {
            return new AuditEntryBuilder();
        }

        /// <summary>
        /// Sets the action performed (Create, Update, Delete, View, etc.).
        /// </summary>
        public AuditEntryBuilder WithAction(AuditAction action)
        {
            // Stored as the enum name, such as "Update", so enum values and custom strings share
            // one column. Renaming an enum member changes what new rows store.
            _entry.Action = action.ToString();
            return this;
        }

        /// <summary>
        /// Sets the action performed using a custom string value.
        /// </summary>
        public AuditEntryBuilder WithAction(string action)
        {
            _entry.Action = action;
            return this;
        }

        /// <summary>
        /// Sets the entity being audited.
        /// </summary>
        /// <param name="entityType">Type of entity (e.g., "Order", "Product", "Contact").</param>
        /// <param name="entityId">Unique identifier of the entity.</param>
        /// <param name="entityIdentifier">Human-readable identifier for display (optional).</param>
        public AuditEntryBuilder ForEntity(string entityType, object entityId, string? entityIdentifier = null)
        {
            _entry.EntityType = entityType;
            // Any key type is accepted and stored through ToString. A null entityId throws
            // NullReferenceException here. Types without a ToString override store their type
            // name.
            _entry.EntityId = entityId.ToString()!; // Stored as string — composite keys supported
            _entry.EntityIdentifier = entityIdentifier;
            return this;
        }

        /// <summary>
        /// Sets a display-ready description for this event. It is stored as-is.
        /// </summary>
        public AuditEntryBuilder WithDescription(string description)
        {
            _entry.Description = description;
            return this;
        }

        /// <summary>
        /// Stores the compact template key and its args (serialized to JSON).
        /// Pass renderedDescription when you also want a rendered description stored.
        /// </summary>
        public AuditEntryBuilder WithDescriptionTemplate(string templateKey, object? templateArgs = null, string? renderedDescription = null)
        {
            _entry.DescriptionTemplateKey = templateKey;
            // A null templateArgs leaves any earlier TemplateArgs in place rather than clearing
            // it.
            if (templateArgs != null)
            {
                _entry.TemplateArgs = SerializeValues(templateArgs);
            }
            // A null renderedDescription keeps any description already set by WithDescription.
            if (renderedDescription != null)
            {
                _entry.Description = renderedDescription;
            }
            return this;
        }

        /// <summary>
        /// Sets the old values (before the change) as a JSON object.
        /// The object is automatically serialized to JSON.
        /// </summary>
        /// <param name="oldValues">Object containing the old property values.</param>
        public AuditEntryBuilder WithOldValues(object oldValues)
        {
            _entry.OldValues = SerializeValues(oldValues);
            return this;
        }

        /// <summary>
        /// Sets the new values (after the change) as a JSON object.
        /// The object is automatically serialized to JSON.
        /// </summary>
        /// <param name="newValues">Object containing the new property values.</param>
        public AuditEntryBuilder WithNewValues(object newValues)
        {
            _entry.NewValues = SerializeValues(newValues);
            return this;
        }

        /// <summary>
        /// Never throws on serialization failure. The entry is still written, with an _error object
        /// that names only the exception type.
        /// </summary>
        private static string SerializeValues(object values)
        {
            string json;
            try
            {
                json = JsonSerializer.Serialize(values, ValueOptions);
            }
            catch (Exception ex)
            {
                // Only the exception type name is kept, so no message text from the serialized
                // object reaches the audit row.
                return JsonSerializer.Serialize(new { _error = "Values could not be recorded.", _detail = ex.GetType().Name });
            }

            // Length counts UTF-16 chars, not bytes. Exactly 8000 chars passes unchanged.
            if (json.Length <= ValuesMaxChars) return json;

            // The cut can fall mid-token, so _raw is a JSON-escaped fragment, not parseable JSON.
            // For example, a 9,500-char payload keeps its first 8,000 chars and records "was
            // 9,500". The wrapper itself is not capped and can exceed 8000 chars.
            return JsonSerializer.Serialize(new
            {
                _truncated = $"Truncated at {ValuesMaxChars:N0} characters (was {json.Length:N0}).",
                _raw = json[..ValuesMaxChars]
            });
        }

        /// <summary>
        /// Records who performed the action (the effective user).
        /// If impersonating, this should be the impersonated user.
        /// </summary>
        /// <param name="userId">Unique identifier of the user.</param>
        /// <param name="fullName">Full name of the user.</param>
        /// <param name="email">Email address of the user.</param>
        public AuditEntryBuilder ByUser(Guid userId, string fullName, string email)
        {
            _entry.UserId = userId;
            _entry.UserIdentifier = $"{fullName} ({email})";
            return this;
        }

        /// <summary>
        /// Records who is performing the impersonation (the real user/admin).
        /// Call this in addition to ByUser() when an admin is impersonating.
        /// </summary>
        public AuditEntryBuilder WithImpersonationContext(Guid realUserId, string realUserFullName, string realUserEmail)
        {
            _entry.RealUserId = realUserId;
            _entry.RealUserIdentifier = $"{realUserFullName} ({realUserEmail})";
            // Impersonation is only flagged when this method is called. ByUser alone leaves
            // WasImpersonated false.
            _entry.WasImpersonated = true;
            return this;
        }

        /// <summary>
        /// Records that the action was performed by the system (not a user).
        /// </summary>
        /// <param name="systemIdentifier">System or process identifier (e.g., "Background Job: SyncData").</param>
        public AuditEntryBuilder BySystem(string systemIdentifier)
        {
            // Clears any UserId set earlier by ByUser, so the call order decides who is recorded.
            // Impersonation fields are not cleared.
            _entry.UserId = null;
            _entry.UserIdentifier = systemIdentifier;
            return this;
        }

        /// <summary>
        /// Sets the session identifier for tracking.
        /// Useful for correlating multiple actions within the same user session.
        /// </summary>
        public AuditEntryBuilder WithSessionId(string sessionId)
        {
            _entry.SessionId = sessionId;
            return this;
        }

        /// <summary>
        /// Sets the tenant ID for multi-tenancy.
        /// Use Guid.Empty for Master DB entries.
        /// </summary>
        public AuditEntryBuilder WithTenantId(Guid tenantId)
        {
            _entry.TenantId = tenantId;
            _tenantIdSet = true;
            return this;
        }

        /// <summary>
        /// Sets a correlation ID to group related actions together.
        /// Useful for tracking multi-step operations or composite actions.
        /// </summary>
        public AuditEntryBuilder WithCorrelationId(string correlationId)
        {
            _entry.CorrelationId = correlationId;
            return this;
        }

        /// <summary>
        /// Marks the entry as a failed action and includes the error message.
        /// Automatically sets Result to "Failed".
        /// </summary>
        /// <param name="errorMessage">Description of what went wrong.</param>
        public AuditEntryBuilder WithError(string errorMessage)
        {
            // Calling WithResult after this overrides Failed, but ErrorMessage is kept.
            _entry.Result = AuditResult.Failed.ToString();
            _entry.ErrorMessage = errorMessage;
            return this;
        }

        /// <summary>
        /// Sets the result status (Success, Failed, PartialSuccess).
        /// </summary>
        public AuditEntryBuilder WithResult(AuditResult result)
        {
            _entry.Result = result.ToString();
            return this;
        }

        /// <summary>
        /// Records the IP address from which the action originated.
        /// Supports both IPv4 and IPv6 formats.
        /// </summary>
        public AuditEntryBuilder WithIpAddress(string ipAddress)
        {
            _entry.IpAddress = ipAddress;
            return this;
        }

        /// <summary>
        /// Overrides the automatic timestamp (defaults to current UTC time).
        /// Useful for importing historical data or testing.
        /// </summary>
        public AuditEntryBuilder WithTimestamp(DateTime timestamp)
        {
            _entry.Timestamp = timestamp;
            return this;
        }

        /// <summary>
        /// Builds and returns the completed audit entry.
        /// Validates that required fields are set.
        /// </summary>
        /// <exception cref="InvalidOperationException">Thrown when required fields are missing.</exception>
        public AuditEntry Build()
        {
            // These checks use IsNullOrEmpty, so whitespace passes here and is only rejected later
            // by AuditService.LogAsync.
            if (string.IsNullOrEmpty(_entry.Action))
                throw new InvalidOperationException("Action is required. Use WithAction().");

            if (string.IsNullOrEmpty(_entry.EntityType))
                throw new InvalidOperationException("EntityType is required. Use ForEntity().");

            if (!_tenantIdSet)
                throw new InvalidOperationException("TenantId is required. Use WithTenantId(). For Master DB entries, use WithTenantId(Guid.Empty).");

            return _entry;
        }
    }
}

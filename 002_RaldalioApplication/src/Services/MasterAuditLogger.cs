/*
 * Records authentication and admin events as master-scope audit entries: failed logins, account
 * creation, deactivation and reactivation, tenant creation and status changes, and tenant access
 * grants and revokes. Each method builds one entry with AuditEntryBuilder. The entry carries an
 * action name, the entity type, id and display label, a description, the actor passed to BySystem,
 * tenant id Guid.Empty, and old or new values where they apply. The method then awaits
 * IAuditService.LogAsync. Any exception from building or writing is caught and sent to the
 * ILogger, so the returned task completes normally and callers never see an audit failure.
 */
using ValraNix.Audit.Interfaces;
using ValraNix.Audit.Models;
using ValraNix.Audit.Services;
using Raldalio.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace Raldalio.Application.Services
{
    /// <summary>
    /// Logs authentication and admin events to the Master audit log.
    /// Used for UserAccount, LoginAttempt, UserAccountTenant changes, and Tenant events.
    /// </summary>
    public class MasterAuditLogger : IMasterAuditLogger
    {
        private readonly IAuditService _auditService;
        private readonly ILogger<MasterAuditLogger> _logger;

        public MasterAuditLogger(
            IAuditService auditService,
            ILogger<MasterAuditLogger> logger)
        {
            _auditService = auditService;
            _logger = logger;
        }

        /// <summary>
        /// No account id is known at this point, so the entity id is the literal "unknown" and the
        /// email is the display label. The reason goes into both the description and the error
        /// field. For example, email a@b with reason "Bad password" gives "Login failed for a@b:
        /// Bad password". A null ipAddress is recorded as "unknown".
        /// </summary>
        public async Task LogLoginFailedAsync(string email, string reason, string? ipAddress = null)
        {
            try
            {
                var entry = AuditEntryBuilder.Create()
                    .WithAction("LoginFailed")
                    .ForEntity("UserAccount", "unknown", email)
                    .WithDescription($"Login failed for {email}: {reason}")
                    .WithError(reason)
                    .BySystem("Auth System")
                    .WithTenantId(Guid.Empty) // Master = Guid.Empty
                    .WithIpAddress(ipAddress ?? "unknown")
                    .Build();

                // LogAsync is awaited inside the try, so a fault in the asynchronous write is
                // caught here as well as a synchronous throw.
                await _auditService.LogAsync(entry);
            }
            catch (Exception ex)
            {
                // Audit failure should not break the auth flow
                _logger.LogError(ex, "Failed to log LoginFailed audit entry for {Email}", email);
            }
        }

        /// <summary>
        /// There is no prior state, so only new values are recorded: the email and IsActive = true.
        /// The createdBy text becomes the actor label through BySystem.
        /// </summary>
        public async Task LogUserAccountCreatedAsync(Guid userAccountId, string email, string createdBy)
        {
            try
            {
                var entry = AuditEntryBuilder.Create()
                    .WithAction("UserAccountCreated")
                    .ForEntity("UserAccount", userAccountId, email)
                    .WithDescription($"User account created for {email}")
                    .BySystem(createdBy)
                    .WithTenantId(Guid.Empty)
                    .WithNewValues(new { email, IsActive = true })
                    .Build();

                await _auditService.LogAsync(entry);
            }
            catch (Exception ex)
            {
                // Audit failure should not break the auth flow
                _logger.LogError(ex, "Failed to log UserAccountCreated audit entry for {Email}", email);
            }
        }

        /// <summary>
        /// The old and new values always record IsActive going from true to false, whatever the
        /// account's stored state was. The reason appears in both the description and the new
        /// values.
        /// </summary>
        public async Task LogUserAccountDeactivatedAsync(Guid userAccountId, string email, string deactivatedBy, string reason)
        {
            try
            {
                var entry = AuditEntryBuilder.Create()
                    .WithAction("UserAccountDeactivated")
                    .ForEntity("UserAccount", userAccountId, email)
                    .WithDescription($"User account deactivated: {email}. Reason: {reason}")
                    .BySystem(deactivatedBy)
                    .WithTenantId(Guid.Empty)
                    .WithOldValues(new { IsActive = true })
                    .WithNewValues(new { IsActive = false, Reason = reason })
                    .Build();

                await _auditService.LogAsync(entry);
            }
            catch (Exception ex)
            {
                // Audit failure should not break the auth flow
                _logger.LogError(ex, "Failed to log UserAccountDeactivated audit entry for {Email}", email);
            }
        }

        /// <summary>
        /// This mirrors deactivation with the transition reversed, IsActive going from false to
        /// true. No reason parameter exists, so the description carries only the email.
        /// </summary>
        public async Task LogUserAccountReactivatedAsync(Guid userAccountId, string email, string reactivatedBy)
        {
            try
            {
                var entry = AuditEntryBuilder.Create()
                    .WithAction("UserAccountReactivated")
                    .ForEntity("UserAccount", userAccountId, email)
                    .WithDescription($"User account reactivated: {email}")
                    .BySystem(reactivatedBy)
                    .WithTenantId(Guid.Empty)
                    .WithOldValues(new { IsActive = false })
                    .WithNewValues(new { IsActive = true })
                    .Build();

                await _auditService.LogAsync(entry);
            }
            catch (Exception ex)
            {
                // Audit failure should not break the auth flow
                _logger.LogError(ex, "Failed to log UserAccountReactivated audit entry for {Email}", email);
            }
        }

        /// <summary>
        /// The new values use lowercase keys, name and status, and status is always the fixed
        /// string "Active". Only tenantName identifies the tenant in the error log if the write
        /// fails.
        /// </summary>
        public async Task LogTenantCreatedAsync(Guid tenantId, string tenantName, string createdBy)
        {
            try
            {
                var entry = AuditEntryBuilder.Create()
                    .WithAction("TenantCreated")
                    .ForEntity("Tenant", tenantId, tenantName)
                    .WithDescription($"Tenant created: {tenantName}")
                    .BySystem(createdBy)
                    .WithTenantId(Guid.Empty)
                    .WithNewValues(new { name = tenantName, status = "Active" })
                    .Build();

                await _auditService.LogAsync(entry);
            }
            catch (Exception ex)
            {
                // Audit failure should not break the flow
                _logger.LogError(ex, "Failed to log TenantCreated audit entry for {TenantName}", tenantName);
            }
        }

        public async Task LogTenantStatusChangedAsync(Guid tenantId, string tenantName, string oldStatus, string newStatus, string changedBy, string? reason = null)
        {
            try
            {
                // A null or empty reason drops the ". Reason: ..." suffix. For example, oldStatus
                // Active, newStatus Suspended and reason "Unpaid" gives "Tenant X status changed
                // from Active to Suspended. Reason: Unpaid". The new values include the reason
                // property even when it is null.
                var description = string.IsNullOrEmpty(reason)
                    ? $"Tenant {tenantName} status changed from {oldStatus} to {newStatus}"
                    : $"Tenant {tenantName} status changed from {oldStatus} to {newStatus}. Reason: {reason}";

                var entry = AuditEntryBuilder.Create()
                    .WithAction("TenantStatusChanged")
                    .ForEntity("Tenant", tenantId, tenantName)
                    .WithDescription(description)
                    .BySystem(changedBy)
                    .WithTenantId(Guid.Empty)
                    .WithOldValues(new { status = oldStatus })
                    .WithNewValues(new { status = newStatus, reason })
                    .Build();

                await _auditService.LogAsync(entry);
            }
            catch (Exception ex)
            {
                // Audit failure should not break the flow
                _logger.LogError(ex, "Failed to log TenantStatusChanged audit entry for {TenantName}", tenantName);
            }
        }

        public async Task LogAccessGrantedAsync(Guid userAccountId, string email, Guid tenantId, string tenantName, string grantedBy)
        {
            try
            {
                // The entity id is a composite string "{userAccountId}:{tenantId}", so one audit
                // entity stands for one user-and-tenant pair. The display label reads "email ->
                // tenantName".
                var entry = AuditEntryBuilder.Create()
                    .WithAction("AccessGranted")
                    .ForEntity("UserAccountTenant", $"{userAccountId}:{tenantId}", $"{email} -> {tenantName}")
                    .WithDescription($"Access granted to {email} for tenant {tenantName}")
                    .BySystem(grantedBy)
                    .WithTenantId(Guid.Empty)
                    .WithNewValues(new { userAccountId, tenantId, email, tenantName })
                    .Build();

                await _auditService.LogAsync(entry);
            }
            catch (Exception ex)
            {
                // Audit failure should not break the flow
                _logger.LogError(ex, "Failed to log AccessGranted audit entry for {Email} to {TenantName}", email, tenantName);
            }
        }

        public async Task LogAccessRevokedAsync(Guid userAccountId, string email, Guid tenantId, string tenantName, string revokedBy, string? reason = null)
        {
            try
            {
                // The description follows the same null-or-empty rule as the status change: the
                // Reason suffix is added only when a reason is given.
                var description = string.IsNullOrEmpty(reason)
                    ? $"Access revoked from {email} for tenant {tenantName}"
                    : $"Access revoked from {email} for tenant {tenantName}. Reason: {reason}";

                // Only old values are written here, holding the pair that was removed, and there
                // are no new values. The reason reaches the entry only through the description.
                var entry = AuditEntryBuilder.Create()
                    .WithAction("AccessRevoked")
                    .ForEntity("UserAccountTenant", $"{userAccountId}:{tenantId}", $"{email} -> {tenantName}")
                    .WithDescription(description)
                    .BySystem(revokedBy)
                    .WithTenantId(Guid.Empty)
                    .WithOldValues(new { userAccountId, tenantId, email, tenantName })
                    .Build();

                await _auditService.LogAsync(entry);
            }
            catch (Exception ex)
            {
                // Audit failure should not break the flow
                _logger.LogError(ex, "Failed to log AccessRevoked audit entry for {Email} from {TenantName}", email, tenantName);
            }
        }
    }
}

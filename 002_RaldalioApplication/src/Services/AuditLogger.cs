using ValraNix.Audit.Enums;
using ValraNix.Audit.Interfaces;
using ValraNix.Audit.Models;
using ValraNix.Audit.Services;
using Raldalio.Application.Interfaces;
using Microsoft.Extensions.Logging;

namespace Raldalio.Application.Services;

public class AuditLogger : IAuditLogger
{
    private readonly IAuditService _auditService;
    private readonly ICurrentUserContext _userContext;
    private readonly ILogger<AuditLogger> _logger;

    public AuditLogger(
        IAuditService auditService,
        ICurrentUserContext userContext,
        ILogger<AuditLogger> logger)
    {
        _auditService = auditService;
        _userContext = userContext;
        _logger = logger;
    }

    public Task LogAsync(AuditAction action, string entityType, object? entityId, string description, object? oldValues = null, object? newValues = null, string? correlationId = null)
        => WriteAsync(action.ToString(), entityType, entityId, description, oldValues, newValues, correlationId);

    public Task LogCustomAsync(string action, string entityType, object? entityId, string description, object? oldValues = null, object? newValues = null)
        => WriteAsync(action, entityType, entityId, description, oldValues, newValues, null);

    private async Task WriteAsync(string action, string entityType, object? entityId, string description, object? oldValues, object? newValues, string? correlationId)
    {
        try
        {
            // With no tenant, the entry is filed under the empty Guid instead of failing.
            Guid tenantId = _userContext.TenantId ?? Guid.Empty;
            // Acting "As a role" writes get a marker on the description, searchable in the
            // Audit Viewer.
            string effective = _userContext.EffectiveRoleId is int viewAsRole
                ? $"{description} [view-as-role #{viewAsRole}]"
                : description;

            // A write made while acting for a client names the client in the text the same way.
            if (_userContext.ActingForUserId is int actingFor)
            {
                effective = $"{effective} [for client #{actingFor}]";
            }

            // A login's line names the login too: the username in the record is the
            // person's, so without this the login that did the work would not show.
            var loginName = ActorStamp.ActorName(_userContext);

            if (loginName is not null)
            {
                effective = $"{effective} [agency login, typed at sign-in: {loginName}]";
            }

            // An impersonation write is credited to the effective user, with the signed-in
            // person's own account added as the impersonation context.
            var entry = AuditEntryBuilder.Create()
                .WithAction(action)
                .ForEntity(entityType, entityId, null)
                .WithDescription(effective)
                .WithTenantId(tenantId);

            // With no effective account, the write is credited to the system. Impersonation
            // context is added only when there is a user to attach it to and the real account is
            // known.
            if (_userContext.EffectiveUserAccountId is Guid userId)
            {
                entry.ByUser(userId, _userContext.EffectiveUserDisplayName ?? "Unknown", _userContext.EffectiveUserEmail ?? "unknown@unknown.com");

                if (_userContext.IsImpersonating && _userContext.RealUserAccountId is Guid realId)
                {
                    entry.WithImpersonationContext(realId, _userContext.RealUserDisplayName ?? "Unknown", _userContext.RealUserEmail ?? "unknown@unknown.com");
                }
            }
            else
            {
                entry.BySystem("System");
            }

            if (_userContext.SessionId is Guid sessionId)
            {
                entry.WithSessionId(sessionId.ToString());
            }

            if (!string.IsNullOrWhiteSpace(correlationId))
            {
                entry.WithCorrelationId(correlationId);
            }

            if (oldValues is not null)
            {
                entry.WithOldValues(oldValues);
            }

            if (newValues is not null)
            {
                entry.WithNewValues(newValues);
            }

            AuditEntry auditEntry = entry.Build();

            await _auditService.LogAsync(auditEntry);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to write audit log: {Action} {EntityType} {EntityId}", action, entityType, entityId);
        }
    }

    // ---------------------------------------------------------------------
    // Wrappers for sign-in, sign-out and tenant selection, each with a
    // standardised action string the UI can group on.
    // ---------------------------------------------------------------------

    /// <summary>
    /// Records a successful authentication.
    /// </summary>
    public async Task LogLoginSuccessAsync(Guid userAccountId, string email)
    {
        try
        {
            // Sign-in is recorded before any tenant is chosen, so the tenant is always empty and
            // the email also stands in for the display name.
            var entry = AuditEntryBuilder.Create()
                .WithAction("Login")
                .ForEntity("UserAccount", userAccountId, email)
                .WithDescription($"User logged in: {email}")
                .ByUser(userAccountId, email, email)
                .WithTenantId(Guid.Empty)
                .Build();
            await _auditService.LogAsync(entry);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to log login success for {Email}", email);
        }
    }

    /// <summary>
    /// Records a failed authentication attempt.
    /// The username is the fact that matters here, not whether it existed:
    /// the entity id is a string because nothing was found to point at.
    /// </summary>
    public async Task LogLoginFailedAsync(string email, string reason)
    {
        try
        {
            // No account is attached to a failure; the typed email is the only subject, and
            // "unknown" fills the id.
            var entry = AuditEntryBuilder.Create()
                .WithAction("LoginFailed")
                .ForEntity("UserAccount", "unknown", email)
                .WithDescription($"Login failed for {email}: {reason}")
                .WithError(reason)
                .BySystem("Auth System")
                .WithTenantId(Guid.Empty)
                .Build();
            await _auditService.LogAsync(entry);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to log login failure for {Email}", email);
        }
    }

    /// <summary>
    /// Records an explicit logout by an authenticated user.
    /// </summary>
    public async Task LogLogoutAsync()
    {
        // Anonymous callers are skipped without any entry, which also keeps the forced Value on
        // RealUserAccountId from being reached without a signed-in user.
        if (!_userContext.IsAuthenticated)
        {
            return;
        }

        try
        {
            var entry = AuditEntryBuilder.Create()
                .WithAction("Logout")
                .ForEntity("UserSession", _userContext.SessionId ?? Guid.Empty, null)
                .WithDescription($"User logged out: {_userContext.RealUserEmail}")
                .ByUser(_userContext.RealUserAccountId!.Value, _userContext.RealUserDisplayName ?? "Unknown", _userContext.RealUserEmail ?? "unknown")
                .WithTenantId(Guid.Empty)
                .Build();
            await _auditService.LogAsync(entry);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to log logout for {Email}", _userContext.RealUserEmail);
        }
    }

    /// <summary>
    /// Records a tenant pick by an authenticated user.
    /// </summary>
    public async Task LogTenantSelectedAsync(Guid tenantId, string tenantName)
    {
        if (!_userContext.IsAuthenticated)
        {
            return;
        }

        try
        {
            // The pick is filed under the empty tenant, with the chosen tenant carried as the
            // entity, so it sits beside the sign-in and sign-out entries.
            var entry = AuditEntryBuilder.Create()
                .WithAction("TenantSelected")
                .ForEntity("Tenant", tenantId, tenantName)
                .WithDescription($"User selected tenant: {tenantName}")
                .ByUser(_userContext.RealUserAccountId!.Value, _userContext.RealUserDisplayName ?? "Unknown", _userContext.RealUserEmail ?? "unknown")
                .WithTenantId(Guid.Empty)
                .Build();
            await _auditService.LogAsync(entry);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to log tenant selection: {TenantName}", tenantName);
        }
    }
}

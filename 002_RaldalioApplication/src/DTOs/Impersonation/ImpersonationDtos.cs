/*
 * Request and response records for impersonating a single user or a whole role; the start
 * responses pair a Success flag with nullable details and an ErrorMessage, while the status
 * records report whether impersonation is active.
 */
namespace Raldalio.Application.DTOs.Impersonation;

/// <summary>
/// Writes is false unless a caller passes it.
/// </summary>
public record StartImpersonationResponse(
    bool Success,
    int? ImpersonatedUserId,
    string? ImpersonatedUserName,
    string? ImpersonatedUserRole,
    string? ErrorMessage,
    bool Writes = false
);

public record StopImpersonationResponse(
    bool Success,
    string? ErrorMessage
);

public record ImpersonationStatusResponse(
    bool IsImpersonating,
    int? ImpersonatedUserId,
    string? ImpersonatedUserName,
    string? ImpersonatedUserRole
);

public record ImpersonatableRoleDto(
    int RoleId,
    string RoleName,
    int Rank,
    int PermissionCount
);

/// <summary>
/// Only the role id is sent.
/// </summary>
public record StartRoleImpersonationRequest(int RoleId);

public record StartRoleImpersonationResponse(
    bool Success,
    int? RoleId,
    string? RoleName,
    int? Rank,
    string? ErrorMessage
);

public record RoleImpersonationStatusResponse(
    bool IsRoleImpersonating,
    int? RoleId,
    string? RoleName,
    int? Rank
);

namespace Raldalio.Application.DTOs.Admin;

/// <summary>
/// One row of the Admin Login Info list: a user as an administrator manages them together
/// with the state of their live session.
/// </summary>
public record UserLoginInfoDto(
    int UserId,
    Guid? UserAccountId,
    string FullName,
    string Email,
    string RoleName,
    string UserType,          // "Staff", "Client", or "Admin"
    bool IsAccountActive,     // live user-account credential (not the archive date)
    bool IsTenantAccessActive,
    bool IsOnline,
    int ActiveSessionCount,
    DateTime? CurrentSessionStart,
    DateTime? LastActivityTime,
    DateTime? LastLoginAt,
    int TotalSessions,
    string? LastIpAddress,
    string? LastBrowser,       // from the user agent, e.g. "Chrome/120" or "Safari/17"
    string? ClientApp,         // the agent's platform token, e.g. "iPhone", "Windows NT"
    DateTime AccountCreatedAt,
    bool IsUserActive,
    string? DeviceType = null);

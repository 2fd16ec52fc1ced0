using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// One organisation an account may open: its name and type, the account's role in it, and
/// whether the account is there as a buyer or it is a demo.
/// </summary>
public sealed record TenantDto(
    Guid Id,
    string Name,
    string TypeName,
    string Role,
    bool IsBuyer = false,
    bool IsDemo = false);

/// <summary>
/// The organisation picked after a password sign-in, with the device's remembered token and,
/// on a code step, the code typed, the channel to send a new one by, and whether to remember
/// the device.
/// </summary>
public sealed record SelectTenantRequest(
    Guid TenantId,
    string? DeviceToken = null,
    string? Code = null,
    PasswordResetChannel? SendBy = null,
    bool Remember = false);

/// <summary>
/// The answer to picking an organisation: the session opened, or why not (ErrorCode names a
/// code step), and the device token to remember.
/// </summary>
public sealed record SelectTenantResponse(
    bool Success,
    Guid? SessionId,
    string? TenantName,
    string? ErrorMessage,
    TenantTypeId? TenantType,
    string[]? EnabledModules,
    bool IsDemo,
    string? ErrorCode,
    bool IsConnectionError,
    string? CodeSentTo,
    string? DeviceToken,
    bool? RealOrganisation,
    Guid? TenantId);

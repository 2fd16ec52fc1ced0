namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Redeem request: the setup code issued for the signed-in user.
/// </summary>
public sealed record PhoneSetupCodeRequest(string? Code);

/// <summary>
/// Carry-over request: the account the app previously unlocked
/// (OldUserId) and the device it unlocked on (OldDeviceId).
/// </summary>
public sealed record PhoneCarryOverRequest(int OldUserId, string? OldDeviceId);

/// <summary>
/// What the phone gets back from a successful redeem: the setup pass,
/// its expiry, and the identity of the user and tenant.
///
/// <para><see cref="Look"/> is the owner's saved appearance carried over
/// to the phone; null when there is none.</para>
///
/// <para><see cref="SimplePin"/> tells the phone whether to offer
/// PIN-login; false by default.</para>
/// </summary>
public sealed record PhoneSetupCodeResponse(
    string SetUpPass,
    DateTime ExpiresUtc,
    Guid UserAccountId,
    string SignInName,
    string FirstName,
    Guid TenantId,
    string TenantName,
    PhoneLookDto? Look = null,
    bool SimplePin = false);

/// <summary>
/// The owner's visual appearance, as carried by a phone setup code.
/// </summary>
public sealed record PhoneLookDto(
    string? Theme,
    string? AccentName,
    string? FontScale,
    string? FontFamily);

/// <summary>
/// The issued code. ExpiresAt lets the QR/text render a countdown;
/// QrText is the string encoded into the QR image.
/// </summary>
public sealed record PhoneSetupCodeIssuedDto(
    string Code,
    DateTime ExpiresAt,
    string QrText,
    string? Email,
    string? Mobile);

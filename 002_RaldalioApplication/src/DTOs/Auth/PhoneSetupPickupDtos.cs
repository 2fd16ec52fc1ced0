namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// The unrevealed side of a student's live phone-setup code: enough to show
/// that one is open and its timers, without the code itself.
/// </summary>
/// <param name="CreatedAt">When the round began.</param>
/// <param name="CreatedBy">Who began it.</param>
/// <param name="ExpiresAt">When the code stops working.</param>
/// <param name="SentBy">Who sent it out; <c>null</c> if no one has.</param>
/// <param name="SentAt">When that happened; <c>null</c> if no one has.</param>
public sealed record PhoneSetupCodeStatusDto(
    DateTime CreatedAt,
    string CreatedBy,
    DateTime ExpiresAt,
    string? SentBy,
    DateTime? SentAt);

/// <summary>
/// A request to send a phone-setup code.
/// </summary>
/// <param name="Code">The verification code.</param>
/// <param name="Channel">Where it goes.</param>
public sealed record SendPhoneSetupCodeRequest(string Code, string Channel);

/// <summary>
/// The result of sending a phone-setup code, including when no message went out.
/// </summary>
/// <param name="Sent">Whether the message was sent.</param>
/// <param name="SentTo">What it was sent to.</param>
/// <param name="Problem">Why it wasn't sent.</param>
public sealed record PhoneSetupCodeSentDto(bool Sent, string? SentTo, string? Problem);

/// <summary>
/// What a student sees when they ask for a code themselves.
/// </summary>
/// <param name="CanMake">Whether a code can be made; when <c>false</c>, <c>WhyNot</c> says why.</param>
/// <param name="WhyNot">Why no code can be made, when it can't.</param>
/// <param name="Open">The round already open, when there is one.</param>
public sealed record MyPhoneSetupDto(
    bool CanMake,
    string? WhyNot,
    PhoneSetupCodeStatusDto? Open);

/// <summary>
/// The phone-setup settings, as the settings screen sees them, with the
/// hour choices on offer.
/// </summary>
public sealed record PhoneSetupSettingsDto(
    bool CodesOn,
    int CodeHours,
    bool CodeEmail,
    bool CodeText,
    bool CodeQr,
    bool CodeSelf,
    bool PasswordOn,
    int[] HourChoices);

/// <summary>
/// A partial change to the phone-setup settings; only the values that are
/// sent are changed.
/// </summary>
public sealed record UpdatePhoneSetupSettingsRequest(
    bool? CodesOn = null,
    int? CodeHours = null,
    bool? CodeEmail = null,
    bool? CodeText = null,
    bool? CodeQr = null,
    bool? CodeSelf = null,
    bool? PasswordOn = null);

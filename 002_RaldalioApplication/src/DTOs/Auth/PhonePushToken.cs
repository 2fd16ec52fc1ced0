/*
 * Immutable records carrying a nullable push token in and two boolean flags out.
 */
namespace Raldalio.Application.DTOs.Auth;

public sealed record PhonePushTokenRequest(string? Token);
public sealed record PhonePushTokenResultDto(bool Kept, bool Sending);

/*
 * Immutable request and response records for a phone preparation exchange: taking a token,
 * checking its status, sending a key, then activating with token and key. Each response pairs a
 * success flag with optional details and a Refusal text.
 */
namespace Raldalio.Application.DTOs.Auth;

public sealed record PhonePrepareTakeResponse(
  bool Taken,
  string? Token = null,
  string? FirstName = null,
  string? FullName = null,
  string? Organisation = null,
  DateTime? ExpiresUtc = null,
  string? Refusal = null)
{
  /// <summary>
  /// Not a positional parameter, so it can only be set with an object initializer or a with
  /// expression, and defaults to false.
  /// </summary>
  public bool IsConnectionError { get; init; }
}

public sealed record PhonePrepareTokenRequest(string Token);

public sealed record PhonePrepareStatusResponse(
  bool Prepared,
  string? FirstName = null,
  string? FullName = null,
  string? Organisation = null,
  string? KeyGoesTo = null,
  bool HasAccount = false,
  string? Refusal = null)
{
  public bool IsConnectionError { get; init; }
}

public sealed record PhonePrepareSendResponse(
  bool Sent,
  string Says,
  string? SentTo = null)
{
  public bool IsConnectionError { get; init; }
}

public sealed record PhonePrepareActivateRequest(string Token, string Key);

/// <summary>
/// SetUp, InvitationCode, Email and Forget all default, so an activation response may carry any mix
/// of them.
/// </summary>
public sealed record PhonePrepareActivateResponse(
  bool Activated,
  PhoneSetupCodeResponse? SetUp = null,
  string? InvitationCode = null,
  string? Email = null,
  string? Refusal = null,
  bool Forget = false)
{
  public bool IsConnectionError { get; init; }
}

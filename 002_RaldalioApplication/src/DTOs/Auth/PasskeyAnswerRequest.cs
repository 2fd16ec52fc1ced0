/*
 * Passes a credential string for an Id; OnPhone defaults to false.
 */
namespace Raldalio.Application.DTOs.Auth;

public sealed record PasskeyAnswerRequest(Guid Id, string Credential, bool OnPhone = false);

/*
 * Pairs an Id with passkey options held as a JSON string.
 */
namespace Raldalio.Application.DTOs.Auth;

public sealed record PasskeyOptionsResponse(Guid Id, string OptionsJson);

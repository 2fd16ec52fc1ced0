namespace Raldalio.Application.DTOs.Auth;

/// <summary>A registered passkey.</summary>
public sealed record PasskeyDto(Guid Id, string Name, DateTime SetUpAt, DateTime? LastSignInAt);

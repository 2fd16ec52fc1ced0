namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Request to set or validate the user's chosen name during registration.
/// </summary>
public sealed record SetUpNameRequest(string Code, string Name);

namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Request to set up an organisation code.
/// </summary>
public sealed record SetUpCodeRequest(string Code);

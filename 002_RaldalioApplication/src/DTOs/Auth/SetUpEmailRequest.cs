namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// Request to complete registration by proving the work email.
/// </summary>
public sealed record SetUpEmailRequest(string Code, string Email);

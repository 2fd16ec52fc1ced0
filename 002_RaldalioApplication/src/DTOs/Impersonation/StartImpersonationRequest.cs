namespace Raldalio.Application.DTOs.Impersonation;

/// <summary>
/// A request to start impersonating a user. <see cref="AllowWrites"/> lets the admin make changes
/// on the target's behalf; read-only (false) is the safer default.
/// </summary>
public record StartImpersonationRequest(int TargetUserId, bool AllowWrites = false);

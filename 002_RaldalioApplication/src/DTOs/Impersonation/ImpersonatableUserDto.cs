namespace Raldalio.Application.DTOs.Impersonation;

/// <summary>
/// A user an admin may impersonate, shown as a risk-styled row in the Settings → Impersonation
/// picker. <see cref="Rank"/> is the user's risk tier (higher is riskier). <see cref="TeamName"/>
/// is the user's primary team; <see cref="TeamNames"/> is every team they belong to. Safe to show
/// the email — this is for the real admin.
/// </summary>
public record ImpersonatableUserDto(
    int UserId,
    string FullName,
    string Email,
    string RoleName,
    int Rank,
    string TeamName,
    int RoleId = 0,
    IReadOnlyList<string>? TeamNames = null,
    DateTime? LastSignedInAt = null);

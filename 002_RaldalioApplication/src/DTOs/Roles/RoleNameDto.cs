using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Roles;

/// <summary>
/// Minimal representation of a role: Id, name and authority level.
/// </summary>
public sealed record RoleNameDto(int Id, string RoleName, AuthorityLevel AuthorityLevel);

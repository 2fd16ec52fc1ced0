namespace Raldalio.Application.DTOs.Inductions;

/// <summary>One person matching a role's choice entity-set, as rendered in the Start-induction dropdown.</summary>
/// <param name="Id">Entity key of the target.</param>
/// <param name="Name">Display name.</param>
/// <param name="Meta">Short secondary label (role name for a user, division for a team); may be empty.</param>
public sealed record InductionCandidateDto(int Id, string Name, string Meta);

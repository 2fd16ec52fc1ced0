namespace Raldalio.Application.DTOs.Inductions;

/// <summary>A per-person "Change" — re-point the induction at another user; the matching process step moves to it.</summary>
/// <param name="Role">The role whose person is being changed (e.g. <c>onboardee</c>, <c>mentor</c>) — must match an assigned process role.</param>
/// <param name="UserId">The new person.</param>
public sealed record ChangeInductionPersonRequest(string Role, int UserId);

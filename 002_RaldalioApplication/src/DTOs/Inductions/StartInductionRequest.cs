namespace Raldalio.Application.DTOs.Inductions;

/// <summary>A request to start an induction from a process scheme — the role→user assignments, named fields, and choices.</summary>
/// <param name="UserId">The caller (the inductor).</param>
/// <param name="StartsOn">The <c>startsOn</c> fallback and the panel's default.</param>
/// <param name="Named">Named semantic roles (<c>onboardee</c>, <c>start</c>, …) and their chosen user ids.</param>
/// <param name="Choices">Each role's <c>Choices</c> entity-set name and its picked entity ids.</param>
public sealed record StartInductionRequest(int UserId, DateTime StartsOn, Dictionary<string, int> Named, Dictionary<string, List<string>> Choices);

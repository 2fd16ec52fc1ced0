namespace Raldalio.Application.DTOs.Inductions;

/// <summary>A request to stop an induction (status → <c>Stopped</c>); the optional reason is kept for the decommissioning record.</summary>
/// <param name="Reason">Why it was stopped; optional.</param>
public sealed record StopInductionRequest(string? Reason);

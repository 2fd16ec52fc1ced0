namespace Raldalio.Core.Forms;

/// <summary>
/// One row of the incident register, one client incident form per line.
/// It carries no client detail such as name or date of birth.
/// </summary>
public sealed record IncidentRegisterRow(
    long FormId,
    string? Reference,
    DateOnly Date,
    string? SupportService,
    string? Type,
    string Severity,
    string? Location,
    string? FollowUp,
    DateOnly? Closed);

namespace Raldalio.Core.Forms;

/// <summary>
/// One row of the office complaints register, one complaint per line.
/// It carries no client detail.
/// </summary>
public sealed record ComplaintRegisterRow(
    long FormId,
    string? Reference,
    DateOnly Received,
    string? Source,
    string? Issue,
    string? Owner,
    string Status,
    bool Resolved,
    string? Outcome,
    string? Learning,
    DateOnly? Acknowledged,
    DateOnly? OutcomeTold);

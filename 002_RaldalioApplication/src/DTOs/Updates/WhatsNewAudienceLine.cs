namespace Raldalio.Application.DTOs.Updates;

/// <summary>
/// One WhatsNew line and who it was for: the line is named by its position in
/// the sheet, and <c>HubIds</c> are the hubs it was scoped to.
/// </summary>
public sealed record WhatsNewAudienceLine(int Index, IReadOnlyList<string> HubIds);

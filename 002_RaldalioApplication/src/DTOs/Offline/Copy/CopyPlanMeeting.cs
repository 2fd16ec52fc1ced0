namespace Raldalio.Application.DTOs.Offline.Copy;

/// <summary>
/// One meeting to fold into a copy-plan document: its type, date and notes.
/// </summary>
public sealed record CopyPlanMeeting
{
    /// <summary>
    /// Defaults to empty rather than null, so a meeting with no type label still renders as blank
    /// text.
    /// </summary>
    public string TypeDisplay { get; init; } = string.Empty;
    public DateTime Date { get; init; }
    public string? Notes { get; init; }
}

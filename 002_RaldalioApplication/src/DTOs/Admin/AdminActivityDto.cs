namespace Raldalio.Application.DTOs.Admin;

/// <summary>
/// One row of the activity report: when, category, area, event,
/// subject, detail, by, admin, ids.
/// </summary>
public class AdminActivityDto
{
    public DateTime OccurredAt { get; set; }

    public string? Category { get; set; }

    public bool ByAdministrator { get; set; }

    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to "Access", so rows that set no Area fall under it.
    /// </summary>
    public string Area { get; set; } = "Access";

    public string Event { get; set; } = string.Empty;

    public string Subject { get; set; } = string.Empty;

    public string Detail { get; set; } = string.Empty;

    public string By { get; set; } = string.Empty;

    /// <summary>
    /// Empty, never null, when no team applies.
    /// </summary>
    public int[] TeamIds { get; set; } = Array.Empty<int>();
}

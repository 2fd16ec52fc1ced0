namespace Raldalio.Application.DTOs.PublicHolidays;

/// <summary>
/// Request to generate public holidays from national entries.
/// </summary>
public class GeneratePublicHolidaysRequest
{
    /// <summary>
    /// The earliest year to start generating from
    /// </summary>
    public int StartYear { get; set; }

    /// <summary>
    /// Whether generated dates recur annually.
    /// </summary>
    public bool IsRecurring { get; set; } = true;

    /// <summary>
    /// Whether to include regional anniversaries.
    /// </summary>
    public bool IncludeRegionalAnniversaries { get; set; } = false;
}

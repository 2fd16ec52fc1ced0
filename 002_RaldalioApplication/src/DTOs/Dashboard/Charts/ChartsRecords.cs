/*
 * Carries one week's check-in tally for an area and course: on-time, late and missed counts,
 * starting at WeekFrom.
 */
namespace Raldalio.Application.DTOs.Dashboard.Charts;

public sealed class CheckInsWeekRowDto
{
    public string Area { get; set; } = string.Empty;
    public int CourseId { get; set; }
    public int Late { get; set; }
    public int Missed { get; set; }
    public int OnTime { get; set; }
    /// <summary>
    /// Starts as an empty list, never null.
    /// </summary>
    public List<int> TeamIds { get; set; } = new();
    public DateTime WeekFrom { get; set; }
}

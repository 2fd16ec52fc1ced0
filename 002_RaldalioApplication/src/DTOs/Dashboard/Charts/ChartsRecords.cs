namespace Raldalio.Application.DTOs.Dashboard.Charts;

public sealed class CheckInsWeekRowDto
{
    public string Area { get; set; } = string.Empty;
    public int CourseId { get; set; }
    public string Late { get; set; } = string.Empty;
    public string Missed { get; set; } = string.Empty;
    public DateTime OnTime { get; set; }
    public List<int> TeamIds { get; set; } = new();
    public DateTime WeekFrom { get; set; }
}

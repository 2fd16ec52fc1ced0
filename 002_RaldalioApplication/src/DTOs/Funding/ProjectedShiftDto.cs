namespace Raldalio.Application.DTOs.Funding;

public sealed class ProjectedShiftDto
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    /// <summary>
    /// An approved shift counts for certain, while the others are projected.
    /// </summary>
    public bool Approved { get; set; }
    public decimal Hours { get; set; }
    public decimal Km { get; set; }
    /// <summary>From the recorded timesheet rather than the roster's counters.</summary>
    public bool KmEstimated { get; set; }
}

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// The red number under the title and the tab badges.
/// </summary>
public sealed class ApptCountsDto
{
    /// <summary>
    /// CoverCritical can be true only while CoverOpen is above zero.
    /// </summary>
    public int CoverOpen { get; set; }
    public bool CoverCritical { get; set; }
    public int ReviewToCheck { get; set; }
    public int HolidaysShort { get; set; }
}

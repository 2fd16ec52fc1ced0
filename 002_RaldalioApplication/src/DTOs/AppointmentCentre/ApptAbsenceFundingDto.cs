/*
 * Carries how a resident's absences are funded over a year: the yearly holiday allowance, the days
 * taken, the year start and a list of funding stages, each with a percent and a date range.
 */
using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>How a resident's absences are funded across the year.</summary>
public sealed class ApptAbsenceFundingDto
{
    /// <summary>
    /// Defaults to 42 whenever whoever builds the object leaves it unset.
    /// </summary>
    public int HolidayDaysAYear { get; set; } = 42;
    public int HolidayDaysTaken { get; set; }
    public DateTime YearStart { get; set; }
    public string Covers { get; set; } = "";
    public List<ApptFundingStageDto> Stages { get; set; } = [];
}

public sealed class ApptFundingStageDto
{
    public AbsenceFundingStage Stage { get; set; }
    public int Percent { get; set; }
    public DateTime From { get; set; }
    /// <summary>
    /// Null leaves the stage with no end date.
    /// </summary>
    public DateTime? To { get; set; }
    public string Words { get; set; } = "";
}

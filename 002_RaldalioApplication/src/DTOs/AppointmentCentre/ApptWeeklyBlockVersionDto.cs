/*
 * Holds one later version of a weekly block as plain settings with no behaviour, listed in
 * ApptWeeklyBlockDto.Later. It repeats that type's schedule fields, but has no SeriesId, NextKey
 * or booked-over count.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>One later version of an already running weekly block.</summary>
public sealed class ApptWeeklyBlockVersionDto
{
    public string Label { get; set; } = "";
    public string Line { get; set; } = "";
    public DateTime From { get; set; }
    public DateTime? Until { get; set; }
    public int ReasonId { get; set; }
    public BlockEnforcement Enforcement { get; set; }
    public byte WeekDays { get; set; }
    public int? Interval { get; set; }
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public string? Note { get; set; }
}

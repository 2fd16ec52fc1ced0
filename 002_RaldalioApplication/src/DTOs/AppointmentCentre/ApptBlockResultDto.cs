using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>The outcome of booking a block.</summary>
public sealed class ApptBlockResultDto
{
    /// <summary>
    /// Set when the block was refused; the other fields are then left at their defaults.
    /// </summary>
    public string? Problem { get; set; }
    /// <summary>One block, a weekly one. Null when several were booked.</summary>
    public string? Key { get; set; }
    /// <summary>
    /// Set for a weekly block, null for a one-off.
    /// </summary>
    public int? SeriesId { get; set; }
    /// <summary>The shifts a block over booked visits relieved. Zero otherwise.</summary>
    public int Cancelled { get; set; }
    /// <summary>
    /// Warnings raised while booking, to be answered rather than stopping the booking.
    /// </summary>
    public List<ApptCheckDto> Checks { get; set; } = new();
    /// <summary>A weekly block is sickness on every day it covers, so it carries the funding as well.</summary>
    public ApptAbsenceFundingDto? Funding { get; set; }
    /// <summary>
    /// Each booked visit the block covers, whether it is cancelled or not.
    /// </summary>
    public List<ApptZoneVisitDto> Visits { get; set; } = new();
}

/// <summary>A booked visit named rather than counted, so one which is not being relieved reads differently to one which is.</summary>
public sealed class ApptZoneVisitDto
{
    /// <summary>The shift, or the series when it is not born yet.</summary>
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    /// <summary>The start to the end, which is what decides it.</summary>
    public string How { get; set; } = "";
    /// <summary>
    /// Start and End as times, so How is only for display.
    /// </summary>
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    /// <summary>Relieved rather than resisted. The rest stay where they are, worth a worker's attention.</summary>
    public bool WillCancel { get; set; }
    /// <summary>Starts before the cut off, which a worker can act on rather than only the rota.</summary>
    public bool InsideCutoff { get; set; }
}

/// <summary>One version of a weekly block, named beneath it on the rota.</summary>
public sealed class ApptWeeklyBlockDto
{
    /// <summary>
    /// The series that the current and later versions belong to.
    /// </summary>
    public int SeriesId { get; set; }
    /// <summary>The days a block always covers, as the cell named by them.</summary>
    public string Label { get; set; } = "";
    /// <summary>The time of day it covers.</summary>
    public string Line { get; set; } = "";
    /// <summary>
    /// The next visit in the series, null when none is left.
    /// </summary>
    public string? NextKey { get; set; }
    /// <summary>The same arrangement continued from the finish day.</summary>
    public List<ApptWeeklyBlockVersionDto> Later { get; set; } = new();
    /// <summary>
    /// Dates in the run that are skipped.
    /// </summary>
    public List<DateTime> Off { get; set; } = new();

    public int ReasonId { get; set; }
    public BlockEnforcement Enforcement { get; set; }
    /// <summary>
    /// A bit per day of the week.
    /// </summary>
    public byte WeekDays { get; set; }
    public TimeSpan StartTime { get; set; }
    public TimeSpan EndTime { get; set; }
    public DateTime From { get; set; }
    /// <summary>
    /// Null means it runs with no end.
    /// </summary>
    public DateTime? Until { get; set; }
    /// <summary>Null where every week runs.</summary>
    public int? Interval { get; set; }
    public string? Recorded { get; set; }
    /// <summary>Visits booked over rather than round.</summary>
    public int BookedOver { get; set; }
    public string? Note { get; set; }
}

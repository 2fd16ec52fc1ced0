namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Where the worker clocked in and out, and whether the owner has looked
/// at it.
/// </summary>
public sealed class ApptAttendanceDto
{
    public DateTime? InAt { get; set; }
    /// <summary>
    /// Distance in metres from the place at the in tap; null when there was no location.
    /// </summary>
    public int? InMetres { get; set; }
    /// <summary>
    /// Whether the position came from GPS.
    /// </summary>
    public bool InGps { get; set; }
    public DateTime? OutAt { get; set; }
    public int? OutMetres { get; set; }
    public bool OutGps { get; set; }

    /// <summary>
    /// What the worker gave as the reason for going home before the shift
    /// ended, when their out tap was early.
    /// </summary>
    public string EarlyReason { get; set; }

    /// <summary>
    /// The owner's own free-text note on the tap, separate from EarlyReason.
    /// </summary>
    public string Note { get; set; }
    public bool GpsShown { get; set; }

    /// <summary>
    /// When true, times are matched against this shift rather than the whole day.
    /// </summary>
    public bool ByShift { get; set; }

    public bool InLate { get; set; }
    public bool OutEarly { get; set; }

    public bool InFar { get; set; }
    public bool OutFar { get; set; }
    /// <summary>
    /// How far, in metres, a tap may be from the place before it counts as far.
    /// </summary>
    public int? FarMetres { get; set; }
}

/*
 * Holds a replaced visit's key, wording, times, outcome and pay and charge state, with an optional
 * name and time, plus a small house record with an id, a name and a SeesWhy flag.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>A visit that has been replaced by another.</summary>
public sealed class ApptReplacedDto
{
    public string Key { get; set; } = "";
    public string Title { get; set; } = "";
    public string What { get; set; } = "";
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public VisitOutcome? Outcome { get; set; }
    /// <summary>
    /// Nullable, unlike Charged, so paid can also be left unknown.
    /// </summary>
    public bool? Paid { get; set; }
    public bool Charged { get; set; }
    public string? ByName { get; set; }
    public DateTime? At { get; set; }
}

public sealed class ApptResidenceDto
{
    public int HouseId { get; set; }
    public string HouseName { get; set; } = "";
    public bool SeesWhy { get; set; }
}

/*
 * Stores one clock event for a worker, optionally tied to a shift or to a series occurrence. The
 * event also keeps its location fix, its verification and, when entered for the worker, who
 * entered it and why.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster;

// One clock event from a worker's device, or entered on their behalf.
public class ApptAttendanceEvent
{
    public long Id { get; set; }

    /// <summary>
    /// EventId is a string key kept apart from the numeric Id, and it defaults to empty.
    /// </summary>
    public string EventId { get; set; } = "";

    public int? ShiftId { get; set; }
    public int? SeriesId { get; set; }
    public DateTime? OccurrenceDate { get; set; }

    public int WorkerId { get; set; }
    public int? DeviceId { get; set; }

    public AttendanceKind Kind { get; set; }

    /// <summary>
    /// DeviceAt and ReceivedAt are both required and are stored separately, so they can differ.
    /// </summary>
    public DateTime DeviceAt { get; set; }
    public DateTime? VerifiedAt { get; set; }
    public ClockVerifiedBy? VerifiedBy { get; set; }
    public DateTime ReceivedAt { get; set; }

    public decimal? Lat { get; set; }
    public decimal? Lng { get; set; }
    public short? AccuracyM { get; set; }
    /// <summary>
    /// Lat, Lng and AccuracyM are nullable for events without coordinates, and NoFixReason can hold
    /// the explanation instead.
    /// </summary>
    public string? NoFixReason { get; set; }
    public bool MockLocation { get; set; }
    public int? DistanceM { get; set; }

    public string? Payload { get; set; }

    public AttendanceSource Source { get; set; }
    public int? EnteredBy { get; set; }
    public AttendanceBasis? EntryReason { get; set; }

    public DateTime? PlacedAt { get; set; }
    public string? PlacementNote { get; set; }
}

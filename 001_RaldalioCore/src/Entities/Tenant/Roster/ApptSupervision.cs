using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster;

/// <summary>
/// One supervision meeting between a staff member and their manager.
/// </summary>
public class ApptSupervision
{
    public int Id { get; set; }

    // Every supervision belongs to its staff link
    public int LinkId { get; set; }

    // One link, one day
    public DateTime OnDate { get; set; }
    /// <summary>
    /// StaffId and ManagerId are the two parties; the other people present are
    /// ApptSupervisionPerson rows.
    /// </summary>
    public int StaffId { get; set; }
    public int ManagerId { get; set; }

    // Where the worker said they were when they arrived
    public DateTime? ArrivedAt { get; set; }
    /// <summary>
    /// Latitude, longitude and accuracy in metres, all null when no position was given.
    /// </summary>
    public decimal? ArrivedLat { get; set; }
    public decimal? ArrivedLng { get; set; }
    public short? ArrivedAccuracyM { get; set; }

    // The meeting runs when both have arrived.
    public DateTime? StartedAt { get; set; }
    /// <summary>
    /// StartedBy records who started the meeting.
    /// </summary>
    public int? StartedBy { get; set; }

    // Extra minutes asked for and confirmed.
    public short ExtendedMinutes { get; set; }
    /// <summary>
    /// AskedMinutes and AskedAt hold a pending request; once ConfirmedAt is set the minutes count
    /// in ExtendedMinutes.
    /// </summary>
    public short? AskedMinutes { get; set; }
    public DateTime? AskedAt { get; set; }
    public DateTime? ConfirmedAt { get; set; }

    /// <summary>
    /// FinishedAt null means the meeting is still open.
    /// </summary>
    public DateTime? FinishedAt { get; set; }
    public int? FinishedBy { get; set; }

    // How many 15-minute quarters of the day's shifts weren't claimed,
    // and when the claim last changed.
    public DateTime? ClaimChangedAt { get; set; }
    /// <summary>
    /// Each quarter is 15 minutes, so 8 quarters is two hours; a byte caps it at 255 quarters.
    /// </summary>
    public byte NotClaimedQuarters { get; set; }

    // The claimed time was set by hand rather than added up from the
    // shifts.
    public bool ClaimByHand { get; set; }

    // The manager says the appointment didn't happen for the worker.
    public bool DidNotHappen { get; set; }

    // The manager says that what's on the screen is what happened.
    public bool SaidHappened { get; set; }
    /// <summary>
    /// SaidAt and SaidBy record when and by whom SaidHappened was set.
    /// </summary>
    public DateTime? SaidAt { get; set; }
    public int? SaidBy { get; set; }

    // The person and staff member in focus when the supervision was
    // recorded
    public int? FocusPersonId { get; set; }
    public int? FocusStaffId { get; set; }

    // Optimistic concurrency
    public int Version { get; set; }

    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }

    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}

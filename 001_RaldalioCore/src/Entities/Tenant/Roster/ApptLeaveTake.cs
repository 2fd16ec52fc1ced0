using Raldalio.Core.Roster;

namespace Raldalio.Core.Entities.Tenant.Roster;

// A shift that a filed leave request took away. Keeps how the shift
// was, so un-filing the form hands the time back.
public class ApptLeaveTake
{
    /// <summary>
    /// Key of the leave take.
    /// </summary>
    public int Id { get; set; }

    public int FormRecordId { get; set; }

    // The absence booked for the leave
    public int? AbsenceId { get; set; }

    /// <summary>
    /// Nullable, so a take can record the absence without a shift.
    /// </summary>
    public int? ShiftId { get; set; }

    /// <summary>
    /// How the leave took the shift, as defined in LeaveFormRules.
    /// </summary>
    public LeaveFormRules.ShiftTake Take { get; set; }

    // The state and worker to hand back
    public ShiftState? PriorState { get; set; }

    /// <summary>
    /// Null when the shift had no worker before the leave took it.
    /// </summary>
    public int? PriorWorkerId { get; set; }

    public HolidayDecision? PriorHoliday { get; set; }

    public DateTime CreatedAt { get; set; }
}

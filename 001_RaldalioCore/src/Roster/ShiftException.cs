namespace Raldalio.Core.Roster;

/// <summary>
/// What the attendance record became, judged by its own standard. The taxonomy is what this list follows, one untracked timing/location condition folded into <see cref="NoCheckOut"/>, plus retracted's <see cref="Reopened"/>+<see cref="EarlyIn"/> — a ninth arrival condition was considered and refused.
/// </summary>
/// <remarks>Derived, never stored — so a correction that changes the record changes what the list says, with no separate write: <see cref="NoCheckIn"/> from a visit that had an arrival window and no record after it (a missing record is arrival), <see cref="NoCheckOut"/> when it checked in and never out. End judgements (<see cref="NoCheckOut"/>) need the revision's <c>AttendedInFull</c> bit where a place recorded one, the departure's own shape where one did not.</remarks>
public enum ShiftException : byte
{
    /// <summary>The late notice alone never writes an exception — that is a notification, not an exception. Values 1-29 mirror 2C's (Record_Attendance.vm:435-453 where 2C palettes them) — the fixed ones unchanged, everything else after them; the taxonomy follows this list, not the other way round.</summary>
    LateIn = 1,
    /// <summary>
    /// Exception values 1-20 are explicit and stable. Add new ones at the end.
    /// </summary>
    FarIn = 2,
    FarOut = 3,
    NoGpsIn = 4,
    NoGpsOut = 5,
    /// <summary>Left before time with a recorded reason — comment as qualifier, so <see cref="EarlyOut"/> never fires alongside it.</summary>
    EarlyFinishReason = 6,
    EarlyOut = 7,
    LateOut = 8,
    NoCheckIn = 9,
    NoCheckOut = 10,
    /// <summary>
    /// NoAttendance is separate from NoCheckIn and NoCheckOut.
    /// </summary>
    NoAttendance = 11,
    Unrostered = 12,
    AttendedDespiteOutcome = 13,
    /// <summary>An appointment the window had called a no-show whose record came afterwards.</summary>
    Reopened = 14,
    /// <summary>Arrived more than lead time ahead of the slot's start: the worker is on site before the arrival window opens, which reads differently from arriving early inside it and needs its own notice.</summary>
    EarlyIn = 15,
    /// <summary>A location fix taken through a device location the operating system reports as mocked: the record is kept and nothing in someone's standing is written — the notification is where the event goes on record, with the bias/latency figures the operating system reported alongside.</summary>
    MockLocation = 16,
    /// <summary>A confirmed clock change: the record stays corrected, and the client-facing end judgements read only age-confirmed days. The exception's thirteen-day window plus the supervisor's age-confirmed read (RosteringDataObject.vb 2188-2197) bound what the list holds.</summary>
    ClockUnverified = 17,
    /// <summary>Arrival is judged on its own terms, then against the routine's cut-off.</summary>
    MedicationNotTaken = 18,
    /// <summary>The routine's companion sentence for a worker's named "not done" reason — a refusal already shows as the Routine card's own title and sentence, so a question only fires for the other reasons, and only where the organisation asked one on the roster. No minimum length, no profanity gate (worker driver: minimal software — any data may be entered).</summary>
    RoutineMissed = 19,
    /// <summary>The must-do's miss, OR-ed with the no-medications-record-today miss; no percentage rides an exception.</summary>
    MustDoMissed = 20,
    MissedCheckOut = NoCheckOut,
    NoShow = NoAttendance,
    RoutineNotDone = RoutineMissed,
    MustRoutineNotDone = MustDoMissed,
    RefusedSupport = 21,
}

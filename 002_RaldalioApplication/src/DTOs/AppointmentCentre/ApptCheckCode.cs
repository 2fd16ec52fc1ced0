namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>
/// Which check found a problem.
/// </summary>
public enum ApptCheckCode : byte
{
    // Timing — when one would start or end, or how long it runs
    Times = 1,
    /// <summary>
    /// Numbers are part of the contract, so add new checks at the end and leave the existing
    /// numbers as they are.
    /// </summary>
    Steps = 2,
    Overnight = 3,

    /// People are booked twice at once.
    Clash = 4,

    /// Named where somebody has leave recorded over that time.
    Leave = 5,
    LeaveAsked = 6,
    Block = 7,

    /// Named where a client has recorded that she is away over that time.
    ClientAway = 8,

    // Moving between places
    Travel = 9,
    Gap = 10,

    // Hours a place takes booking for
    ClientHours = 11,

    /// <summary>
    /// Kept under its own code, apart from Clash.
    /// </summary>
    PairInSlot = 12,

    /// A billing split problem.
    Split = 13,

    // People
    Staff = 14,
    Kind = 15,

    // Where it happens
    Place = 16,

    // What sort of work it is
    Client = 17,
    Group = 18,
    ServiceLine = 19,

    Scope = 20,

    /// <summary>
    /// Each code keeps its number even when it is moved in the source, since it is the number that
    /// is read.
    /// </summary>
    Cutoff = 21,

    Fence = 22,

    Free = 23,

    /// Writing that must not be sent.
    NotToBeSent = 24,

    // Totals
    HourPool = 25,

    /// Something on the Outlook calendar already has the time.
    Outlook = 26,
    ClientHoursExceeded = ClientHours,
    WorkerAlreadyWorking = Clash,
    WorkerAbsent = Leave,
    CancelledSeat = 27,
    ClientRoster = 28,
    FamilyAlreadyWorking = 29,
    InThisCareReceiver = 30,
    SwapNoSeat = 31,
    TravelFromBeforeEnded = Travel,
    TravelToAfterStarts = Gap,
    WorkersLocationUnknown = 34,
    Overlap = Clash,
    AlreadyBooked = WorkerAlreadyWorking,
    OnLeave = Leave,
    OutsideAvailability = Block,
    AssignedStaffMember = Staff,
    SupervisionNotAssigned = 35,
    SupervisionNotChosen = 36,
    QualificationMissing = 37,
    FullSaveNeeded = 38,
}

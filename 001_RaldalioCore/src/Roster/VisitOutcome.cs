namespace Raldalio.Core.Roster
{
  /// <summary>
  /// What happened that the clock alone does not say.
  /// </summary>
  public enum VisitOutcome : byte
  {
    /// <summary>
    /// Numbering starts at 1, so a zero byte matches no outcome.
    /// </summary>
    EndedEarly = 1,
    ClientNotHome = 2,
    ClientRefused = 3,
    CancelledWithNotice = 4,
    CancelledShortNotice = 5,
    CancelledRedeployed = 6,
    StoodDown = 7,
    NotDelivered = 8,
    LeftEarly = 9,
    Billed = 10,
    Cancelled = 11,
    CancelledRearrange = 12,
    ClientAbsent = 13,
    ClientMovedOut = 14,
    ClientServiceAlsoEnded = 15,
    DidNotAttend = 16,
    LateCancellation = 17,
    LateCancellationPaid = 18,
    NotHappen = 19,
    OrgCancelledPaid = 20,
    OrgCancelledUnpaid = 21,
    ProvisionalPay = 22,
    ShiftCancelledEarly = 23,
    StaffEndedEarly = 24,
    WorkerDidntTurnUp = 25,
    WorkerIndisposed = 26,
    /// <summary>The worker took a longer break than planned.</summary>
    ExtendedBreak = 27,
    /// <summary>The worker's transport broke down on the way.</summary>
    BrokeDown = 28,
    /// <summary>The worker stayed on past the visit's end.</summary>
    WorkedLate = 29,
    /// <summary>The visit ran longer than it was booked for.</summary>
    WorkTooLong = 30,
    CancelledChargeable = LateCancellationPaid,
    CancelledNotice = CancelledWithNotice,
    CancelledShort = CancelledShortNotice,
    ClientGone = ClientMovedOut,
    ClientNoShow = ClientNotHome,
    ClientStoodDown = StoodDown,
    Deferred = NotHappen,
    Discharged = ClientServiceAlsoEnded,
    EarlyEnd = EndedEarly,
    LateCancel = LateCancellation,
    Missed = NotDelivered,
    NoShow = WorkerDidntTurnUp,
    NotHome = ClientNotHome,
    OfficeCancelled = OrgCancelledUnpaid,
    Refused = ClientRefused,
    ShortNotice = CancelledShortNotice,
    StaffAway = WorkerIndisposed,
    StaffCancelled = CancelledRedeployed,
    WorkerNoShow = WorkerDidntTurnUp,
    AppAway = 31,
    Attended = 32,
    CancelledByDiscipline = 33,
    CancelledNoShow = 34,
    ClientCancelled = 35,
    ClientHospitalised = 36,
    Complete = 37,
    Excluded = 38,
    No = 39,
    NotNeeded = 40,
    ReplacedExtra = 41,
    ReplacedReserve = 42,
    TurnedAway = 43,
    Unsuccessful = 44,
    CarerBailed = WorkerDidntTurnUp,
  }
}

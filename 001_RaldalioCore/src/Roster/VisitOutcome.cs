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
    /// <summary>The worker took a longer break than planned.</summary>
    ExtendedBreak = 10,
    /// <summary>The worker's transport broke down on the way.</summary>
    BrokeDown = 11,
    /// <summary>The worker stayed on past the visit's end.</summary>
    WorkedLate = 12,
    /// <summary>The visit ran longer than it was booked for.</summary>
    WorkTooLong = 13,
    Billed = 14,
    Cancelled = 15,
    CancelledRearrange = 16,
    ClientAbsent = 17,
    ClientMovedOut = 18,
    ClientServiceAlsoEnded = 19,
    DidNotAttend = 20,
    LateCancellation = 21,
    LateCancellationPaid = 22,
    NotHappen = 23,
    OrgCancelledPaid = 24,
    OrgCancelledUnpaid = 25,
    ProvisionalPay = 26,
    ShiftCancelledEarly = 27,
    StaffEndedEarly = 28,
    WorkerDidntTurnUp = 29,
    WorkerIndisposed = 30
  }
}

namespace Raldalio.Core.Roster
{
  /// <summary>
  /// Where a visit has got to on its way to being paid.
  /// </summary>
  public enum VisitPayState : byte
  {
    /// <summary>
    /// Stored as a byte from 1, so zero matches no pay state.
    /// </summary>
    Rostered = 1,
    OnNow = 2,
    ToCheck = 3,
    ReadyForPay = 4,
    InPayRun = 5,
    NotPaid = 6,
    PaidCancelledLate = 7,
    Leave = 8,
    Paid = 9,
    AwaitingReview = ToCheck,
    ReadyForRun = ReadyForPay,
    Withheld = NotPaid,
    LateCancelled = PaidCancelledLate,
  }
}

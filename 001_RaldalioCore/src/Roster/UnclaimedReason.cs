namespace Raldalio.Core.Roster
{
  /// <summary>
  /// Why a worked segment takes no claim on the agreement.
  /// </summary>
  public enum UnclaimedReason : byte
  {
    /// <summary>
    /// Starts at 1, so a zero byte names no reason.
    /// </summary>
    PublicHolidayTaken = 1,
    TypeNotClaimed = 2,
    MarkedNotClaimed = 3,
    SupportTypeNotClaimed = TypeNotClaimed,
  }
}

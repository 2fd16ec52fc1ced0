using System;

namespace Raldalio.Core.Roster
{
  /// <summary>
  /// Why a visit went the way it did.
  /// </summary>
  [Flags]
  public enum VisitFeedbackReason
  {
    /// <summary>
    /// Each value is its own bit, so several reasons combine in one field; zero means no reason.
    /// </summary>
    None = 0,
    Late = 1,
    PlanNotDone = 2,
    NotRespected = 4,
    NotSafe = 8,
    Other = 16
  }
}

namespace Raldalio.Core.Visibility
{
  /// <summary>
  /// Why a person reaches a team.
  /// </summary>
  public enum ReachWhy : byte
  {
    Member = 0,
    Leads = 1,
    Covering = 2,
    Granted = 3,
    Observing = 4,
    /// <summary>
    /// The Below values match Leads, Member, Granted and Observing; Covering has none.
    /// </summary>
    BelowLed = 5,
    BelowMember = 6,
    BelowGrant = 7,
    BelowObserved = 8
  }
}

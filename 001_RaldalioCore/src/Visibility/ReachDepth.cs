namespace Raldalio.Core.Visibility
{
  /// <summary>
  /// How many levels down a reach extends. "Their teams" is the one level form used through-
  /// out before the levels existed; "one below" adds a line; "as far as below goes" is the
  /// whole structure under the reached team.
  /// </summary>
  public enum ReachDepth : byte
  {
    /// <summary>
    /// Values rise with how far the reach goes; an unset depth is WorkedWith, the shallowest.
    /// </summary>
    WorkedWith = 0,
    TheirTeams = 1,
    OneBelow = 2,
    AllBelow = 3,
    Own = TheirTeams,
    Below = OneBelow,
    All = AllBelow
  }
}

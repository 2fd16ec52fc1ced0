namespace Raldalio.Core.Roster
{
  /// <summary>
  /// An employee's yes/no for a duty, overriding the work type's <see cref="WorkCategory"/> default
  /// </summary>
  public enum TravelOverride : byte
  {
    /// <summary>
    /// Starts at 1, so an unset zero is neither off nor on.
    /// </summary>
    Off = 1,
    On = 2
  }
}

namespace Raldalio.Core.Training
{
  /// <summary>
  /// The result of submitting a new training record against an existing member.
  /// </summary>
  public enum TrainingRecordMove
  {
    /// <summary>
    /// Zero is the default, so an unset result reads as New.
    /// </summary>
    New = 0,
    Finish = 1,
    Keep = 2,
    Held = 3,
    Renew = 4
  }
}

namespace Raldalio.Core.Training
{
  /// <summary>
  /// The kind of training a worker has done.
  /// </summary>
  public enum TrainingTypeCode
  {
    /// <summary>
    /// Zero is the default, so an unset type reads as Sector.
    /// </summary>
    Sector = 0,
    Online = 1,
    Workshop = 2,
    FirstAid = 3
  }
}

namespace Raldalio.Core.Training
{
  /// <summary>
  /// The progress of a training record through its certificate stage lifecycle.
  /// </summary>
  public enum TrainingStageCode
  {
    /// <summary>
    /// Zero is the default, so an unset stage reads as certificate to come.
    /// </summary>
    CertificateToCome = 0,
    InProgress = 1,
    Complete = 2
  }
}

namespace Raldalio.Core.StaffReviews
{
  /// <summary>
  /// What state a staff performance piece is in.
  /// </summary>
  public static class StaffReviewStages
  {
    /// <summary>
    /// Stages are kept as these lowercase strings, so changing one stops it matching values already
    /// saved.
    /// </summary>
    public const string Draft = "draft";
    public const string Senior = "senior";
    public const string Returned = "returned";
    public const string Approved = "approved";
    public const string Signed = "signed";
    /// <summary>
    /// Same text as Senior, so a stored "senior" matches both constants.
    /// </summary>
    public const string SeniorStageKey = "senior"; // The reviewer's own stage
    public const string StaffStageKey = "staff"; // The worker being rated
  }
  /// <summary>
  /// Which kind of period a staff member is on.
  /// </summary>
  public enum StaffPeriodTerm
  {
    Probation = 0,
    TrialPeriod = 1,
    Short = TrialPeriod,
  }
}

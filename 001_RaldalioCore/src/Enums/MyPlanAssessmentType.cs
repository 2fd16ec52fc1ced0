namespace Raldalio.Core.Enums;

/// <summary>
/// The type of an NDCA assessment. The forms are equivalent; the type drives the assessment's own framing.
/// </summary>
public enum MyPlanAssessmentType
{
    /// <summary>
    /// Comprehensive is zero, so it is the type when none is set.
    /// </summary>
    Comprehensive = 0,
    Checkpoint = 1,
    AnnualReflection = 2,
    AnnualChecklistForSupport = 3,
    InPersonSupportPlanReview = 4,
    Uncategorised = 5,
    /// <summary>An ongoing review between comprehensive assessments: a checkpoint.</summary>
    Ongoing = Checkpoint,
    Review = AnnualReflection,
    ComprehensiveAssessment = Comprehensive,
    Annual = AnnualReflection,
    YearSummary = AnnualReflection,
}

using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;

namespace EvtaRel.UI.Profile.Assessment;

/// <summary>
/// What the review surface holds while there is no connection — a copy of the
/// server's assessment, the fingerprint it was based on, and when it was held.
/// </summary>
public sealed record AssessmentLocalCopy(
    PlanAssessmentDto Assessment,
    string BaseFingerprint,
    DateTime HeldAtUtc)
{
    /// <summary>
    /// The content hash of the assessment.
    /// </summary>
    public static string Fingerprint(PlanAssessmentDto assessment) => AssessmentContentToken.Hash(assessment);
}

/*
 * Declares three assessment classes, all empty, so none carries data.
 */
namespace Raldalio.Application.DTOs.Assessments;

public sealed class AssessmentComplianceDto
{
}

public sealed class AssessmentResultDto
{
}

public sealed class SubmitAssessmentRequest
{
}

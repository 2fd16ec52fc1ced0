using Raldalio.Application.DTOs.Assessments;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Assessment scoring, result retrieval, and compliance/expiry tracking.
/// </summary>
public interface IAssessmentService
{
    /// <summary>
    /// Score an assessment submission.
    /// </summary>
    Task<AssessmentResultDto> ScoreAssessmentAsync(int assessmentId, int userId, SubmitAssessmentRequest request);

    /// <summary>Load a persisted assessment response and its details.</summary>
    Task<AssessmentResultDto> GetAssessmentResultAsync(int responseId);

    /// <summary>Compliance dashboard: list of user's assessments and their status.</summary>
    Task<List<AssessmentComplianceDto>> GetUserComplianceAsync(int userId);

    /// <summary>Compliance dashboard across all users (optionally filtered by role or team).</summary>
    Task<List<AssessmentComplianceDto>> GetTeamComplianceAsync(int? roleId = null, int? teamId = null);

    /// <summary>Calculate the expiry date of a completed assessment.</summary>
    Task<DateTime?> CalculateExpiryDateAsync(int assessmentId, int roleId, DateTime completionDate);

    /// <summary>Check if a user can take an assessment, and if not, why.</summary>
    Task<(bool canRetake, string reason)> CanUserTakeAssessmentAsync(int assessmentId, int userId);

    /// <summary>Get the next attempt number for a user taking an assessment.</summary>
    Task<int> GetNextAttemptNumberAsync(int assessmentId, int userId);

    /// <summary>Get assessments expiring soon, optionally for one user.</summary>
    Task<List<AssessmentComplianceDto>> GetExpiringAssessmentsAsync(int? userId = null);

    /// <summary>Get expired assessments, optionally for one user.</summary>
    Task<List<AssessmentComplianceDto>> GetExpiredAssessmentsAsync(int? userId = null);
}

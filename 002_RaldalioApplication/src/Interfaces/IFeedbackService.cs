using Raldalio.Application.DTOs.Feedback;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Feedback reports move from Draft to Submitted. Only the owner may edit or delete a draft, and a
/// manager's review stays open after submission, so the checks on edit, delete and review differ by
/// status and role.
/// </summary>
public interface IFeedbackService
{
    /// <summary>
    /// Gets a specific feedback report by ID with all sections
    /// </summary>
    Task<FeedbackDetailDto?> GetFeedbackByIdAsync(int feedbackId);

    /// <summary>
    /// Gets all feedback reports (managers only), ordered by most recent
    /// </summary>
    Task<List<FeedbackListDto>> GetAllFeedbackAsync();

    /// <summary>
    /// Gets feedback reports created by a specific user (carers view own reports)
    /// </summary>
    Task<List<FeedbackListDto>> GetMyFeedbackAsync(int userId);

    /// <summary>
    /// Creates a new feedback report in draft status. Returns the FeedbackReportID, or
    /// throws <see cref="ValraNix.Core.ValidationException"/> (422) when a required field is missing.
    /// Tenant-scoped: Title is required only where the tenant setting says so.
    /// </summary>
    Task<int> CreateFeedbackAsync(CreateFeedbackRequest request, int userId, int? clientId);

    /// <summary>
    /// Updates an existing feedback report (draft status, owner only)
    /// </summary>
    Task<bool> UpdateFeedbackAsync(int feedbackId, UpdateFeedbackRequest request, int userId);

    /// <summary>
    /// Changes status from Draft to Submitted, locking the report (managers can still review)
    /// </summary>
    Task<bool> SubmitFeedbackAsync(int feedbackId, int userId);

    /// <summary>
    /// Manager adds or updates their review (Managers and Coordinators only)
    /// </summary>
    Task<bool> ReviewFeedbackAsync(int feedbackId, ReviewFeedbackRequest request, int managerId);

    /// <summary>
    /// Deletes a feedback report (draft status only, owner only)
    /// </summary>
    Task<bool> DeleteFeedbackAsync(int feedbackId, int userId);

    /// <summary>
    /// Checks whether a feedback report can be edited by the given user
    /// (draft + owner, or a manager who may still add a review)
    /// </summary>
    Task<bool> CanUserEditFeedbackAsync(int feedbackId, int userId);
}

using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Staff review handling service interface
/// Defines all operations for managing staff review statements with review/approval workflow
/// </summary>
public interface IStaffReviewService
{
    /// <summary>
    /// Get a single staff review by ID with full details
    /// Returns null if not found
    /// </summary>
    Task<StaffReviewDetailDto> GetStaffReviewByIdAsync(int reviewId);

    /// <summary>
    /// Get all staff reviews
    /// Filterable by review type
    /// </summary>
    Task<List<StaffReviewListDto>> GetAllStaffReviewsAsync(
        StaffReviewType? reviewType = null,
        FormState? formState = null);

    /// <summary>
    /// Get staff reviews awaiting current user's review
    /// </summary>
    Task<List<StaffReviewListDto>> GetMyStaffReviewsAsync(int currentUserId);

    /// <summary>
    /// Get staff reviews for a specific user (as reviewee)
    /// </summary>
    Task<List<StaffReviewListDto>> GetStaffReviewsForUserAsync(int userId);

    /// <summary>
    /// Create a new staff review
    /// Returns new staff review ID
    /// </summary>
    Task<int> CreateStaffReviewAsync(CreateStaffReviewRequest request, Guid createdByUserAccountId);

    /// <summary>
    /// Update an existing staff review
    /// </summary>
    Task<bool> UpdateStaffReviewAsync(int reviewId, UpdateStaffReviewRequest request, Guid modifiedByUserAccountId);

    /// <summary>
    /// Submit staff review for review
    /// </summary>
    Task<bool> SubmitStaffReviewAsync(int reviewId, SubmitStaffReviewRequest request, Guid submittedByUserAccountId);

    /// <summary>
    /// Review/approve staff review
    /// </summary>
    Task<bool> ReviewStaffReviewAsync(int reviewId, ReviewStaffReviewRequest request, Guid reviewedByUserAccountId, int reviewedByUserId);

    /// <summary>
    /// Delete staff review
    /// </summary>
    Task<bool> DeleteStaffReviewAsync(int reviewId, Guid deletedByUserAccountId);

    /// <summary>
    /// Check if user can edit staff review
    /// </summary>
    Task<bool> CanUserEditStaffReviewAsync(int reviewId, int userId);
}

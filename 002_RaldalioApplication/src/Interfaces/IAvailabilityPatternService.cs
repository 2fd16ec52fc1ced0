using Raldalio.Application.DTOs.AvailabilityPatterns;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service for managing availability patterns, exceptions, and requests
/// Follows the Requests table pattern: Users request changes → Managers approve → EmployeeAvailabilityPatterns updated
/// </summary>
public interface IAvailabilityPatternService
{
    #region Availability Pattern Queries

    /// <summary>
    /// Get a specific availability pattern by ID
    /// </summary>
    Task<AvailabilityPatternDetailDto?> GetPatternByIdAsync(int patternId);

    /// <summary>
    /// Get all active patterns for a specific user
    /// </summary>
    Task<List<AvailabilityPatternListDto>> GetPatternsForUserAsync(int userId, bool activeOnly = true);

    /// <summary>
    /// Get patterns that affect availability on a specific date and time
    /// </summary>
    Task<List<AvailabilityPatternDetailDto>> GetPatternsForDateTimeAsync(int userId, DateTime dateTime);

    #endregion

    #region Conflict Checking

    /// <summary>
    /// Check for conflicts with a proposed time range
    /// </summary>
    Task<List<AvailabilityConflictDto>> CheckConflictsAsync(int userId, DateTime startTime, DateTime endTime);

    /// <summary>
    /// Check conflicts for multiple users at once
    /// </summary>
    Task<Dictionary<int, List<AvailabilityConflictDto>>> CheckConflictsForMultipleUsersAsync(
        int[] userIds, DateTime startTime, DateTime endTime);

    #endregion

    #region Exception Queries

    /// <summary>
    /// Get all exceptions for a specific availability pattern
    /// </summary>
    Task<List<AvailabilityPatternExceptionDto>> GetExceptionsForPatternAsync(int patternId);

    /// <summary>
    /// Get a specific exception by ID
    /// </summary>
    Task<AvailabilityPatternExceptionDto?> GetExceptionByIdAsync(int exceptionId);

    #endregion

    #region Request Queries

    /// <summary>
    /// Get a specific request by ID with full details
    /// </summary>
    Task<AvailabilityPatternRequestDetailDto?> GetRequestByIdAsync(int requestId);

    /// <summary>
    /// Get all requests (for managers to review)
    /// </summary>
    Task<List<AvailabilityPatternRequestListDto>> GetAllRequestsAsync(FormState? formState = null, AvailabilityRequestType? requestType = null, int[]? teamIds = null);

    /// <summary>
    /// Get requests created by the current user
    /// </summary>
    Task<List<AvailabilityPatternRequestListDto>> GetMyRequestsAsync(int currentUserId);

    /// <summary>
    /// Get requests awaiting approval
    /// </summary>
    Task<List<AvailabilityPatternRequestListDto>> GetPendingRequestsAsync();

    #endregion

    #region Pattern Request Operations

    /// <summary>
    /// Create a request to add a new availability pattern
    /// </summary>
    Task<int> CreatePatternRequestAsync(CreateAvailabilityPatternRequestDto request, Guid createdByUserAccountId, int createdByUserId);

    /// <summary>
    /// Create a request to modify an existing pattern
    /// </summary>
    Task<int> CreateModifyPatternRequestAsync(UpdateAvailabilityPatternRequestDto request, int userId, Guid createdByUserAccountId, int createdByUserId);

    /// <summary>
    /// Create a request to delete a pattern
    /// </summary>
    Task<int> CreateDeletePatternRequestAsync(DeleteAvailabilityPatternRequestDto request, int userId, Guid createdByUserAccountId, int createdByUserId);

    /// <summary>
    /// Approve a request and apply changes to EmployeeAvailabilityPatterns
    /// </summary>
    Task<bool> ApproveRequestAsync(ApproveAvailabilityPatternRequestDto request, Guid approvedByUserAccountId, int approvedByUserId);

    /// <summary>
    /// Delete a request
    /// </summary>
    Task<bool> DeleteRequestAsync(int requestId, Guid deletedByUserAccountId);

    #endregion

    #region Exception Operations

    /// <summary>
    /// Create an exception for a pattern (allows conflict at specific date/time)
    /// </summary>
    Task<int> CreateExceptionAsync(CreateAvailabilityPatternExceptionDto request, Guid createdByUserAccountId);

    /// <summary>
    /// Delete an exception
    /// </summary>
    Task<bool> DeleteExceptionAsync(int exceptionId, Guid deletedByUserAccountId);

    #endregion

    #region Pattern Management

    /// <summary>
    /// Deactivate a pattern (set IsActive = false)
    /// </summary>
    Task<bool> DeactivatePatternAsync(int patternId, Guid modifiedByUserAccountId);

    /// <summary>
    /// Reactivate a pattern (set IsActive = true)
    /// </summary>
    Task<bool> ReactivatePatternAsync(int patternId, Guid modifiedByUserAccountId);

    /// <summary>
    /// Validate that a pattern doesn't have logical date conflicts
    /// (e.g., EndDate before StartDate, StartTime after EndTime)
    /// </summary>
    Task<bool> ValidatePatternDatesAsync(
        int userId,
        DateTime startDate,
        DateTime? endDate,
        TimeSpan startTime,
        TimeSpan endTime,
        int? excludePatternId = null);

    #endregion
}

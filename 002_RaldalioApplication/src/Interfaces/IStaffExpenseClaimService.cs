using Raldalio.Application.DTOs.StaffExpenseClaims;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Service for managing staff expense/travel claims and their review.
/// </summary>
public interface IStaffExpenseClaimService
{
    /// <summary>
    /// Get a claim by ID.
    /// </summary>
    Task<StaffExpenseClaimDetailDto> GetByIdAsync(int claimId);

    /// <summary>
    /// Get all claims within the caller's reach, optionally filtered by
    /// form state.
    /// </summary>
    /// <param name="teamIds">
    /// Claims whose staff member is on one of the named teams. Null/empty
    /// leaves the caller's own reach as it is.
    /// </param>
    Task<List<StaffExpenseClaimListDto>> GetAllAsync(FormState? formState = null,
        int[]? teamIds = null);

    /// <summary>
    /// Get the current user's own claims.
    /// </summary>
    Task<List<StaffExpenseClaimListDto>> GetMyClaimsAsync(int userId);

    /// <summary>
    /// Get claims awaiting a given leader's review. Pass pendingOnly: false
    /// for every claim in scope.
    /// </summary>
    Task<List<StaffExpenseClaimListDto>> GetPendingForLeaderAsync(int leaderUserId,
        bool pendingOnly = true);

    /// <summary>
    /// Create a claim.
    /// </summary>
    Task<int> CreateAsync(CreateStaffExpenseClaimRequest request, Guid createdByUserAccountId);

    /// <summary>
    /// Update a claim.
    /// </summary>
    Task<bool> UpdateAsync(int claimId, UpdateStaffExpenseClaimRequest request,
        Guid modifiedByUserAccountId);

    /// <summary>
    /// Submit a claim for review.
    /// </summary>
    Task<bool> SubmitAsync(int claimId, Guid submittedByUserAccountId);

    /// <summary>
    /// Approve or reject a claim in review.
    /// </summary>
    Task<bool> ReviewAsync(int claimId, ReviewStaffExpenseClaimRequest request,
        Guid reviewedByUserAccountId, int reviewedByUserId);

    /// <summary>
    /// Delete a claim.
    /// </summary>
    Task<bool> DeleteAsync(int claimId, Guid deletedByUserAccountId);
}

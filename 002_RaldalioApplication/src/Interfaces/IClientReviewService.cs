using Raldalio.Application.DTOs.ClientReviews;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Client review management: writing, submitting and reviewing client reviews.
/// </summary>
public interface IClientReviewService
{
    /// <summary>A client review by id.</summary>
    Task<ClientReviewDetailDto?> GetClientReviewByIdAsync(int reviewId);

    /// <summary>All client reviews, optionally filtered by state.</summary>
    Task<List<ClientReviewListDto>> GetAllClientReviewsAsync(FormState? formState = null);

    /// <summary>The current user's client reviews.</summary>
    Task<List<ClientReviewListDto>> GetMyClientReviewsAsync(int currentUserId);

    /// <summary>Every review a client has.</summary>
    Task<List<ClientReviewListDto>> GetClientReviewsForClientAsync(int clientId);

    /// <summary>Create a client review; returns its id.</summary>
    Task<int> CreateClientReviewAsync(CreateClientReviewRequest request, Guid createdByUserAccountId);

    /// <summary>Save a client review.</summary>
    Task<bool> UpdateClientReviewAsync(int reviewId, UpdateClientReviewRequest request, Guid modifiedByUserAccountId);

    /// <summary>Submit a client review.</summary>
    Task<bool> SubmitClientReviewAsync(int reviewId, Guid submittedByUserAccountId);

    /// <summary>Review a submitted client review.</summary>
    Task<bool> ReviewClientReviewAsync(int reviewId, ReviewClientReviewRequest request, Guid reviewedByUserAccountId, int reviewedByUserId);

    /// <summary>Delete a client review.</summary>
    Task<bool> DeleteClientReviewAsync(int reviewId, Guid deletedByUserAccountId);

    /// <summary>True where the user may edit the client review.</summary>
    Task<bool> CanUserEditClientReviewAsync(int reviewId, int userId);
}

using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.StaffReviews;
using Microsoft.AspNetCore.Http;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Staff-review scheduling and the review workflow.
/// </summary>
public interface IStaffReviewScheduleService
{
    /// <summary>The sheet behind a name — null when the person does not
    /// exist.</summary>
    Task<StaffReviewPersonDto?> GetPersonAsync(int userId);

    /// <summary>
    /// The staff reviews due, as the list screen shows them.
    /// </summary>
    Task<StaffReviewsDueDto> GetListAsync();

    /// <summary>
    /// The manager's to-do list rows.
    /// </summary>
    Task<List<ManagerToDoListRowDto>> ToDoListRowsAsync(
        bool generalManager = true);

    /// <summary>
    /// Open a review's page.
    /// </summary>
    /// <param name="reviewId">The workflow row.</param>
    Task<OpenStaffReviewResultDto?> OpenAsync(int reviewId);

    /// <summary>
    /// Everything the page needs to fill itself in.
    /// </summary>
    Task<StaffReviewWorkflowDto?> GetWorkflowAsync(int reviewId);

    /// <summary>Send the review on for review.</summary>
    Task<FormMoveResultDto?> SendForReviewAsync(int reviewId, SendStaffReviewRequest request);

    /// <summary>Take a sent review back.</summary>
    Task<FormMoveResultDto?> TakeBackAsync(int reviewId);

    /// <summary>Approve the review.</summary>
    Task<FormMoveResultDto?> ApproveAsync(int reviewId,
        ApproveStaffReviewRequest? request = null);

    /// <summary>Return the submitted review for a correction.</summary>
    Task<FormMoveResultDto?> ReturnAsync(int reviewId, ReturnStaffReviewRequest request);

    /// <summary>Record the review's meeting.</summary>
    Task<FormMoveResultDto?> SetMeetingAsync(int reviewId, StaffReviewMeetingRequest request);

    /// <summary>
    /// Record the review as signed.
    /// </summary>
    Task<FormMoveResultDto?> SignAsync(int reviewId, SignStaffReviewRequest request);

    /// <summary>
    /// Where the signed copy is to be filed.
    /// </summary>
    Task<(int? Id, string Key)> SignedCopyTargetAsync(int reviewId);

    /// <summary>
    /// Record the uploaded signed copy on the review.
    /// </summary>
    Task SetSignedCopyAsync(int reviewId, Guid documentId);

    /// <summary>
    /// Cancel or disregard a review, recording
    /// <see cref="RemoveStaffReviewRequest.Reason"/>.
    /// </summary>
    Task<FormMoveResultDto?> RemoveAsync(int reviewId, RemoveStaffReviewRequest request);

    /// <summary>
    /// Record a review done on paper.
    /// </summary>
    Task<FormMoveResultDto?> RecordOnPaperAsync(int reviewId, RecordStaffReviewOnPaperRequest request);

    /// <summary>
    /// Add a paper form's file to a review.
    /// </summary>
    Task<StaffReviewFileResultDto?> AddPaperFileAsync(int reviewId, IFormFile file);

    /// <summary>Remove a recorded paper file from a review.</summary>
    Task<FormMoveResultDto?> RemovePaperFileAsync(int reviewId, Guid documentId);
}

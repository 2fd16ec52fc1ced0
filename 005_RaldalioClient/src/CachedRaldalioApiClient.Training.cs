/*
 * The caching decorator's reads, for these areas, are forwarded unchanged: every member here hands
 * its arguments to the inner client and returns that client's task as is. No cache is read or
 * filled here, so each call reaches the inner client and callers see its results, nulls and faults
 * directly. The tasks are returned without await, so an exception the inner method throws before
 * it builds its task reaches the caller at the call itself, not when the task is awaited.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Application.DTOs.Notifications;
using Raldalio.Application.DTOs.Teams;
using Raldalio.Application.DTOs.Updates;
using Raldalio.Application.DTOs.Users;

namespace Raldalio.Client;

/// <summary>
/// Decorator that adds caching to the HTTP client.
///   Reference data: 1h TTL
///   Transactional:  5min TTL
///   Permissions:    30min TTL
/// Write methods always pass through to the inner client without caching.
/// </summary>
public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    #region Static Fields and Constants

    // Cache TTLs
    private static readonly TimeSpan ReferenceDataTTL = TimeSpan.FromHours(1);
    /// <summary>
    /// Five minutes, one twelfth of the reference-data hour above.
    /// </summary>
    private static readonly TimeSpan TransactionalDataTTL = TimeSpan.FromMinutes(5);
    /// <summary>
    /// Thirty minutes sits between the other two, at half the reference-data hour and six times the
    /// transactional window.
    /// </summary>
    private static readonly TimeSpan PermissionsTTL = TimeSpan.FromMinutes(30);

    #endregion Static Fields and Constants

    #region Interface Implementations - Cached Reads

    // Staff reviews - writes, pass through.
    public Task<FormMoveResultDto> ReturnStaffReviewAsync(int reviewId, string note) => _innerClient.ReturnStaffReviewAsync(reviewId, note);
    /// <summary>
    /// A null meetingOn is forwarded as null; this layer neither checks nor replaces it.
    /// </summary>
    public Task<FormMoveResultDto> SetStaffReviewMeetingAsync(int reviewId, DateTime? meetingOn) => _innerClient.SetStaffReviewMeetingAsync(reviewId, meetingOn);
    public Task<FormMoveResultDto> SignStaffReviewAsync(int reviewId, Raldalio.Application.DTOs.StaffReviews.SignStaffReviewRequest request) => _innerClient.SignStaffReviewAsync(reviewId, request);
    /// <summary>
    /// The same pdf array reference goes to the inner client, and no copy is made here.
    /// </summary>
    public Task<FormMoveResultDto> FileStaffReviewSignedCopyAsync(int reviewId, string fileName, byte[] pdf) => _innerClient.FileStaffReviewSignedCopyAsync(reviewId, fileName, pdf);
    public Task<FormMoveResultDto> RemoveStaffReviewAsync(int reviewId, Raldalio.Application.DTOs.StaffReviews.RemoveStaffReviewRequest request) => _innerClient.RemoveStaffReviewAsync(reviewId, request);
    public Task<FormMoveResultDto> RecordStaffReviewOnPaperAsync(int reviewId, Raldalio.Application.DTOs.StaffReviews.RecordStaffReviewOnPaperRequest request) => _innerClient.RecordStaffReviewOnPaperAsync(reviewId, request);
    /// <summary>
    /// A null contentType is passed on untouched, and so are fileName and bytes.
    /// </summary>
    public Task<Raldalio.Application.DTOs.StaffReviews.StaffReviewFileResultDto> AddStaffReviewFileAsync(int reviewId, string fileName, string? contentType, byte[] bytes) => _innerClient.AddStaffReviewFileAsync(reviewId, fileName, contentType, bytes);
    public Task<FormMoveResultDto> RemoveStaffReviewFileAsync(int reviewId, Guid documentId) => _innerClient.RemoveStaffReviewFileAsync(reviewId, documentId);

    // Surveys. Send, remind and close write, so they pass straight through.

    public Task<SurveyListDto> GetSurveysAsync() => _innerClient.GetSurveysAsync();
    /// <summary>
    /// Although this is a read, it is not cached, so every call fetches the current setup.
    /// </summary>
    public Task<SurveySendSetupDto> GetSurveySetupAsync() => _innerClient.GetSurveySetupAsync();
    public Task<SurveyWriteResultDto> SendSurveyAsync(SendSurveyRequest request) => _innerClient.SendSurveyAsync(request);
    /// <summary>
    /// Results for one send are fetched fresh on every call, keyed only by sendId.
    /// </summary>
    public Task<SurveyResultsDto> GetSurveyResultsAsync(int sendId) => _innerClient.GetSurveyResultsAsync(sendId);
    public Task<SurveyWriteResultDto> RemindSurveyAsync(int sendId) => _innerClient.RemindSurveyAsync(sendId);
    public Task<SurveyWriteResultDto> CloseSurveyAsync(int sendId) => _innerClient.CloseSurveyAsync(sendId);

    /// <summary>
    /// The caller's own invitations come straight from the inner client, so a Not now or an answer
    /// shows up on the next call.
    /// </summary>
    public Task<List<SurveyInviteDto>> GetMySurveysAsync() => _innerClient.GetMySurveysAsync();
    /// <summary>
    /// Not now is a write, so it passes through with the send id alone.
    /// </summary>
    public Task<SurveyWriteResultDto> SurveyNotNowAsync(int sendId) => _innerClient.SurveyNotNowAsync(sendId);
    public Task<SurveyWriteResultDto> AnswerSurveyAsync(int sendId, AnswerSurveyRequest request) => _innerClient.AnswerSurveyAsync(sendId, request);

    // The system teams. Writes pass through - saving a team changes access, so it is never cached.

    public Task<List<SystemTeamDto>> GetSystemTeamsAsync() => _innerClient.GetSystemTeamsAsync();
    /// <summary>
    /// The search text is forwarded as given, with no trimming, length or null check at this layer.
    /// </summary>
    public Task<List<SystemTeamPersonDto>> FindSystemTeamStaffAsync(string search) => _innerClient.FindSystemTeamStaffAsync(search);
    /// <summary>
    /// The userIds list reference is handed on as is, alongside the numeric role.
    /// </summary>
    public Task<SystemTeamDto> SaveSystemTeamMembersAsync(int role, List<int> userIds) => _innerClient.SaveSystemTeamMembersAsync(role, userIds);

    // The test-people picker. A pass-through.

    public Task<List<TestClientChoiceDto>> GetTestClientsAsync() => _innerClient.GetTestClientsAsync();

    // Training. Everything here passes through.

    public Task<Raldalio.Application.DTOs.Training.TrainingCentreDto?> GetTrainingCentreAsync() => _innerClient.GetTrainingCentreAsync();
    /// <summary>
    /// A null course from the inner client reaches the caller as null; nothing here turns it into
    /// an error.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingCourseDto?> GetTrainingCourseAsync(int courseId) => _innerClient.GetTrainingCourseAsync(courseId);
    /// <summary>
    /// Keyed by userId only, and fetched fresh each time.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingPersonCardDto?> GetTrainingPersonCardAsync(int userId) => _innerClient.GetTrainingPersonCardAsync(userId);

    /// <summary>
    /// Each training write returns the inner client's result object unchanged.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingWriteResultDto> RecordTrainingAsync(Raldalio.Application.DTOs.Training.RecordTrainingRequest request) => _innerClient.RecordTrainingAsync(request);
    /// <summary>
    /// Finish, correct, attach and delete all address a record by recordId and pass through alike.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingWriteResultDto> FinishTrainingAsync(int recordId, Raldalio.Application.DTOs.Training.FinishTrainingRequest request) => _innerClient.FinishTrainingAsync(recordId, request);
    public Task<Raldalio.Application.DTOs.Training.TrainingWriteResultDto> CorrectTrainingRecordAsync(int recordId, Raldalio.Application.DTOs.Training.CorrectTrainingRequest request) => _innerClient.CorrectTrainingRecordAsync(recordId, request);
    public Task<Raldalio.Application.DTOs.Training.TrainingWriteResultDto> AttachTrainingCertificateAsync(int recordId, Raldalio.Application.DTOs.Training.AttachTrainingCertificateRequest request) => _innerClient.AttachTrainingCertificateAsync(recordId, request);
    /// <summary>
    /// Deleting a record leaves no cached copy behind at this layer, since none is kept here.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingWriteResultDto> DeleteTrainingRecordAsync(int recordId) => _innerClient.DeleteTrainingRecordAsync(recordId);

    // The Trainings library. Writes pass through.

    public Task<Raldalio.Application.DTOs.Training.TrainingCoursesDto?> GetTrainingCoursesAsync() => _innerClient.GetTrainingCoursesAsync();

    /// <summary>
    /// Add and edit share one request type; edit differs only by the courseId it carries.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingWriteResultDto> AddTrainingCourseAsync(Raldalio.Application.DTOs.Training.SaveTrainingCourseRequest request) => _innerClient.AddTrainingCourseAsync(request);
    public Task<Raldalio.Application.DTOs.Training.TrainingWriteResultDto> EditTrainingCourseAsync(int courseId, Raldalio.Application.DTOs.Training.SaveTrainingCourseRequest request) => _innerClient.EditTrainingCourseAsync(courseId, request);
    /// <summary>
    /// Removing a course passes straight through, like every other write here.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingWriteResultDto> RemoveTrainingCourseAsync(int courseId) => _innerClient.RemoveTrainingCourseAsync(courseId);

    /// <summary>
    /// The tidy view is read uncached, so a save below is visible on the next read.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingTidyDto?> GetTrainingTidyAsync() => _innerClient.GetTrainingTidyAsync();
    /// <summary>
    /// Although it takes a request object, this is a read that returns a nullable result, and it is
    /// not cached either.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingCertificateReadDto?> ReadTrainingCertificateAsync(Raldalio.Application.DTOs.Training.ReadTrainingCertificateRequest request) => _innerClient.ReadTrainingCertificateAsync(request);

    /// <summary>
    /// Saves go straight to the inner client.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingWriteResultDto> SaveTrainingTidyAsync(Raldalio.Application.DTOs.Training.TrainingTidySaveRequest request) => _innerClient.SaveTrainingTidyAsync(request);
    /// <summary>
    /// Returns its own result type rather than the shared training write result.
    /// </summary>
    public Task<Raldalio.Application.DTOs.Training.TrainingTidyProviderResultDto> AddTrainingTidyProviderAsync(Raldalio.Application.DTOs.Training.TrainingTidyProviderRequest request) => _innerClient.AddTrainingTidyProviderAsync(request);

    // Web Push. Each one passes through to the server.

    public Task<WebPushKeyDto?> GetWebPushKeyAsync() => _innerClient.GetWebPushKeyAsync();
    /// <summary>
    /// The subscription request is forwarded as the same object.
    /// </summary>
    public Task<WebPushResultDto> SaveWebPushAsync(WebPushSubscriptionRequest subscription) => _innerClient.SaveWebPushAsync(subscription);
    /// <summary>
    /// The endpoint string is the key for both the check and the forget call.
    /// </summary>
    public Task<bool> CheckWebPushAsync(string endpoint) => _innerClient.CheckWebPushAsync(endpoint);
    /// <summary>
    /// A plain Task with no result, so the caller learns of success only by its completion or
    /// fault.
    /// </summary>
    public Task ForgetWebPushAsync(string endpoint) => _innerClient.ForgetWebPushAsync(endpoint);

    // What's New. Passes through.

    public Task<WhatsNewDto?> GetWhatsNewAsync(string? sheet) => _innerClient.GetWhatsNewAsync(sheet);
    /// <summary>
    /// Marking What's New as seen is a write with no result value, passed through like the rest.
    /// </summary>
    public Task MarkWhatsNewSeenAsync(WhatsNewSeenRequest request) => _innerClient.MarkWhatsNewSeenAsync(request);

    #endregion Interface Implementations - Cached Reads
}

/*
 * Declares the operations on one person's onboarding record and the lists and sections hung from
 * it, almost all keyed by that person's user id. One-to-one sections such as about-person, health
 * and life profile are written with a single update, while list sections get add, update and
 * delete. The review alerts are the exception: they are read for a whole site rather than for one
 * person.
 */
using Raldalio.Application.DTOs.Residential;

namespace Raldalio.Application.Interfaces;

public interface IOnboardingService
{
    // --- OnboardingRecord ---
    Task<OnboardingRecordDto> GetRecordAsync(int userId);
    /// <summary>
    /// The record is read and written as a whole by user id; nothing on this interface creates or
    /// deletes it.
    /// </summary>
    Task UpdateRecordAsync(int userId, UpdateOnboardingRecordRequest request);

    // --- OnboardingDocumentChecklistItem (per-row PUT only) ---
    Task UpdateDocumentChecklistItemAsync(int userId, int itemId, UpdateOnboardingDocumentChecklistItemRequest request);

    // --- OnboardingOutstandingItem ---
    Task<int> AddOutstandingItemAsync(int userId, AddOnboardingOutstandingItemRequest request);
    /// <summary>
    /// An edit takes the same request type as the add, so it carries the full set of fields the add
    /// does, addressed by both the user id and the row id.
    /// </summary>
    Task UpdateOutstandingItemAsync(int userId, int itemId, AddOnboardingOutstandingItemRequest request);
    Task DeleteOutstandingItemAsync(int userId, int itemId);

    // --- OnboardingKeyPerson ---
    Task<int> AddKeyPersonAsync(int userId, AddOnboardingKeyPersonRequest request);
    Task UpdateKeyPersonAsync(int userId, int keyPersonId, AddOnboardingKeyPersonRequest request);
    Task DeleteKeyPersonAsync(int userId, int keyPersonId);

    // --- OnboardingAboutPerson (1:1) ---
    Task UpdateAboutPersonAsync(int userId, UpdateOnboardingAboutPersonRequest request);

    // --- OnboardingHealth (1:1) ---
    Task UpdateHealthAsync(int userId, UpdateOnboardingHealthRequest request);

    // --- Health check list (OnboardingHealthCheckItem) ---
    Task<int> AddHealthCheckItemAsync(int userId, AddOnboardingHealthCheckItemRequest request);
    Task UpdateHealthCheckItemAsync(int userId, int itemId, AddOnboardingHealthCheckItemRequest request);
    /// <summary>
    /// As in every list section, the add returns an int while the update and delete return nothing.
    /// </summary>
    Task DeleteHealthCheckItemAsync(int userId, int itemId);

    // --- Risk & triggers (OnboardingRiskCard) ---
    Task<int> AddRiskCardAsync(int userId, AddOnboardingRiskCardRequest request);
    Task UpdateRiskCardAsync(int userId, int riskId, AddOnboardingRiskCardRequest request);
    Task DeleteRiskCardAsync(int userId, int riskId);

    // --- Life-sharing profile (1:1) ---
    Task UpdateLifeProfileAsync(int userId, UpdateOnboardingLifeProfileRequest request);

    // --- OnboardingRoutineScheduleItem ---
    Task<int> AddRoutineScheduleItemAsync(int userId, AddOnboardingRoutineScheduleItemRequest request);
    Task UpdateRoutineScheduleItemAsync(int userId, int itemId, AddOnboardingRoutineScheduleItemRequest request);
    Task DeleteRoutineScheduleItemAsync(int userId, int itemId);

    // --- OnboardingSelfCareItem ---
    Task UpdateSelfCareItemAsync(int userId, int itemId, UpdateOnboardingSelfCareItemRequest request);

    // --- Activities (OnboardingActivity) ---
    Task<int> AddActivityAsync(int userId, AddOnboardingActivityRequest request);
    Task UpdateActivityAsync(int userId, int activityId, AddOnboardingActivityRequest request);
    Task DeleteActivityAsync(int userId, int activityId);

    // --- Review list (OnboardingReview — list carrying the deadline fields) ---
    Task UpdateReviewOneWeekAsync(int userId, UpdateOnboardingReviewOneWeekRequest request);
    /// <summary>
    /// The review's deadline fields are written one at a time, each through its own request type:
    /// one week, one month, plan due and plan published.
    /// </summary>
    Task UpdateReviewOneMonthAsync(int userId, UpdateOnboardingReviewOneMonthRequest request);
    Task UpdateReviewPlanDueAsync(int userId, UpdateOnboardingReviewPlanDueRequest request);
    Task UpdateReviewPlanPublishedAsync(int userId, UpdateOnboardingReviewPlanPublishedRequest request);

    // --- OnboardingObservation ---
    Task<int> AddObservationAsync(int userId, AddOnboardingObservationRequest request);
    Task UpdateObservationAsync(int userId, int observationId, AddOnboardingObservationRequest request);
    Task DeleteObservationAsync(int userId, int observationId);

    // --- Review alerts (dashboard) ---
    Task<List<OnboardingReviewAlertDto>> GetReviewAlertsAsync(int siteId, int warningDays);

    // --- Health professionals (the filing filled in) ---
    Task<List<HealthProfessionalDto>> GetHealthProfessionalsAsync(int userId);
    /// <summary>
    /// One call writes a professional, taking both the user id and the professional's own id.
    /// </summary>
    Task<HealthProfessionalDto> SaveHealthProfessionalAsync(int userId, int id, SaveHealthProfessionalRequest request);
    /// <summary>
    /// Deletion is keyed by the professional's id alone, with no user id passed beside it.
    /// </summary>
    Task DeleteHealthProfessionalAsync(int id);
}

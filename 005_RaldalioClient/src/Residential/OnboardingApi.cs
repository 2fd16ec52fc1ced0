/*
 * Wraps the onboarding routes as extension methods on IRaldalioApiClient. Each method builds a
 * relative path and passes SendJsonAsync an HTTP verb, a body or null, and a message worded for
 * that action. Most sections are lists: POST to the collection yields an int, while PUT and DELETE
 * address one item by an id appended to the same path. Single-part sections such as the record,
 * health, life profile and each review stage are a PUT with no id. The class holds no state, so
 * calls can be made in any order.
 */
using Raldalio.Application.DTOs.Residential;

namespace Raldalio.Client.Residential;

/// <summary>
/// Everything the person's About me page does: the record, the people around them, the health
/// notes, the cards, the routine, the activities, the reviews and the observations.
/// </summary>
public static class OnboardingApi
{
    /// <summary>
    /// The relative prefix for every route in this class, the site-level review alerts included, so
    /// a change here moves all of them at once.
    /// </summary>
    private const string Base = "api/onboarding";

    /// <summary>
    /// The root for one person, e.g. userId 42 gives api/onboarding/user/42. Every call except the
    /// review alerts builds on it.
    /// </summary>
    private static string User(int userId) => $"{Base}/user/{userId}";

    // The record ----------------------------------------------------------------------------

    public static Task<OnboardingRecordDto> GetOnboardingRecordAsync(this IRaldalioApiClient api, int userId) =>
        api.SendJsonAsync<OnboardingRecordDto>(HttpMethod.Get, User(userId), null, "The onboarding record did not load");

    /// <summary>
    /// The record is saved under /record, while the load above reads the user root itself; both
    /// take the same userId.
    /// </summary>
    public static Task SaveOnboardingRecordAsync(
        this IRaldalioApiClient api, int userId, UpdateOnboardingRecordRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/record", request, "The onboarding record could not be saved");

    /// <summary>
    /// The item id goes in the path and the request carries the new state. Documents have only this
    /// update here, with no add or delete.
    /// </summary>
    public static Task SetOnboardingDocumentAsync(
        this IRaldalioApiClient api, int userId, int itemId, UpdateOnboardingDocumentChecklistItemRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/documents/{itemId}", request,
            "The document could not be saved");

    /// <summary>
    /// POST to the collection, read back as an int through the typed SendJsonAsync. The save and
    /// delete below address one item by id under this same collection path.
    /// </summary>
    public static Task<int> AddOnboardingOutstandingItemAsync(
        this IRaldalioApiClient api, int userId, AddOnboardingOutstandingItemRequest request) =>
        api.SendJsonAsync<int>(HttpMethod.Post, $"{User(userId)}/outstanding-items", request,
            "The item could not be added");

    /// <summary>
    /// This reuses the add request type, so a field added to that type reaches both the create and
    /// the update.
    /// </summary>
    public static Task SaveOnboardingOutstandingItemAsync(
        this IRaldalioApiClient api, int userId, int itemId, AddOnboardingOutstandingItemRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/outstanding-items/{itemId}", request,
            "The item could not be saved");

    /// <summary>
    /// Deletes send a null body and the ids alone pick the item, e.g. userId 42 and itemId 7 give
    /// api/onboarding/user/42/outstanding-items/7.
    /// </summary>
    public static Task DeleteOnboardingOutstandingItemAsync(this IRaldalioApiClient api, int userId, int itemId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{User(userId)}/outstanding-items/{itemId}", null,
            "The item could not be removed");

    // The people ----------------------------------------------------------------------------

    public static Task<int> AddOnboardingKeyPersonAsync(
        this IRaldalioApiClient api, int userId, AddOnboardingKeyPersonRequest request) =>
        api.SendJsonAsync<int>(HttpMethod.Post, $"{User(userId)}/key-people", request,
            "The person could not be added");

    /// <summary>
    /// The same path as the add with the key person's id appended, sent as a PUT carrying the whole
    /// add request.
    /// </summary>
    public static Task SaveOnboardingKeyPersonAsync(
        this IRaldalioApiClient api, int userId, int keyPersonId, AddOnboardingKeyPersonRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/key-people/{keyPersonId}", request,
            "The person could not be saved");

    /// <summary>
    /// No body is sent; the key person's id in the path is all the route needs.
    /// </summary>
    public static Task DeleteOnboardingKeyPersonAsync(this IRaldalioApiClient api, int userId, int keyPersonId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{User(userId)}/key-people/{keyPersonId}", null,
            "The person could not be removed");

    // About the person ----------------------------------------------------------------------

    public static Task SaveOnboardingAboutPersonAsync(
        this IRaldalioApiClient api, int userId, UpdateOnboardingAboutPersonRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/about", request, "About the person could not be saved");

    /// <summary>
    /// Health is one section saved without an id, while its checks below form a list with their own
    /// add, save and delete.
    /// </summary>
    public static Task SaveOnboardingHealthAsync(
        this IRaldalioApiClient api, int userId, UpdateOnboardingHealthRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/health", request,
            "The health information could not be saved");

    /// <summary>
    /// The checks live under health-checks, a sibling of the health path and not nested beneath it.
    /// </summary>
    public static Task<int> AddOnboardingHealthCheckAsync(
        this IRaldalioApiClient api, int userId, AddOnboardingHealthCheckItemRequest request) =>
        api.SendJsonAsync<int>(HttpMethod.Post, $"{User(userId)}/health-checks", request,
            "The health check could not be added");

    /// <summary>
    /// The item id is appended to health-checks, and the request type is the same one the add uses.
    /// </summary>
    public static Task SaveOnboardingHealthCheckAsync(
        this IRaldalioApiClient api, int userId, int itemId, AddOnboardingHealthCheckItemRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/health-checks/{itemId}", request,
            "The health check could not be saved");

    /// <summary>
    /// No body is sent; the item id picks the check to remove.
    /// </summary>
    public static Task DeleteOnboardingHealthCheckAsync(this IRaldalioApiClient api, int userId, int itemId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{User(userId)}/health-checks/{itemId}", null,
            "The health check could not be removed");

    /// <summary>
    /// The path segment is risks, though the request type speaks of a card.
    /// </summary>
    public static Task<int> AddOnboardingRiskAsync(
        this IRaldalioApiClient api, int userId, AddOnboardingRiskCardRequest request) =>
        api.SendJsonAsync<int>(HttpMethod.Post, $"{User(userId)}/risks", request, "The risk could not be added");

    /// <summary>
    /// This PUTs the add request to risks/{riskId}.
    /// </summary>
    public static Task SaveOnboardingRiskAsync(
        this IRaldalioApiClient api, int userId, int riskId, AddOnboardingRiskCardRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/risks/{riskId}", request, "The risk could not be saved");

    /// <summary>
    /// No body is sent; the risk id in the path picks the card.
    /// </summary>
    public static Task DeleteOnboardingRiskAsync(this IRaldalioApiClient api, int userId, int riskId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{User(userId)}/risks/{riskId}", null, "The risk could not be removed");

    /// <summary>
    /// The route is life-profile, while the message passed with it calls the section Current life.
    /// </summary>
    public static Task SaveOnboardingLifeProfileAsync(
        this IRaldalioApiClient api, int userId, UpdateOnboardingLifeProfileRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/life-profile", request, "Current life could not be saved");

    /// <summary>
    /// Routine items are posted to routine-schedule.
    /// </summary>
    public static Task<int> AddOnboardingRoutineAsync(
        this IRaldalioApiClient api, int userId, AddOnboardingRoutineScheduleItemRequest request) =>
        api.SendJsonAsync<int>(HttpMethod.Post, $"{User(userId)}/routine-schedule", request,
            "The routine could not be added");

    /// <summary>
    /// The item id is appended to routine-schedule, and the add request type is reused.
    /// </summary>
    public static Task SaveOnboardingRoutineAsync(
        this IRaldalioApiClient api, int userId, int itemId, AddOnboardingRoutineScheduleItemRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/routine-schedule/{itemId}", request,
            "The routine could not be saved");

    /// <summary>
    /// No body is sent; the item id picks the routine.
    /// </summary>
    public static Task DeleteOnboardingRoutineAsync(this IRaldalioApiClient api, int userId, int itemId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{User(userId)}/routine-schedule/{itemId}", null,
            "The routine could not be removed");

    /// <summary>
    /// Self-care has only this update by id, with no add or delete route in this class, so callers
    /// must already hold the item ids.
    /// </summary>
    public static Task SaveOnboardingSelfCareAsync(
        this IRaldalioApiClient api, int userId, int itemId, UpdateOnboardingSelfCareItemRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/self-care/{itemId}", request,
            "The self-care area could not be saved");

    /// <summary>
    /// Activities are posted to the activities collection and give back an int.
    /// </summary>
    public static Task<int> AddOnboardingActivityAsync(
        this IRaldalioApiClient api, int userId, AddOnboardingActivityRequest request) =>
        api.SendJsonAsync<int>(HttpMethod.Post, $"{User(userId)}/activities", request,
            "The activity could not be added");

    /// <summary>
    /// The activity id is appended to the path, and the add request type is reused.
    /// </summary>
    public static Task SaveOnboardingActivityAsync(
        this IRaldalioApiClient api, int userId, int activityId, AddOnboardingActivityRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/activities/{activityId}", request,
            "The activity could not be saved");

    /// <summary>
    /// No body is sent; the activity id picks the activity.
    /// </summary>
    public static Task DeleteOnboardingActivityAsync(this IRaldalioApiClient api, int userId, int activityId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{User(userId)}/activities/{activityId}", null,
            "The activity could not be removed");

    // The reviews ---------------------------------------------------------------------------

    public static Task SaveOnboardingReviewOneWeekAsync(
        this IRaldalioApiClient api, int userId, UpdateOnboardingReviewOneWeekRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/reviews/one-week", request,
            "The one-week review could not be saved");

    /// <summary>
    /// Each review stage has its own PUT under reviews/ and its own request type, and none of them
    /// takes an id.
    /// </summary>
    public static Task SaveOnboardingReviewOneMonthAsync(
        this IRaldalioApiClient api, int userId, UpdateOnboardingReviewOneMonthRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/reviews/one-month", request,
            "The one-month review could not be saved");

    /// <summary>
    /// The plan-due stage, whose message names it My Plan due.
    /// </summary>
    public static Task SaveOnboardingPlanDueAsync(
        this IRaldalioApiClient api, int userId, UpdateOnboardingReviewPlanDueRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/reviews/plan-due", request,
            "My Plan due could not be saved");

    /// <summary>
    /// The plan-published stage, whose message names it My Plan published.
    /// </summary>
    public static Task SaveOnboardingPlanPublishedAsync(
        this IRaldalioApiClient api, int userId, UpdateOnboardingReviewPlanPublishedRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/reviews/plan-published", request,
            "My Plan published could not be saved");

    /// <summary>
    /// Observations are posted to the observations collection and give back an int.
    /// </summary>
    public static Task<int> AddOnboardingObservationAsync(
        this IRaldalioApiClient api, int userId, AddOnboardingObservationRequest request) =>
        api.SendJsonAsync<int>(HttpMethod.Post, $"{User(userId)}/observations", request,
            "The observation could not be added");

    /// <summary>
    /// The observation id is appended to the path, and the add request type is reused.
    /// </summary>
    public static Task SaveOnboardingObservationAsync(
        this IRaldalioApiClient api, int userId, int observationId, AddOnboardingObservationRequest request) =>
        api.SendJsonAsync(HttpMethod.Put, $"{User(userId)}/observations/{observationId}", request,
            "The observation could not be saved");

    /// <summary>
    /// No body is sent; the observation id picks the entry.
    /// </summary>
    public static Task DeleteOnboardingObservationAsync(
        this IRaldalioApiClient api, int userId, int observationId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{User(userId)}/observations/{observationId}", null,
            "The observation could not be removed");

    /// <summary>
    /// This call is keyed by site rather than by user and is the only one with a query string. When
    /// warningDays is left out it is 14, e.g. siteId 3 gives
    /// api/onboarding/site/3/review-alerts?warningDays=14. The value is not checked here, so zero
    /// or a negative number is sent as it is.
    /// </summary>
    public static Task<List<OnboardingReviewAlertDto>> GetOnboardingReviewAlertsAsync(
        this IRaldalioApiClient api, int siteId, int warningDays = 14) =>
        api.SendJsonAsync<List<OnboardingReviewAlertDto>>(HttpMethod.Get,
            $"{Base}/site/{siteId}/review-alerts?warningDays={warningDays}", null,
            "The onboarding reviews did not load");
}

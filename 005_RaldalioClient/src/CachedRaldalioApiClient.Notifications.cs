/*
 * Implements the client interface by forwarding almost every call straight to _innerClient. The
 * only additions are a shared-read helper and one cache invalidation. Each forwarding member hands
 * back the inner task unchanged, so results, faults and cancellation reach the caller just as the
 * inner client produces them, and nothing read here is stored. Shared and RunSharedAsync work as a
 * pair over _inFlight: Shared registers one pending task per key and starts RunSharedAsync, which
 * fills that task from the read and then removes the key. SetPersonAdministratorAsync is the one
 * write that touches _cache, and it drops permission entries only after the inner write has
 * finished.
 */
using System.Collections.Concurrent;
using Raldalio.Core.Interfaces;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Application.DTOs.Management;
using Raldalio.Application.DTOs.Notifications;
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.TenantSettings;
using Raldalio.Application.DTOs.Updates;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Medications;

namespace Raldalio.Client;

public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    // Management reporting passes straight through to the API
    public Task<SpeedMonthReading> GetSpeedMonthsAsync(int months = 24, string? app = null) => _innerClient.GetSpeedMonthsAsync(months, app);
    /// <summary>
    /// Optional defaults such as days = 7 are bound at the call site from the type the caller
    /// declares. A caller holding this object as IRaldalioApiClient therefore gets whatever
    /// defaults the interface declares, not the ones written here, so keep the two in step when
    /// changing either.
    /// </summary>
    public Task<SlowQueryReading> GetSlowQueriesAsync(int days = 7) => _innerClient.GetSlowQueriesAsync(days);
    public Task<StallQueue> GetStallsAsync() => _innerClient.GetStallsAsync();
    public Task<StallRecord?> GetStallAsync(long id) => _innerClient.GetStallAsync(id);
    public Task<bool> MarkStallReviewedAsync(long id) => _innerClient.MarkStallReviewedAsync(id);
    public Task<WritesReading> GetWritesReadingAsync() => _innerClient.GetWritesReadingAsync();
    /// <summary>
    /// A null sources list is passed on as null, and this wrapper neither fills it nor checks it.
    /// The limit of 100 applies only when the caller leaves it out.
    /// </summary>
    public Task<FaultIssueQueue> GetFaultIssuesAsync(int days = 30, IReadOnlyList<string>? sources = null, int limit = 100) => _innerClient.GetFaultIssuesAsync(days, sources, limit);
    /// <summary>
    /// afterId may be null and is forwarded as is; whatever null means is decided by the inner
    /// client.
    /// </summary>
    public Task<FaultWatch> WatchFaultsAsync(int? afterId) => _innerClient.WatchFaultsAsync(afterId);
    public Task<int> ReviewFaultIssueAsync(FaultIssueReview review) => _innerClient.ReviewFaultIssueAsync(review);
    public Task<int> ReviewAllFaultsAsync(FaultReviewAll review) => _innerClient.ReviewAllFaultsAsync(review);
    public Task<int> DeleteReviewedFaultsAsync(FaultDeleteReviewed request) => _innerClient.DeleteReviewedFaultsAsync(request);
    public Task<int> SetFaultIssueFixAsync(FaultIssueFix fix) => _innerClient.SetFaultIssueFixAsync(fix);
    public Task<CrashReportDto?> FindCrashReportByReferenceAsync(string reference) => _innerClient.FindCrashReportByReferenceAsync(reference);
    public Task<CrashReportDto?> GetCrashReportAsync(int id) => _innerClient.GetCrashReportAsync(id);
    public Task<bool> MarkCrashReportReviewedAsync(int id) => _innerClient.MarkCrashReportReviewedAsync(id);
    /// <summary>
    /// Each call goes to the inner client afresh because nothing in this class holds the queue. A
    /// queue read after MarkPlatformCrashReportReviewedAsync therefore has no local copy that could
    /// go stale.
    /// </summary>
    public Task<PlatformCrashQueue> GetPlatformCrashQueueAsync(bool unreviewedOnly = false, int perTenantLimit = 200) => _innerClient.GetPlatformCrashQueueAsync(unreviewedOnly, perTenantLimit);
    /// <summary>
    /// These members are not async, so a synchronous throw inside an inner method reaches the
    /// caller directly rather than inside the returned task.
    /// </summary>
    public Task ReportSuppressedCountAsync(string? reference, int suppressedCount) => _innerClient.ReportSuppressedCountAsync(reference, suppressedCount);
    public Task<bool> AddCrashPersonNoteAsync(string reference, string note) => _innerClient.AddCrashPersonNoteAsync(reference, note);
    public Task<bool> MarkPlatformCrashReportReviewedAsync(Guid tenantId, int id) => _innerClient.MarkPlatformCrashReportReviewedAsync(tenantId, id);
    public Task SubmitCrashReportAsync(SubmitCrashReportRequest request) => _innerClient.SubmitCrashReportAsync(request);

    // Notifications
    public Task<List<NotificationDto>> GetNotificationsAsync(bool unreadOnly = false, int limit = 20, int offset = 0)
        => _innerClient.GetNotificationsAsync(unreadOnly, limit, offset);
    /// <summary>
    /// The unread count is fetched on every call rather than worked out locally, so after marking
    /// notifications read a caller must ask again to see the new count.
    /// </summary>
    public Task<int> GetUnreadNotificationCountAsync()
        => _innerClient.GetUnreadNotificationCountAsync();
    /// <summary>
    /// MarkNotificationAsReadAsync and MarkAllNotificationsAsReadAsync return a bool or an int from
    /// the inner client. The feed's MarkNotificationReadAsync and MarkAllNotificationsReadAsync,
    /// further down, return a plain Task. Each of these forwards to its own inner method.
    /// </summary>
    public Task<bool> MarkNotificationAsReadAsync(long notificationId)
        => _innerClient.MarkNotificationAsReadAsync(notificationId);
    public Task<int> MarkAllNotificationsAsReadAsync()
        => _innerClient.MarkAllNotificationsAsReadAsync();
    public Task<bool> DeleteNotificationAsync(long notificationId)
        => _innerClient.DeleteNotificationAsync(notificationId);
    /// <summary>
    /// Returns the long id the inner client gives the new notification, the same type that the mark
    /// and delete calls take.
    /// </summary>
    public Task<long> CreateTestNotificationAsync(CreateTestNotificationRequest request)
        => _innerClient.CreateTestNotificationAsync(request);

    // User preferences
    public Task<UserPreferencesDto> GetUserPreferencesAsync()
        => _innerClient.GetUserPreferencesAsync();

    /// <summary>
    /// The returned preferences are whatever the inner client reports after the update; nothing
    /// here merges them with the request.
    /// </summary>
    public Task<UserPreferencesDto> UpdateUserPreferencesAsync(UpdateUserPreferencesRequest request)
        => _innerClient.UpdateUserPreferencesAsync(request);

    public Task<IReadOnlyList<string>> GetUpNextPinsAsync()
        => _innerClient.GetUpNextPinsAsync();

    /// <summary>
    /// The pins list is forwarded unchanged, and the returned list is the inner client's answer,
    /// not an echo of pins. No copy is kept between Get and Set.
    /// </summary>
    public Task<IReadOnlyList<string>> SetUpNextPinsAsync(IReadOnlyList<string> pins)
        => _innerClient.SetUpNextPinsAsync(pins);

    // To-do list settings
    public Task<ToDoListSettingsDto> GetToDoListSettingsAsync()
        => _innerClient.GetToDoListSettingsAsync();

    public Task<ToDoListSettingsDto> SetToDoListSettingsAsync(ToDoListSettingsDto settings)
        => _innerClient.SetToDoListSettingsAsync(settings);

    // Remembered how each screen was last viewed
    public Task<IReadOnlyDictionary<string, string>> GetViewReadingsAsync()
        => _innerClient.GetViewReadingsAsync();

    /// <summary>
    /// Each key and value pair is sent in a call of its own, while GetViewReadingsAsync fetches the
    /// whole map back from the inner client on every call.
    /// </summary>
    public Task SetViewReadingAsync(string key, string value)
        => _innerClient.SetViewReadingAsync(key, value);

    // Notification feed
    public Task<NotificationFeedDto> GetNotificationFeedAsync()
        => _innerClient.GetNotificationFeedAsync();

    public Task MarkNotificationReadAsync(long id)
        => _innerClient.MarkNotificationReadAsync(id);
    public Task MarkAllNotificationsReadAsync()
        => _innerClient.MarkAllNotificationsReadAsync();
    public Task DeleteFeedNotificationAsync(long id)
        => _innerClient.DeleteFeedNotificationAsync(id);

    // Tenant settings
    public Task<TenantSettingsDto> GetTenantSettingsAsync()
        => _innerClient.GetTenantSettingsAsync();

    /// <summary>
    /// Settings are read and written through the inner client each time, so the next
    /// GetTenantSettingsAsync sees a change without any invalidation in this class.
    /// </summary>
    public Task<TenantSettingsDto> UpdateTenantSettingsAsync(UpdateTenantSettingsRequest request)
        => _innerClient.UpdateTenantSettingsAsync(request);

    // Organization statistics
    public Task<OrganizationStatsDto> GetOrganizationStatsAsync()
        => _innerClient.GetOrganizationStatsAsync();

    // Version check
    public Task<VersionInfoDto?> CheckVersionAsync(string currentVersion, int? tenantId = null)
        => _innerClient.CheckVersionAsync(currentVersion, tenantId);
    /// <summary>
    /// A null from CheckVersionAsync is passed on as null. GetMinimumVersionAsync returns the
    /// version as a string, so any comparison against currentVersion is done by the caller, not
    /// here.
    /// </summary>
    public Task<string> GetMinimumVersionAsync()
        => _innerClient.GetMinimumVersionAsync();

    // Release notes passthrough
    public Task<string?> GetReleaseNotesAsync(string version) => _innerClient.GetReleaseNotesAsync(version);

    /// <summary>
    /// Returns a plain Task, so the caller learns only whether the report completed or failed.
    /// </summary>
    public Task ReportInstallAsync(string version, string channel) => _innerClient.ReportInstallAsync(version, channel);

    // Agreements (SA)
    public Task<SaHubCountsDto> GetAgreementCountsAsync() => _innerClient.GetAgreementCountsAsync();
    public Task<List<SaTemplateListDto>> GetAgreementTemplatesAsync(bool archived = false) => _innerClient.GetAgreementTemplatesAsync(archived);
    /// <summary>
    /// versionId and previewClientId default to null and are forwarded as null when the caller
    /// leaves them out.
    /// </summary>
    public Task<SaTemplateDetailDto> GetAgreementTemplateAsync(int templateId, int? versionId = null, int? previewClientId = null) => _innerClient.GetAgreementTemplateAsync(templateId, versionId, previewClientId);
    public Task<int> CreateAgreementTemplateAsync(SaCreateTemplateRequest request) => _innerClient.CreateAgreementTemplateAsync(request);
    public Task<int> StartAgreementTemplateDraftAsync(int templateId) => _innerClient.StartAgreementTemplateDraftAsync(templateId);
    public Task PublishAgreementTemplateAsync(int templateId, SaPublishRequest request) => _innerClient.PublishAgreementTemplateAsync(templateId, request);
    public Task DiscardAgreementTemplateDraftAsync(int templateId) => _innerClient.DiscardAgreementTemplateDraftAsync(templateId);
    public Task SetAgreementTemplateArchivedAsync(int templateId, bool archived) => _innerClient.SetAgreementTemplateArchivedAsync(templateId, archived);
    public Task<int?> AddAgreementSectionAsync(int templateId, SaAddSectionRequest request) => _innerClient.AddAgreementSectionAsync(templateId, request);
    public Task RemoveAgreementSectionAsync(int templateId, int sectionId) => _innerClient.RemoveAgreementSectionAsync(templateId, sectionId);
    public Task ReorderAgreementSectionsAsync(int templateId, SaReorderRequest request) => _innerClient.ReorderAgreementSectionsAsync(templateId, request);
    public Task SetAgreementSectionHeadingAsync(int templateId, int sectionId, SaSectionHeadingRequest request) => _innerClient.SetAgreementSectionHeadingAsync(templateId, sectionId, request);
    public Task SetAgreementSectionPrintAsync(int templateId, int sectionId, SaSectionPrintRequest request) => _innerClient.SetAgreementSectionPrintAsync(templateId, sectionId, request);
    public Task SetAgreementSectionPrintsOnAsync(int templateId, int sectionId, SaSectionPrintsOnRequest request) => _innerClient.SetAgreementSectionPrintsOnAsync(templateId, sectionId, request);
    public Task<int> CopyAgreementTemplateAsync(int templateId, SaCopyTemplateRequest request) => _innerClient.CopyAgreementTemplateAsync(templateId, request);
    public Task SetAgreementTemplateDetailsAsync(int templateId, SaTemplateDetailsRequest request) => _innerClient.SetAgreementTemplateDetailsAsync(templateId, request);
    public Task<List<SaClauseListDto>> GetAgreementClausesAsync(bool archived = false) => _innerClient.GetAgreementClausesAsync(archived);
    public Task<SaClauseDetailDto> GetAgreementClauseAsync(int clauseId, int? previewClientId = null) => _innerClient.GetAgreementClauseAsync(clauseId, previewClientId);
    public Task<int> CreateAgreementClauseAsync(SaClauseSaveRequest request) => _innerClient.CreateAgreementClauseAsync(request);
    public Task SaveAgreementClauseAsync(int clauseId, SaClauseSaveRequest request) => _innerClient.SaveAgreementClauseAsync(clauseId, request);
    public Task SetAgreementClauseArchivedAsync(int clauseId, bool archived) => _innerClient.SetAgreementClauseArchivedAsync(clauseId, archived);
    public Task<List<SaPlaceholderDto>> GetAgreementPlaceholdersAsync(int? previewClientId = null) => _innerClient.GetAgreementPlaceholdersAsync(previewClientId);
    public Task<List<SaSubmissionRowDto>> GetAgreementSubmissionsAsync(bool unsentOnly = false) => _innerClient.GetAgreementSubmissionsAsync(unsentOnly);
    public Task<SaSubmissionDetailDto> GetAgreementSubmissionAsync(int documentId) => _innerClient.GetAgreementSubmissionAsync(documentId);
    public Task<SaSendResultDto> SendAgreementToNascAsync(int documentId, SaSendRequest request) => _innerClient.SendAgreementToNascAsync(documentId, request);
    public Task ReopenAgreementSubmissionAsync(int documentId) => _innerClient.ReopenAgreementSubmissionAsync(documentId);
    public Task<SaMailWordingDto> GetAgreementMailWordingAsync() => _innerClient.GetAgreementMailWordingAsync();
    public Task<SaMailWordingDto> SaveAgreementMailWordingAsync(SaMailWordingRequest request) => _innerClient.SaveAgreementMailWordingAsync(request);
    public Task<SaClauseAssistResult> SuggestClauseWordingAsync(SaClauseAssistRequest request) => _innerClient.SuggestClauseWordingAsync(request);
    public Task<SaClauseNameResult> SuggestClauseNameAsync(SaClauseNameRequest request) => _innerClient.SuggestClauseNameAsync(request);
    // Calls asking the same question at the same moment share one answer —
    // screens that load together make one trip instead of many.
    /// <summary>
    /// Runs read() at most once at a time per key, and hands everyone who
    /// asks while it's already running the same answer.
    /// </summary>
    /// <remarks>
    /// TaskCompletionSource's long name — RunContinuationsAsynchronously —
    /// just means the people waiting get woken on a thread pool thread
    /// rather than inline on whichever thread finished the work, which
    /// would otherwise be a real reentrancy trap.
    /// </remarks>
    private Task<T> Shared<T>(string key, Func<Task<T>> read)
    {
        // Loops until this call either joins a running read or registers its own. Each pass looks
        // _inFlight up again, because another caller may add or remove the key between the lookup
        // and the add.
        while (true)
        {
            // The stored task is cast back to Task<T>, so a key must always be used with the same
            // T. A different T under the same key would throw InvalidCastException here.
            if (_inFlight.TryGetValue(key, out var running)) return (Task<T>)running;
            // A fresh completion source is made on each pass. One that loses the add is dropped
            // before anyone has been handed its task, so no caller is left waiting on it.
            var mine = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            if (_inFlight.TryAdd(key, mine.Task))  // losing the race just retries cleanly
            {
                // The task returned by RunSharedAsync is discarded, because RunSharedAsync routes
                // every outcome of read into mine. Callers see the result only through mine.Task.
                _ = RunSharedAsync(key, read, mine);
                // Example: two screens call Shared with key "x" at the same moment. The first adds
                // its task and starts the read, the second finds that task at the lookup, and when
                // the read returns 5 both awaits yield 5. A third call made after the key is
                // removed starts a new read.
                return mine.Task;
            }
        }
    }

    /// <summary>
    /// Completes mine exactly once with what the read produced: a value, a cancellation carrying
    /// the original token, or the exception. Every caller sharing the task sees the same result or
    /// fault. The key is removed only after mine is set, so a caller arriving in that gap gets the
    /// finished answer; after removal nothing is kept and the next call reads afresh.
    /// </summary>
    private async Task RunSharedAsync<T>(string key, Func<Task<T>> read, TaskCompletionSource<T> mine)
    {
        // read() is called inside the try, so a read that throws before returning a task is caught
        // into mine just like one that faults later. If read finishes synchronously, mine is set
        // and the key removed before Shared returns, and that caller receives an already completed
        // task.
        try { mine.SetResult(await read()); }
        catch (OperationCanceledException oce) { mine.SetCanceled(oce.CancellationToken); }
        catch (Exception ex) { mine.SetException(ex); }
        finally { _inFlight.TryRemove(key, out _); }
    }

    /// <summary>
    /// Not cached here, so this returns the inner client's current answer, even straight after
    /// SetPersonAdministratorAsync.
    /// </summary>
    public Task<PersonAdministratorDto?> GetPersonAdministratorAsync(int userId)
        => _innerClient.GetPersonAdministratorAsync(userId);

    /// <summary>
    /// Writes first, then invalidates. If the inner call throws, the await rethrows before the
    /// cache is touched, so cached permissions are dropped only after a successful change.
    /// </summary>
    public async Task SetPersonAdministratorAsync(int userId, bool isAdministrator)
    {
        await _innerClient.SetPersonAdministratorAsync(userId, isAdministrator);
        // The removal does not use userId, so it clears whatever the AllPermissions pattern
        // matches, not just this person's entries.
        _cache.RemoveByPattern(CacheKeys.Patterns.AllPermissions);
    }

    // Invoice-route roster check
    public Task<List<AgencyDto>> GetInvoiceAgenciesAsync() => _innerClient.GetInvoiceAgenciesAsync();
    /// <summary>
    /// exceptClaimId defaults to null. The from and to range is forwarded as given, with no check
    /// here that from comes before to.
    /// </summary>
    public Task<AgencyRosterDto?> GetAgencyRosterAsync(int agencyId, int clientId, DateTime from, DateTime to, int? exceptClaimId = null) => _innerClient.GetAgencyRosterAsync(agencyId, clientId, from, to, exceptClaimId);
    public Task<AgencyRosterCheckDto> GetAgencyRosterCheckAsync(int claimId) => _innerClient.GetAgencyRosterCheckAsync(claimId);
    public Task<SaveAgencyRosterCheckResultDto> SaveAgencyRosterCheckAsync(int claimId, SaveAgencyRosterCheckRequest check) => _innerClient.SaveAgencyRosterCheckAsync(claimId, check);
    public Task DeleteAgencyRosterCheckAsync(int claimId) => _innerClient.DeleteAgencyRosterCheckAsync(claimId);

    // Agency login administration — passed straight through, as the others are
    public Task<AgencyLoginDto?> GetAgencyLoginAsync(int agencyId) => _innerClient.GetAgencyLoginAsync(agencyId);
    /// <summary>
    /// Switching a login on and issuing a new password both return AgencyLoginGivenDto straight
    /// from the inner client; this wrapper keeps no copy of what it returns.
    /// </summary>
    public Task<AgencyLoginGivenDto> SwitchAgencyLoginOnAsync(int agencyId) => _innerClient.SwitchAgencyLoginOnAsync(agencyId);
    public Task<bool> SwitchAgencyLoginOffAsync(int agencyId) => _innerClient.SwitchAgencyLoginOffAsync(agencyId);
    public Task<AgencyLoginGivenDto> NewAgencyLoginPasswordAsync(int agencyId) => _innerClient.NewAgencyLoginPasswordAsync(agencyId);
    public Task<bool> SetAgencyLoginSitesAsync(int agencyId, SetAgencySitesRequest request) => _innerClient.SetAgencyLoginSitesAsync(agencyId, request);
    public Task<AgencySittingDto> GetAgencySittingAsync() => _innerClient.GetAgencySittingAsync();
    /// <summary>
    /// Each sitting call returns the AgencySittingDto the inner client reports. Nothing here holds
    /// the sitting between calls, so the latest reply is the only state a caller has.
    /// </summary>
    public Task<AgencySittingDto> SayWhoIsSigningInAsync(AgencySignInRequest request) => _innerClient.SayWhoIsSigningInAsync(request);
    public Task<AgencySittingDto> ChooseAgencySiteAsync(int siteId) => _innerClient.ChooseAgencySiteAsync(siteId);
    public Task<bool> EndAgencySittingAsync() => _innerClient.EndAgencySittingAsync();

    // Template preview choices
    public Task<List<SaPreviewChoiceDto>> GetAgreementPreviewChoicesAsync(int templateId, string? search = null)
        => _innerClient.GetAgreementPreviewChoicesAsync(templateId, search);

    // Appointment centre — passed straight through
    public Task<ApptActsDto> GetVisitActsAsync(string key) => _innerClient.GetVisitActsAsync(key);
    /// <summary>
    /// Each overload forwards to the matching inner overload. The one-argument form does not supply
    /// a null asClientId itself, so any difference between the two forms lies with the inner
    /// client.
    /// </summary>
    public Task<ApptActsDto> GetVisitActsAsync(string key, int? asClientId) => _innerClient.GetVisitActsAsync(key, asClientId);
    /// <summary>
    /// Fetches acts for many keys in one forwarded call and returns them keyed by string, instead
    /// of calling GetVisitActsAsync once per key.
    /// </summary>
    public Task<Dictionary<string, ApptActsDto>> GetVisitActsManyAsync(IReadOnlyList<string> keys, int? asClientId)
        => _innerClient.GetVisitActsManyAsync(keys, asClientId);
    public Task<ApptAttendanceResultDto> RecordAttendanceAsync(ApptAttendanceRequest request) => _innerClient.RecordAttendanceAsync(request);
    public Task<ApptAttendanceResultDto> RecordAttendanceEntryAsync(ApptAttendanceEntryRequest request) => _innerClient.RecordAttendanceEntryAsync(request);

    public Task<ApptAttendanceAskDto> GetAttendanceAskAsync(string key) => _innerClient.GetAttendanceAskAsync(key);

    /// <summary>
    /// from and to are forwarded unchanged, with no range check or caching here.
    /// </summary>
    public Task<ApptMyAttendanceDto> GetMyAttendanceAsync(DateTime from, DateTime to) => _innerClient.GetMyAttendanceAsync(from, to);
    /// <summary>
    /// A null on is forwarded as null, and the inner client decides which date it stands for.
    /// </summary>
    public Task<ApptAttendanceSettingsDto> GetAttendanceSettingsAsync(DateTime? on = null) => _innerClient.GetAttendanceSettingsAsync(on);
    public Task<ApptAttendanceSettingsResultDto> UpdateAttendanceSettingsAsync(ApptAttendanceSettingsRequest request) => _innerClient.UpdateAttendanceSettingsAsync(request);
    public Task<VisitMedicinesDto> GetVisitMedicinesAsync(int placeId, DateTime from, DateTime to) => _innerClient.GetVisitMedicinesAsync(placeId, from, to);
    public Task<ApptAvailabilityDto> GetRosterAvailabilityAsync(int personId) => _innerClient.GetRosterAvailabilityAsync(personId);
    public Task<ApptBlockResultDto> SaveWeeklyBlockAsync(ApptWeeklyBlockRequest request) => _innerClient.SaveWeeklyBlockAsync(request);
    /// <summary>
    /// Each Check call takes the same request type as its Save partner, so one request object can
    /// be sent to either.
    /// </summary>
    public Task<ApptBlockResultDto> CheckWeeklyBlockAsync(ApptWeeklyBlockRequest request) => _innerClient.CheckWeeklyBlockAsync(request);
    public Task<ApptBlockResultDto> SaveDayBlockAsync(ApptDayBlockRequest request) => _innerClient.SaveDayBlockAsync(request);
    public Task<ApptBlockResultDto> CheckDayBlockAsync(ApptDayBlockRequest request) => _innerClient.CheckDayBlockAsync(request);
    public Task<ApptBlockResultDto> SaveClientAwayAsync(ApptClientAwayRequest request) => _innerClient.SaveClientAwayAsync(request);
    public Task<ApptBlockResultDto> CheckClientAwayAsync(ApptClientAwayRequest request) => _innerClient.CheckClientAwayAsync(request);
    public Task<ApptBlockResultDto> StopBlockSeriesAsync(ApptStopBlockRequest request) => _innerClient.StopBlockSeriesAsync(request);

    public Task<ApptBlockResultDto> RemoveBlockAsync(ApptRemoveBlockRequest request) => _innerClient.RemoveBlockAsync(request);

    public Task<ApptAvailabilityAskResultDto> AskAvailabilityAsync(ApptAvailabilityAskRequest request) => _innerClient.AskAvailabilityAsync(request);
    /// <summary>
    /// Withdrawing and declining take only the ask's id, plus an optional note when declining, and
    /// return the inner client's result for that ask.
    /// </summary>
    public Task<ApptAvailabilityAskResultDto> WithdrawAvailabilityAskAsync(int id) => _innerClient.WithdrawAvailabilityAskAsync(id);
    public Task<ApptAvailabilityAskResultDto> DeclineAvailabilityAskAsync(int id, string? note) => _innerClient.DeclineAvailabilityAskAsync(id, note);

    public Task<ApptBookResultDto> BookAppointmentAsync(ApptBookRequest request) => _innerClient.BookAppointmentAsync(request);
    public Task<ApptBookCheckDto> CheckAppointmentBookingAsync(ApptBookCheckRequest request) => _innerClient.CheckAppointmentBookingAsync(request);
    /// <summary>
    /// copy defaults to false and is forwarded as given.
    /// </summary>
    public Task<ApptBookDraftDto> GetAppointmentDraftAsync(string key, bool copy = false) => _innerClient.GetAppointmentDraftAsync(key, copy);
    public Task<ApptBookChoicesDto> GetAppointmentChoicesAsync(DateTime date) => _innerClient.GetAppointmentChoicesAsync(date);
    public Task<ApptBookResultDto> ChangeVisitWorkerAsync(ApptChangeWorkerRequest request) => _innerClient.ChangeVisitWorkerAsync(request);
    public Task<ApptBookResultDto> StaffCannotComeAsync(ApptCannotComeRequest request) => _innerClient.StaffCannotComeAsync(request);
    public Task<ApptBookPlaceResultDto> BookPlaceFromAddressAsync(ApptBookPlaceRequest request) => _innerClient.BookPlaceFromAddressAsync(request);
    public Task<ApptBookChoicesDto> GetVisitPlaceChoicesAsync(string key) => _innerClient.GetVisitPlaceChoicesAsync(key);
    public Task<ApptWriteResultDto> ChangeVisitPlaceAsync(ApptChangePlaceRequest request) => _innerClient.ChangeVisitPlaceAsync(request);

    // Late cancellation settings (passed through, as the server is the truth)
    public Task<ApptCancellationSettingsDto> GetCancellationSettingsAsync(DateTime? on = null) => _innerClient.GetCancellationSettingsAsync(on);
    /// <summary>
    /// The result comes straight from the inner client, and nothing here stores the settings, so
    /// GetCancellationSettingsAsync reads them afresh.
    /// </summary>
    public Task<ApptCancellationSettingsResultDto> UpdateCancellationSettingsAsync(ApptCancellationSettingsRequest request) => _innerClient.UpdateCancellationSettingsAsync(request);

    // A car to bring along — passed straight through, like the centre's other reads
    public Task<ApptFreeCarsDto> GetFreePoolCarsAsync(string key, bool allDay = false, int extraMinutes = 15) => _innerClient.GetFreePoolCarsAsync(key, allDay, extraMinutes);
}

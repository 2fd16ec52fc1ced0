using System.Collections.Concurrent;
using Microsoft.Extensions.Caching.Memory;
using Raldalio.Application.DTOs.Screens;
using Raldalio.Core.Rail;
using Raldalio.Application.DTOs.Access;
using Raldalio.Application.DTOs.Admin;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.Pharmacies;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Property;
using Raldalio.Application.DTOs.Search;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Application.DTOs.StaffReviews;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Forms;
namespace Raldalio.Client;

public partial class CachedRaldalioApiClient : IRaldalioApiClient
{
    /// <inheritdoc />
    public Task<PharmacyAppResultDto> VerifyPharmacyRequestAsync(int requestId, PharmacyCodeRequest request)
        => _innerClient.VerifyPharmacyRequestAsync(requestId, request);

    /// <inheritdoc />
    public Task<PharmacyAppResultDto> SignInPharmacyPersonAsync(PharmacyPersonSignIn request)
        => _innerClient.SignInPharmacyPersonAsync(request);

    /// <inheritdoc />
    public Task<PharmacySittingDto> ConfirmPharmacyPersonAsync(PharmacyPersonCode request)
        => _innerClient.ConfirmPharmacyPersonAsync(request);

    /// <inheritdoc />
    public Task<PharmacyAppResultDto> AskPharmacyPasswordResetAsync(PharmacyPasswordResetAsk request)
        => _innerClient.AskPharmacyPasswordResetAsync(request);

    /// <inheritdoc />
    public Task<PharmacyAppResultDto> ConfirmPharmacyPasswordResetAsync(PharmacyPasswordResetConfirm request)
        => _innerClient.ConfirmPharmacyPasswordResetAsync(request);

    /// <inheritdoc />
    public Task EndPharmacySittingAsync()
        => _innerClient.EndPharmacySittingAsync();

    /// <inheritdoc />
    public Task<List<PharmacyClientRowDto>> GetPharmacyClientsAsync()
        => _innerClient.GetPharmacyClientsAsync();

    /// <inheritdoc />
    public Task<PharmacyClientPageDto> GetPharmacyClientAsync(int clientId)
        => _innerClient.GetPharmacyClientAsync(clientId);

    /// <inheritdoc />
    public Task<List<ChartLabelDto>> GetPharmacyLabelsAsync()
        => _innerClient.GetPharmacyLabelsAsync();

    /// <inheritdoc />
    public Task<PharmacyMedicineResultDto> AddPharmacyMedicineAsync(int clientId, AddMedicineRequest request)
        => _innerClient.AddPharmacyMedicineAsync(clientId, request);

    /// <inheritdoc />
    public Task<PharmacyMedicineResultDto> AddPharmacyPrescriptionAsync(int clientId, AddPrescriptionRequest request)
        => _innerClient.AddPharmacyPrescriptionAsync(clientId, request);

    /// <inheritdoc />
    public Task<PharmacyMedicineResultDto> ReviewPharmacyMedicineAsync(int clientId, int entryId, ReviewMedicineRequest request)
        => _innerClient.ReviewPharmacyMedicineAsync(clientId, entryId, request);

    /// <inheritdoc />
    public Task<PharmacyMedicineResultDto> EditPharmacyMedicineAsync(int clientId, int entryId, EditMedicineRequest request)
        => _innerClient.EditPharmacyMedicineAsync(clientId, entryId, request);

    /// <inheritdoc />
    public Task<PharmacyMedicineResultDto> CheckPharmacyPrescriptionAsync(int clientId, int prescriptionId, CheckPrescriptionRequest request)
        => _innerClient.CheckPharmacyPrescriptionAsync(clientId, prescriptionId, request);

    /// <inheritdoc />
    public Task<PharmacyPrescriptionEditDto> GetPharmacyPrescriptionAsync(int clientId, int prescriptionId)
        => _innerClient.GetPharmacyPrescriptionAsync(clientId, prescriptionId);

    /// <inheritdoc />
    public Task<PharmacyMedicineResultDto> EditPharmacyPrescriptionAsync(int clientId, int prescriptionId, AddPrescriptionRequest request)
        => _innerClient.EditPharmacyPrescriptionAsync(clientId, prescriptionId, request);

    /// <inheritdoc />
    public Task<PharmacyMedicineResultDto> EndPharmacyPrescriptionAsync(int clientId, int prescriptionId, EndPrescriptionRequest request)
        => _innerClient.EndPharmacyPrescriptionAsync(clientId, prescriptionId, request);

    /// <inheritdoc />
    public Task<PhonePushTokenResultDto> SetPhonePushTokenAsync(string token)
        => _innerClient.SetPhonePushTokenAsync(token);

    /// <inheritdoc />
    public Task ForgetPhonePushTokenAsync()
        => _innerClient.ForgetPhonePushTokenAsync();

    /// <inheritdoc />
    public Task<ClientJournalPageDto> GetClientJournalsAsync(int clientId, ClientJournalQuery? query = null)
        => _innerClient.GetClientJournalsAsync(clientId, query);

    /// <inheritdoc />
    public Task<List<CaseloadFeedItemDto>> GetNotesWrittenByAsync(int authorId, int take = 50)
        => _innerClient.GetNotesWrittenByAsync(authorId, take);

    /// <inheritdoc />
    public Task<CaseloadFeedDto> GetCaseloadFeedAsync(CaseloadFeedScope scope, int? clientId = null)
        => _innerClient.GetCaseloadFeedAsync(scope, clientId);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneSetupCodeResponse>> TakePhoneSetupCodeAsync(string code, CancellationToken cancellationToken = default)
        => _innerClient.TakePhoneSetupCodeAsync(code, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneSetupCodeResponse>> CarryOverOldPhoneAsync(int oldUserId, string oldDeviceId, CancellationToken cancellationToken = default)
        => _innerClient.CarryOverOldPhoneAsync(oldUserId, oldDeviceId, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneChallengeResponse>> GetPhoneChallengeForSetUpAsync(Guid phoneId, string setUpPass, CancellationToken cancellationToken = default)
        => _innerClient.GetPhoneChallengeForSetUpAsync(phoneId, setUpPass, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneEnrolResponse>> EnrolPhoneWithPassAsync(Guid phoneId, PhoneSignedBody body, string setUpPass, CancellationToken cancellationToken = default)
        => _innerClient.EnrolPhoneWithPassAsync(phoneId, body, setUpPass, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneSetupCodeIssuedDto> MakePhoneSetupCodeAsync(int userId)
        => _innerClient.MakePhoneSetupCodeAsync(userId);

    /// <inheritdoc />
    public Task<PhoneSetupCodeStatusDto> GetPhoneSetupCodeAsync(int userId)
        => _innerClient.GetPhoneSetupCodeAsync(userId);

    /// <inheritdoc />
    public Task CancelPhoneSetupCodeAsync(int userId)
        => _innerClient.CancelPhoneSetupCodeAsync(userId);

    /// <inheritdoc />
    public Task<PhoneSetupCodeSentDto> SendPhoneSetupCodeAsync(int userId, string code, string channel)
        => _innerClient.SendPhoneSetupCodeAsync(userId, code, channel);

    /// <inheritdoc />
    public Task<MyPhoneSetupDto> GetMyPhoneSetupAsync()
        => _innerClient.GetMyPhoneSetupAsync();

    /// <inheritdoc />
    public Task<PhoneSetupCodeIssuedDto> MakeMyPhoneSetupCodeAsync()
        => _innerClient.MakeMyPhoneSetupCodeAsync();

    /// <inheritdoc />
    public Task<PhoneSetupCodeSentDto> SendMyPhoneSetupCodeAsync(string code, string channel)
        => _innerClient.SendMyPhoneSetupCodeAsync(code, channel);

    /// <inheritdoc />
    public Task CancelMyPhoneSetupCodeAsync()
        => _innerClient.CancelMyPhoneSetupCodeAsync();

    /// <inheritdoc />
    public Task<PhoneSetupSettingsDto> GetPhoneSetupSettingsAsync()
        => _innerClient.GetPhoneSetupSettingsAsync();

    /// <inheritdoc />
    public Task<PhoneSetupSettingsDto> SavePhoneSetupSettingsAsync(UpdatePhoneSetupSettingsRequest request)
        => _innerClient.SavePhoneSetupSettingsAsync(request);

    /// <inheritdoc />
    public Task<SelectTenantResponse> SelectTenantOnPhoneAsync(Guid userAccountId, SelectTenantRequest request)
        => _innerClient.SelectTenantOnPhoneAsync(userAccountId, request);

    /// <inheritdoc />
    public Task<SelectTenantResponse> SwitchTenantOnPhoneAsync(SelectTenantRequest request)
        => _innerClient.SwitchTenantOnPhoneAsync(request);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneChallengeResponse>> GetPhoneChallengeAsync(Guid phoneId, CancellationToken cancellationToken = default)
        => _innerClient.GetPhoneChallengeAsync(phoneId, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneEnrolResponse>> EnrolPhoneAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.EnrolPhoneAsync(phoneId, body, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneSignInResponse>> SignInWithPhonePinAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.SignInWithPhonePinAsync(phoneId, body, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneSignInResponse>> SignInWithPhoneBiometricAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.SignInWithPhoneBiometricAsync(phoneId, body, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneBiometricRegisteredResponse>> RegisterPhoneBiometricAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.RegisterPhoneBiometricAsync(phoneId, body, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneBiometricRemovedResponse>> RemovePhoneBiometricAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.RemovePhoneBiometricAsync(phoneId, body, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhonePinChangedResponse>> ChangePhonePinAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.ChangePhonePinAsync(phoneId, body, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneRemovedResponse>> RemoveThisPhoneAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.RemoveThisPhoneAsync(phoneId, body, cancellationToken);

    /// <inheritdoc />
    public Task<PhoneCall<PhoneOfflineGrant>> ArmPhoneOfflineAsync(Guid phoneId, PhoneSignedBody body, CancellationToken cancellationToken = default)
        => _innerClient.ArmPhoneOfflineAsync(phoneId, body, cancellationToken);

    /// <inheritdoc />
    public Task<List<AccessPhoneDto>> GetAccessPhonesAsync(int userId)
        => _innerClient.GetAccessPhonesAsync(userId);

    /// <inheritdoc />
    public Task<AccessPhoneDto> RemoveAccessPhoneAsync(int userId, Guid phoneId)
        => _innerClient.RemoveAccessPhoneAsync(userId, phoneId);

    /// <inheritdoc />
    public Task<AccessPhoneDto> SetAccessPhoneWorkPhoneAsync(int userId, Guid phoneId, bool workPhone)
        => _innerClient.SetAccessPhoneWorkPhoneAsync(userId, phoneId, workPhone);

    /// <inheritdoc />
    public Task<PlanRoutineEditDto> GetPlanRoutineAsync(int clientId, int routineId)
        => _innerClient.GetPlanRoutineAsync(clientId, routineId);

    /// <inheritdoc />
    public Task UpdatePlanRoutineAsync(int clientId, int routineId, UpdatePlanRoutineRequest request)
        => _innerClient.UpdatePlanRoutineAsync(clientId, routineId, request);

    /// <inheritdoc />
    public Task DeletePlanRoutineAsync(int clientId, int routineId, DeletePlanRoutineRequest request)
        => _innerClient.DeletePlanRoutineAsync(clientId, routineId, request);

    /// <inheritdoc />
    public Task<int> CreatePlanRoutineAsync(int clientId, CreatePlanRoutineRequest request)
        => _innerClient.CreatePlanRoutineAsync(clientId, request);

    /// <inheritdoc />
    public Task<List<PolicyReadRowDto>> GetPoliciesAsync(string? search = null)
        => _innerClient.GetPoliciesAsync(search);

    /// <inheritdoc />
    public Task<PolicyReadDto> GetPolicyAsync(int documentId)
        => _innerClient.GetPolicyAsync(documentId);

    /// <inheritdoc />
    public Task<GovFileContentDto> GetPolicyResourceFileAsync(int documentId)
        => _innerClient.GetPolicyResourceFileAsync(documentId);

    /// <inheritdoc />
    public Task<PropertyCentreDto> GetPropertyCentreAsync()
        => _innerClient.GetPropertyCentreAsync();

    /// <inheritdoc />
    public Task<PropertyItemDetailDto> GetPropertyItemAsync(int id)
        => _innerClient.GetPropertyItemAsync(id);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> IssuePropertyAsync(IssuePropertyRequest request)
        => _innerClient.IssuePropertyAsync(request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> ReturnPropertyAsync(ReturnPropertyRequest request)
        => _innerClient.ReturnPropertyAsync(request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> ReturnAllPropertyAsync(ReturnAllPropertyRequest request)
        => _innerClient.ReturnAllPropertyAsync(request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> AddPropertyItemAsync(AddPropertyItemRequest request)
        => _innerClient.AddPropertyItemAsync(request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> EditPropertyItemAsync(int id, EditPropertyItemRequest request)
        => _innerClient.EditPropertyItemAsync(id, request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> EditPropertyKindAsync(int kindId, EditPropertyKindRequest request)
        => _innerClient.EditPropertyKindAsync(kindId, request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> SetPropertyStatusAsync(int id, PropertyStatusRequest request)
        => _innerClient.SetPropertyStatusAsync(id, request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> AddPropertyNoteAsync(int id, AddPropertyNoteRequest request)
        => _innerClient.AddPropertyNoteAsync(id, request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> RecordVehicleServiceAsync(int id, RecordServiceRequest request)
        => _innerClient.RecordVehicleServiceAsync(id, request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> RecordOdometerAsync(int id, RecordOdometerRequest request)
        => _innerClient.RecordOdometerAsync(id, request);

    /// <inheritdoc />
    public Task<List<PropertyBookingDto>> GetPropertyBookingsAsync(DateTime from, DateTime to)
        => _innerClient.GetPropertyBookingsAsync(from, to);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> BookCarAsync(BookCarRequest request)
        => _innerClient.BookCarAsync(request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> ChangeCarBookingAsync(int bookingId, BookCarRequest request)
        => _innerClient.ChangeCarBookingAsync(bookingId, request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> PickUpCarAsync(int bookingId, BookingTripRequest request)
        => _innerClient.PickUpCarAsync(bookingId, request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> BringBackCarAsync(int bookingId, BookingTripRequest request)
        => _innerClient.BringBackCarAsync(bookingId, request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> CancelCarBookingAsync(int bookingId, bool andLater = false)
        => _innerClient.CancelCarBookingAsync(bookingId, andLater);

    /// <inheritdoc />
    public Task<PropertyPersonCardDto> GetPropertyPersonCardAsync(int userId)
        => _innerClient.GetPropertyPersonCardAsync(userId);

    /// <inheritdoc />
    public Task<List<PropertyOfficeDto>> GetPropertyOfficesAsync()
        => _innerClient.GetPropertyOfficesAsync();

    /// <inheritdoc />
    public Task<PropertySettingsDto> GetPropertySettingsAsync()
        => _innerClient.GetPropertySettingsAsync();

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> SetPropertyOfficeAsync(int placeId, bool isOffice)
        => _innerClient.SetPropertyOfficeAsync(placeId, isOffice);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> AddPropertyOfficeAsync(AddOfficeRequest request)
        => _innerClient.AddPropertyOfficeAsync(request);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> RemovePropertyPlaceAsync(int placeId)
        => _innerClient.RemovePropertyPlaceAsync(placeId);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> AddPropertyRepairerAsync(string name)
        => _innerClient.AddPropertyRepairerAsync(name);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> SetPropertyRepairerActiveAsync(int repairerId, bool active)
        => _innerClient.SetPropertyRepairerActiveAsync(repairerId, active);

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> SaveVehicleServiceSettingsAsync(VehicleServiceSettingsDto request)
        => _innerClient.SaveVehicleServiceSettingsAsync(request);

    /// <inheritdoc />
    public Task<PropertyTidyDto> GetPropertyTidyAsync()
        => _innerClient.GetPropertyTidyAsync();

    /// <inheritdoc />
    public Task<PropertyWriteResultDto> SavePropertyTidyAsync(PropertyTidySaveRequest request)
        => _innerClient.SavePropertyTidyAsync(request);

    /// <inheritdoc />
    public Task<RailLayout> GetMyRailAsync()
        => _innerClient.GetMyRailAsync();

    /// <inheritdoc />
    public Task<RailLayout> SetMyRailAsync(RailLayout layout)
        => _innerClient.SetMyRailAsync(layout);

    /// <inheritdoc />
    public Task ResetMyRailAsync()
        => _innerClient.ResetMyRailAsync();

    /// <inheritdoc />
    public Task SetServiceLineRatesAsync(int serviceLineId, SetRatesRequest request)
        => _innerClient.SetServiceLineRatesAsync(serviceLineId, request);

    /// <inheritdoc />
    public Task DeleteAdminPercentageAsync(int serviceLineId, int entryId)
        => _innerClient.DeleteAdminPercentageAsync(serviceLineId, entryId);

    /// <inheritdoc />
    public Task<RateLimitsDto> GetRateLimitsAsync()
        => _innerClient.GetRateLimitsAsync();

    /// <inheritdoc />
    public Task<RateLimitValuesDto> GetRateLimitValuesAsync(int serviceTypeId, ServiceLimitType limitType)
        => _innerClient.GetRateLimitValuesAsync(serviceTypeId, limitType);

    /// <inheritdoc />
    public Task<RateLimitsDto> SaveRateLimitAsync(int serviceTypeId, ServiceLimitType limitType, SaveRateLimitRequest request)
        => _innerClient.SaveRateLimitAsync(serviceTypeId, limitType, request);

    /// <inheritdoc />
    public Task<RateLimitsDto> RemoveRateLimitAsync(int serviceTypeId, ServiceLimitType limitType)
        => _innerClient.RemoveRateLimitAsync(serviceTypeId, limitType);

    /// <inheritdoc />
    public Task<RosterPicksDto> GetRosterPicksAsync()
        => _innerClient.GetRosterPicksAsync();

    /// <inheritdoc />
    public Task<RosterPicksDto> SetRosterPicksAsync(RosterPicksDto picks)
        => _innerClient.SetRosterPicksAsync(picks);

    /// <inheritdoc />
    public Task<ScreenBundle> GetPeopleScreenAsync(PeopleScreenRequest request)
        => _innerClient.GetPeopleScreenAsync(request);

    /// <inheritdoc />
    public Task<ScreenBundle> GetProfileScreenAsync(int userId)
        => _innerClient.GetProfileScreenAsync(userId);

    /// <inheritdoc />
    public Task<ScreenBundle> GetOpeningScreenAsync(IReadOnlyCollection<string> parts)
        => _innerClient.GetOpeningScreenAsync(parts);

    /// <inheritdoc />
    public Task<GlobalSearchDto> SearchAsync(string term, int people = 6, CancellationToken cancellationToken = default)
        => _innerClient.SearchAsync(term, people, cancellationToken);

    /// <inheritdoc />
    public Task<ContentSearchDto> SearchContentAsync(string term, CancellationToken cancellationToken = default)
        => _innerClient.SearchContentAsync(term, cancellationToken);

    /// <inheritdoc />
    public Task<DeclinedExitDto> DeclineServiceLineExitAsync(int serviceLineId, DeclineExitRequest request)
        => _innerClient.DeclineServiceLineExitAsync(serviceLineId, request);

    /// <inheritdoc />
    public Task<ServiceTypeAssessmentsDto> SetServiceTypeCountsOnHoursAsync(int serviceTypeId, bool counts)
        => _innerClient.SetServiceTypeCountsOnHoursAsync(serviceTypeId, counts);

    /// <inheritdoc />
    public Task<ServiceTypeAssessmentsDto> SetServiceTypeDocumentEndAsync(int serviceTypeId, bool? hours, bool? claims)
        => _innerClient.SetServiceTypeDocumentEndAsync(serviceTypeId, hours, claims);

    /// <inheritdoc />
    public Task<List<CaseloadFeedItemDto>> GetJournalsWrittenByAsync(int authorId, int? take = null)
        => _innerClient.GetJournalsWrittenByAsync(authorId, take);

    /// <inheritdoc />
    public Task<StaffReviewPersonDto> GetStaffReviewPersonAsync(int userId)
        => _innerClient.GetStaffReviewPersonAsync(userId);

    /// <inheritdoc />
    public Task<OpenStaffReviewResultDto> OpenStaffReviewAsync(int reviewId)
        => _innerClient.OpenStaffReviewAsync(reviewId);

    /// <inheritdoc />
    public Task<StaffReviewsDueDto> GetStaffReviewsDueAsync()
        => _innerClient.GetStaffReviewsDueAsync();

    /// <inheritdoc />
    public Task<StaffReviewSettingsDto> GetStaffReviewSettingsAsync()
        => _innerClient.GetStaffReviewSettingsAsync();

    /// <inheritdoc />
    public Task<StaffReviewEvidenceDto> GetStaffReviewEvidenceAsync(int reviewId)
        => _innerClient.GetStaffReviewEvidenceAsync(reviewId);

    /// <inheritdoc />
    public Task<StaffReviewSettingsDto> UpdateStaffReviewSettingsAsync(UpdateStaffReviewSettingsRequest request)
        => _innerClient.UpdateStaffReviewSettingsAsync(request);

    /// <inheritdoc />
    public Task<StaffReviewWorkflowDto> GetStaffReviewWorkflowAsync(int reviewId)
        => _innerClient.GetStaffReviewWorkflowAsync(reviewId);

    /// <inheritdoc />
    public Task<FormMoveResultDto> SendStaffReviewAsync(int reviewId, SendStaffReviewRequest request)
        => _innerClient.SendStaffReviewAsync(reviewId, request);

    /// <inheritdoc />
    public Task<FormMoveResultDto> TakeBackStaffReviewAsync(int reviewId)
        => _innerClient.TakeBackStaffReviewAsync(reviewId);

    /// <inheritdoc />
    public Task<FormMoveResultDto> ApproveStaffReviewAsync(int reviewId, ApproveStaffReviewRequest? request = null)
        => _innerClient.ApproveStaffReviewAsync(reviewId, request);
}

/*
 * Forwards pharmacy, property, own-work, policy, plan, caseload, payroll, pay-run and phone set-up
 * calls to the server, one method per endpoint. Each method builds a request with
 * CreateAuthenticatedRequest and, for writes, attaches a JSON body serialized with the shared
 * _jsonOptions. It sends the request through the shared _httpClient and hands the response and a
 * failure text to UnwrapApiResponseAsync, or to ValidateApiResponseAsync when no value comes back.
 * Query strings come from passing name and value pairs to Q and appending its result to the path.
 * File downloads go through DownloadFileAsync instead, and no method keeps state of its own
 * between calls.
 */
using System.Globalization;
using Raldalio.Application.DTOs;

using Raldalio.Application.DTOs.Access;

using Raldalio.Application.DTOs.Admin;


using Raldalio.Application.DTOs.Agreements;



using Raldalio.Application.DTOs.AppointmentCentre;

using Raldalio.Application.DTOs.Auth;


using Raldalio.Application.DTOs.ClientReviews;



using Raldalio.Application.DTOs.Common;

using Raldalio.Application.DTOs.Comms;


using Raldalio.Application.DTOs.Consents;

using Raldalio.Application.DTOs.Dashboard;

using Raldalio.Application.DTOs.Dashboard.Charts;

using Raldalio.Application.DTOs.Demo;

using Raldalio.Application.DTOs.Documents;






using Raldalio.Application.DTOs.Forms;

using Raldalio.Application.DTOs.Funding;

using Raldalio.Application.DTOs.Geocoding;


using Raldalio.Application.DTOs.Governance;


using Raldalio.Application.DTOs.Impersonation;


using Raldalio.Application.DTOs.Inductions;



using Raldalio.Application.DTOs.Leave;

using Raldalio.Application.DTOs.Mail;

using Raldalio.Application.DTOs.Maintenance;

using Raldalio.Application.DTOs.Management;

using Raldalio.Application.DTOs.Manager;

using Raldalio.Application.DTOs.Medications;

using Raldalio.Application.DTOs.MeetingPlaces;


using Raldalio.Application.DTOs.Notes;

using Raldalio.Application.DTOs.Notifications;

using Raldalio.Application.DTOs.Offline;




using Raldalio.Application.DTOs.Payments;

using Raldalio.Application.DTOs.Payroll;
using Raldalio.Application.DTOs.Staffing;

using Raldalio.Application.DTOs.Pharmacies;

using Raldalio.Application.DTOs.Plan;


using Raldalio.Application.DTOs.PlatformAdmin;


using Raldalio.Application.DTOs.Property;

using Raldalio.Application.DTOs.PublicHolidays;



using Raldalio.Application.DTOs.ResidentialHouses;

using Raldalio.Application.DTOs.Roles;



using Raldalio.Application.DTOs.Screens;

using Raldalio.Application.DTOs.Search;

using Raldalio.Application.DTOs.Services;



using Raldalio.Application.DTOs.StaffReviews;

using Raldalio.Application.DTOs.Taxis;

using Raldalio.Application.DTOs.Teams;

using Raldalio.Application.DTOs.TenantSettings;


using Raldalio.Application.DTOs.Updates;

using Raldalio.Application.DTOs.Users;

using Raldalio.Application.DTOs.Writing;


using Raldalio.Application.Interfaces;

using Raldalio.Application.Services;





using Raldalio.Core.Access;

using Raldalio.Core.Comms;

using Raldalio.Core.Dashboards;

using Raldalio.Core.Enums;

using Raldalio.Core.Interfaces;


using Raldalio.Core.Payroll;

using Raldalio.Core.People;

using Raldalio.Core.Rail;

using System;

using System.Collections.Generic;

using System.Net.Http.Json;



namespace Raldalio.Client;

/// <summary>
/// The calls CachedRaldalioApiClient hands on that had no sending of their own: pharmacies, property,
/// own work and invoices, policies, plan routines, payroll and its pay run, and phone set-up.
/// </summary>
public partial class RaldalioApiClient
{
    /// <summary>
    /// Posts to the client's medicines path with clientId in the URL and the whole
    /// AddMedicineRequest as the body. The reply is unwrapped into PharmacyMedicineResultDto, the
    /// result type that every medicine and prescription write below shares.
    /// </summary>
    public async Task<PharmacyMedicineResultDto> AddPharmacyMedicineAsync(int clientId, AddMedicineRequest request)
    {
        // Every call builds a new HttpRequestMessage, because HttpClient will not send the same
        // message instance twice.
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/clients/{clientId}/medicines");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyMedicineResultDto>(response, "Failed to add pharmacy medicine");
    }

    /// <summary>
    /// Has the same shape as adding a medicine, but posts to the prescriptions collection for
    /// clientId.
    /// </summary>
    public async Task<PharmacyMedicineResultDto> AddPharmacyPrescriptionAsync(int clientId, AddPrescriptionRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/clients/{clientId}/prescriptions");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyMedicineResultDto>(response, "Failed to add pharmacy prescription");
    }

    /// <summary>
    /// Both ids go into the path. The check step is a POST to the prescription's check sub-path
    /// carrying CheckPrescriptionRequest.
    /// </summary>
    public async Task<PharmacyMedicineResultDto> CheckPharmacyPrescriptionAsync(int clientId, int prescriptionId, CheckPrescriptionRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/clients/{clientId}/prescriptions/{prescriptionId}/check");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyMedicineResultDto>(response, "Failed to check pharmacy prescription");
    }

    /// <summary>
    /// Uses PUT on the single medicine entry that entryId addresses, unlike the additions, which
    /// POST to the collection.
    /// </summary>
    public async Task<PharmacyMedicineResultDto> EditPharmacyMedicineAsync(int clientId, int entryId, EditMedicineRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, $"api/pharmacies/clients/{clientId}/medicines/{entryId}");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyMedicineResultDto>(response, "Failed to edit pharmacy medicine");
    }

    /// <summary>
    /// Edits reuse AddPrescriptionRequest as the body, so an edit sends the same fields an addition
    /// does, addressed by PUT to prescriptionId.
    /// </summary>
    public async Task<PharmacyMedicineResultDto> EditPharmacyPrescriptionAsync(int clientId, int prescriptionId, AddPrescriptionRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, $"api/pharmacies/clients/{clientId}/prescriptions/{prescriptionId}");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyMedicineResultDto>(response, "Failed to edit pharmacy prescription");
    }

    /// <summary>
    /// Ending is a POST to the end sub-path carrying EndPrescriptionRequest, not a DELETE on the
    /// prescription.
    /// </summary>
    public async Task<PharmacyMedicineResultDto> EndPharmacyPrescriptionAsync(int clientId, int prescriptionId, EndPrescriptionRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/clients/{clientId}/prescriptions/{prescriptionId}/end");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyMedicineResultDto>(response, "Failed to end pharmacy prescription");
    }

    /// <summary>
    /// Review posts ReviewMedicineRequest to the entry's review sub-path and unwraps the same
    /// result type as the other writes, so callers can handle them alike.
    /// </summary>
    public async Task<PharmacyMedicineResultDto> ReviewPharmacyMedicineAsync(int clientId, int entryId, ReviewMedicineRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/clients/{clientId}/medicines/{entryId}/review");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyMedicineResultDto>(response, "Failed to review pharmacy medicine");
    }

    /// <summary>
    /// A plain GET with no body. The page for clientId comes back as PharmacyClientPageDto.
    /// </summary>
    public async Task<PharmacyClientPageDto> GetPharmacyClientAsync(int clientId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/pharmacies/clients/{clientId}");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyClientPageDto>(response, "Failed to read the pharmacy client");
    }

    /// <summary>
    /// Reads the whole list in one reply, with no paging or filter values in the query.
    /// </summary>
    public async Task<List<PharmacyClientRowDto>> GetPharmacyClientsAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/pharmacies/clients");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PharmacyClientRowDto>>(response, "Failed to read the pharmacy clients");
    }

    /// <summary>
    /// Reads one prescription as PharmacyPrescriptionEditDto. Editing sends AddPrescriptionRequest,
    /// so the read type and the write type differ.
    /// </summary>
    public async Task<PharmacyPrescriptionEditDto> GetPharmacyPrescriptionAsync(int clientId, int prescriptionId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/pharmacies/clients/{clientId}/prescriptions/{prescriptionId}");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyPrescriptionEditDto>(response, "Failed to read the pharmacy prescription");
    }

    public async Task<List<ChartLabelDto>> GetPharmacyLabelsAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/pharmacies/labels");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<ChartLabelDto>>(response, "Failed to read the pharmacy labels");
    }

    /// <summary>
    /// The root pharmacies path returns the whole centre view in one PharmaciesCentreDto.
    /// </summary>
    public async Task<PharmaciesCentreDto> GetPharmaciesCentreAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/pharmacies");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmaciesCentreDto>(response, "Failed to read the pharmacies centre");
    }

    /// <summary>
    /// The reply is unwrapped straight into a bare int, with no wrapper object around it.
    /// </summary>
    public async Task<int> GetPharmacyRequestsWaitingAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/pharmacies/requests/waiting");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<int>(response, "Failed to read the pharmacy requests waiting");
    }

    /// <summary>
    /// Approval needs nothing but the id in the path, so the body is the empty JSON object {} built
    /// from new { } with the shared options.
    /// </summary>
    public async Task<PharmacyWriteResultDto> ApprovePharmacyRequestAsync(int requestId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/requests/{requestId}/approve");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyWriteResultDto>(response, "Failed to approve pharmacy request");
    }

    /// <summary>
    /// Unlike approval, declining carries a PharmacyDeclineRequest as the body.
    /// </summary>
    public async Task<PharmacyWriteResultDto> DeclinePharmacyRequestAsync(int requestId, PharmacyDeclineRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/requests/{requestId}/decline");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyWriteResultDto>(response, "Failed to decline pharmacy request");
    }

    /// <summary>
    /// Posts the code for requestId to the verify sub-path. The reply is PharmacyAppResultDto,
    /// which the request and sign-in steps share, not PharmacyWriteResultDto.
    /// </summary>
    public async Task<PharmacyAppResultDto> VerifyPharmacyRequestAsync(int requestId, PharmacyCodeRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/requests/{requestId}/verify");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyAppResultDto>(response, "Failed to verify pharmacy request");
    }

    /// <summary>
    /// Resending needs no input beyond the id, so it posts the empty {} body.
    /// </summary>
    public async Task<PharmacyAppResultDto> ResendPharmacyRequestCodeAsync(int requestId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/requests/{requestId}/resend-code");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyAppResultDto>(response, "Failed to resend pharmacy request code");
    }

    /// <summary>
    /// The only write to the requests collection that has no id in the path; everything about the
    /// new account travels in PharmacyAccountRequest.
    /// </summary>
    public async Task<PharmacyAppResultDto> SubmitPharmacyAccountRequestAsync(PharmacyAccountRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/pharmacies/requests");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyAppResultDto>(response, "Failed to submit pharmacy account request");
    }

    /// <summary>
    /// A PUT to the person's active sub-path. The value to set travels inside
    /// PharmacyPersonActiveRequest rather than in the URL.
    /// </summary>
    public async Task<PharmacyWriteResultDto> SetPharmacyPersonActiveAsync(int personId, PharmacyPersonActiveRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, $"api/pharmacies/people/{personId}/active");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyWriteResultDto>(response, "Failed to set pharmacy person active");
    }

    /// <summary>
    /// Pharmacy records live under the list segment, so creating one posts PharmacySaveRequest to
    /// that collection.
    /// </summary>
    public async Task<PharmacyWriteResultDto> CreatePharmacyAsync(PharmacySaveRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/pharmacies/list");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyWriteResultDto>(response, "Failed to create pharmacy");
    }

    /// <summary>
    /// Update sends the same PharmacySaveRequest type as create, by PUT to list/{pharmacyId}.
    /// </summary>
    public async Task<PharmacyWriteResultDto> UpdatePharmacyAsync(int pharmacyId, PharmacySaveRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, $"api/pharmacies/list/{pharmacyId}");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyWriteResultDto>(response, "Failed to update pharmacy");
    }

    /// <summary>
    /// Posts to the scopes collection. What gets linked is carried in PharmacyAssignClientRequest,
    /// not in the path.
    /// </summary>
    public async Task<PharmacyWriteResultDto> AssignPharmacyClientAsync(PharmacyAssignClientRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/pharmacies/scopes");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyWriteResultDto>(response, "Failed to assign pharmacy client");
    }

    /// <summary>
    /// A scope is ended by scopeId alone with an empty {} body, so no client or pharmacy id is
    /// passed.
    /// </summary>
    public async Task<PharmacyWriteResultDto> EndPharmacyClientAsync(int scopeId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/scopes/{scopeId}/end");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyWriteResultDto>(response, "Failed to end pharmacy client");
    }

    /// <summary>
    /// The three login calls each post an empty body to list/{pharmacyId}/login followed by
    /// password, off or on, and each unwraps PharmacyLoginResultDto.
    /// </summary>
    public async Task<PharmacyLoginResultDto> NewPharmacyLoginPasswordAsync(int pharmacyId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/list/{pharmacyId}/login/password");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyLoginResultDto>(response, "Failed to new pharmacy login password");
    }

    public async Task<PharmacyLoginResultDto> SwitchPharmacyLoginOffAsync(int pharmacyId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/list/{pharmacyId}/login/off");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyLoginResultDto>(response, "Failed to switch pharmacy login off");
    }

    public async Task<PharmacyLoginResultDto> SwitchPharmacyLoginOnAsync(int pharmacyId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/pharmacies/list/{pharmacyId}/login/on");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyLoginResultDto>(response, "Failed to switch pharmacy login on");
    }

    /// <summary>
    /// Unwrapped as a nullable PharmacySittingDto, so callers must handle a null sitting.
    /// </summary>
    public async Task<PharmacySittingDto?> GetPharmacySittingAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/pharmacies/sitting");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacySittingDto?>(response, "Failed to read the pharmacy sitting");
    }

    /// <summary>
    /// Ending the sitting expects no value back, so the reply only goes through
    /// ValidateApiResponseAsync and the method returns nothing.
    /// </summary>
    public async Task EndPharmacySittingAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/pharmacies/sitting/end");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        await ValidateApiResponseAsync(response, "Failed to end pharmacy sitting");
    }

    /// <summary>
    /// Confirming returns a non-nullable PharmacySittingDto, unlike GetPharmacySittingAsync.
    /// </summary>
    public async Task<PharmacySittingDto> ConfirmPharmacyPersonAsync(PharmacyPersonCode request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/pharmacies/sitting/confirm");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacySittingDto>(response, "Failed to confirm pharmacy person");
    }

    /// <summary>
    /// Signing in posts to the sitting's sign-in sub-path and unwraps the shared
    /// PharmacyAppResultDto.
    /// </summary>
    public async Task<PharmacyAppResultDto> SignInPharmacyPersonAsync(PharmacyPersonSignIn request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/pharmacies/sitting/sign-in");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyAppResultDto>(response, "Failed to sign in pharmacy person");
    }

    /// <summary>
    /// A password reset takes two posts under password-reset: ask first, then confirm with
    /// PharmacyPasswordResetConfirm. Both unwrap PharmacyAppResultDto.
    /// </summary>
    public async Task<PharmacyAppResultDto> AskPharmacyPasswordResetAsync(PharmacyPasswordResetAsk request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/pharmacies/password-reset/ask");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyAppResultDto>(response, "Failed to ask pharmacy password reset");
    }

    public async Task<PharmacyAppResultDto> ConfirmPharmacyPasswordResetAsync(PharmacyPasswordResetConfirm request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/pharmacies/password-reset/confirm");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PharmacyAppResultDto>(response, "Failed to confirm pharmacy password reset");
    }

    /// <summary>
    /// Adding posts to the items collection. The item's details travel only in
    /// AddPropertyItemRequest, and the reply is PropertyWriteResultDto, as for every property write
    /// here.
    /// </summary>
    public async Task<PropertyWriteResultDto> AddPropertyItemAsync(AddPropertyItemRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/property/items");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyWriteResultDto>(response, "Failed to add property item");
    }

    /// <summary>
    /// Notes hang off a single item, so id goes into the path before /notes.
    /// </summary>
    public async Task<PropertyWriteResultDto> AddPropertyNoteAsync(int id, AddPropertyNoteRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/property/items/{id}/notes");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyWriteResultDto>(response, "Failed to add property note");
    }

    /// <summary>
    /// PUT on the item path itself, with the edited values in EditPropertyItemRequest.
    /// </summary>
    public async Task<PropertyWriteResultDto> EditPropertyItemAsync(int id, EditPropertyItemRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, $"api/property/items/{id}");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyWriteResultDto>(response, "Failed to edit property item");
    }

    /// <summary>
    /// Kinds are addressed by kindId under kinds, apart from items, yet edits to them still return
    /// PropertyWriteResultDto.
    /// </summary>
    public async Task<PropertyWriteResultDto> EditPropertyKindAsync(int kindId, EditPropertyKindRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, $"api/property/kinds/{kindId}");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyWriteResultDto>(response, "Failed to edit property kind");
    }

    public async Task<PropertyCentreDto> GetPropertyCentreAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/property");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyCentreDto>(response, "Failed to read the property centre");
    }

    /// <summary>
    /// Reads one item as PropertyItemDetailDto, with id in the path.
    /// </summary>
    public async Task<PropertyItemDetailDto> GetPropertyItemAsync(int id)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/property/items/{id}");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyItemDetailDto>(response, "Failed to read the property item");
    }

    /// <summary>
    /// Issue, return and return-all post to fixed paths with no id, so what is issued or returned
    /// is carried entirely in the request bodies.
    /// </summary>
    public async Task<PropertyWriteResultDto> IssuePropertyAsync(IssuePropertyRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/property/issue");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyWriteResultDto>(response, "Failed to issue property");
    }

    public async Task<PropertyWriteResultDto> ReturnPropertyAsync(ReturnPropertyRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/property/return");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyWriteResultDto>(response, "Failed to return property");
    }

    public async Task<PropertyWriteResultDto> ReturnAllPropertyAsync(ReturnAllPropertyRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/property/return-all");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyWriteResultDto>(response, "Failed to return all property");
    }

    /// <summary>
    /// Service records post to the item's services sub-path, addressed by the same id as the item.
    /// </summary>
    public async Task<PropertyWriteResultDto> RecordVehicleServiceAsync(int id, RecordServiceRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/property/items/{id}/services");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyWriteResultDto>(response, "Failed to record vehicle service");
    }

    /// <summary>
    /// Status is set by a PUT on the item's status sub-path, carrying PropertyStatusRequest.
    /// </summary>
    public async Task<PropertyWriteResultDto> SetPropertyStatusAsync(int id, PropertyStatusRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, $"api/property/items/{id}/status");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PropertyWriteResultDto>(response, "Failed to set property status");
    }

    /// <summary>
    /// from and to become yyyy-MM-dd text in the invariant culture. The time of day is dropped, and
    /// the digits and calendar do not follow the user's locale. A value late in the day and one at
    /// midnight of that same day therefore send the same text.
    /// </summary>
    public async Task<OwnWorkDto?> GetOwnWorkAsync(int clientId, DateTime from, DateTime to)
    {
        // Q receives the two name and value pairs, and its result is appended straight after the
        // client path.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/own-work/clients/{clientId}" + Q(("from", from.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), ("to", to.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<OwnWorkDto?>(response, "Failed to read the own work");
    }

    public async Task<List<OwnInvoiceDto>> GetOwnInvoicesAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/own-work/invoices");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<OwnInvoiceDto>>(response, "Failed to read the own invoices");
    }

    /// <summary>
    /// The single invoice read is unwrapped as nullable, while the list read is not.
    /// </summary>
    public async Task<OwnInvoiceDto?> GetOwnInvoiceAsync(int invoiceId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/own-work/invoices/{invoiceId}");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<OwnInvoiceDto?>(response, "Failed to read the own invoice");
    }

    /// <summary>
    /// Goes through DownloadFileAsync rather than SendAsync, so the bytes come back together with a
    /// file name.
    /// </summary>
    public async Task<(byte[] Bytes, string FileName)?> GetOwnInvoicePdfAsync(int invoiceId)
    {
        return await DownloadFileAsync($"api/own-work/invoices/{invoiceId}/pdf", "Failed to read the own invoice pdf");
    }

    /// <summary>
    /// Posts an empty {} body to the client's invoices collection and unwraps a non-nullable
    /// OwnInvoiceDto.
    /// </summary>
    public async Task<OwnInvoiceDto> SendOwnInvoiceAsync(int clientId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/own-work/clients/{clientId}/invoices");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<OwnInvoiceDto>(response, "Failed to send own invoice");
    }

    /// <summary>
    /// Approve and return both post to sub-paths of invoiceId and unwrap a nullable OwnInvoiceDto.
    /// </summary>
    public async Task<OwnInvoiceDto?> ApproveOwnInvoiceAsync(int invoiceId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/own-work/invoices/{invoiceId}/approve");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<OwnInvoiceDto?>(response, "Failed to approve own invoice");
    }

    public async Task<OwnInvoiceDto?> ReturnOwnInvoiceAsync(int invoiceId, string reason)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/own-work/invoices/{invoiceId}/return");
        // The anonymous object takes its one property name from the reason parameter. Renaming
        // that parameter changes the JSON field that is sent, subject to the naming policy in
        // _jsonOptions.
        message.Content = JsonContent.Create(new { reason }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<OwnInvoiceDto?>(response, "Failed to return own invoice");
    }

    public async Task<List<PolicyReadRowDto>> GetPoliciesAsync(string? search = null)
    {
        // search defaults to null. The pair always goes to Q, so how a null value shows in the
        // query is up to Q.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/policies" + Q(("search", search)));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PolicyReadRowDto>>(response, "Failed to read the policies");
    }

    public async Task<PolicyReadDto> GetPolicyAsync(int documentId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/policies/{documentId}");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PolicyReadDto>(response, "Failed to read the policy");
    }

    /// <summary>
    /// The resource file comes back inside GovFileContentDto through UnwrapApiResponseAsync, not
    /// through DownloadFileAsync like the invoice and pay-run files.
    /// </summary>
    public async Task<GovFileContentDto> GetPolicyResourceFileAsync(int documentId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/policies/{documentId}/resource");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<GovFileContentDto>(response, "Failed to read the policy resource file");
    }

    /// <summary>
    /// Creating a routine unwraps a bare int from the reply, the only value handed back.
    /// </summary>
    public async Task<int> CreatePlanRoutineAsync(int clientId, CreatePlanRoutineRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/clients/{clientId}/plan/routines");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<int>(response, "Failed to create plan routine");
    }

    /// <summary>
    /// Reads one routine in the PlanRoutineEditDto shape for the given clientId and routineId.
    /// </summary>
    public async Task<PlanRoutineEditDto> GetPlanRoutineAsync(int clientId, int routineId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/clients/{clientId}/plan/routines/{routineId}");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PlanRoutineEditDto>(response, "Failed to read the plan routine");
    }

    /// <summary>
    /// Update returns nothing, so the reply is only validated.
    /// </summary>
    public async Task UpdatePlanRoutineAsync(int clientId, int routineId, UpdatePlanRoutineRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, $"api/clients/{clientId}/plan/routines/{routineId}");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        await ValidateApiResponseAsync(response, "Failed to update plan routine");
    }

    public async Task DeletePlanRoutineAsync(int clientId, int routineId, DeletePlanRoutineRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/clients/{clientId}/plan/routines/{routineId}");
        // This DELETE still carries a JSON body. HttpClient sends content on any method, so
        // DeletePlanRoutineRequest goes out alongside the ids in the path.
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        await ValidateApiResponseAsync(response, "Failed to delete plan routine");
    }

    public async Task<ClientJournalPageDto> GetClientJournalsAsync(int clientId, ClientJournalQuery? query = null)
    {
        // When query is null, every ?. access yields null, so all four pairs reach Q with null
        // values. Otherwise Skip, Take, ObjectiveId and LifeDomainId are passed as they stand.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/clients/{clientId}/plan/journals" + Q(("skip", query?.Skip), ("take", query?.Take), ("objectiveId", query?.ObjectiveId), ("lifeDomainId", query?.LifeDomainId)));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<ClientJournalPageDto>(response, "Failed to read the client journals");
    }

    public async Task<CaseloadFeedDto> GetCaseloadFeedAsync(CaseloadFeedScope scope, int? clientId = null)
    {
        // scope goes to Q as the enum value itself, not as text formatted here, and clientId may
        // be null.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/caseload/feed" + Q(("scope", scope), ("clientId", clientId)));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<CaseloadFeedDto>(response, "The caseload feed did not load");
    }

    /// <summary>
    /// take defaults to 50 when the caller leaves it out, and authorId is part of the path.
    /// </summary>
    public async Task<List<CaseloadFeedItemDto>> GetNotesWrittenByAsync(int authorId, int take = 50)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/caseload/feed/notes-written-by/{authorId}" + Q(("take", take)));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<CaseloadFeedItemDto>>(response, "Failed to read the notes written by");
    }

    /// <summary>
    /// Unlike the notes-written-by read, take has no default here and must be given.
    /// </summary>
    public async Task<PersonNotesDto?> GetPersonNotesLatestAsync(int userId, int take)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/users/{userId}/notes/latest" + Q(("take", take)));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PersonNotesDto?>(response, "Failed to read the person notes latest");
    }

    public async Task<ApprovalsDueDto> GetApprovalsDueAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/approvals-due");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<ApprovalsDueDto>(response, "Failed to read the approvals due");
    }

    /// <summary>
    /// Read and update share the approvals-due path: GET to read, and PUT with
    /// PayrollApprovalsDueRequest to update.
    /// </summary>
    public async Task<PayrollApprovalsDueResultDto> UpdateApprovalsDueAsync(PayrollApprovalsDueRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/payroll/approvals-due");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayrollApprovalsDueResultDto>(response, "Failed to update approvals due");
    }

    /// <summary>
    /// Reminders post to the remind sub-path of approvals-due.
    /// </summary>
    public async Task<PayrollRemindResultDto> RemindApprovalsAsync(PayrollRemindRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/approvals-due/remind");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayrollRemindResultDto>(response, "Failed to remind approvals");
    }

    /// <summary>
    /// The reply is unwrapped as ApptApproveSuggestedResultDto rather than a type named for
    /// payroll.
    /// </summary>
    public async Task<ApptApproveSuggestedResultDto> PayrollApproveAsync(PayrollApproveRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/approve");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<ApptApproveSuggestedResultDto>(response, "Failed to payroll approve");
    }

    public async Task<PayrollHolidaysDto> GetPayrollHolidaysAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/holidays");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayrollHolidaysDto>(response, "Failed to read the payroll holidays");
    }

    /// <summary>
    /// Decisions go to the decide sub-path as a single PayrollHolidayDecideRequest.
    /// </summary>
    public async Task<PayrollHolidayDecideResultDto> DecidePayrollHolidaysAsync(PayrollHolidayDecideRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/holidays/decide");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayrollHolidayDecideResultDto>(response, "Failed to decide payroll holidays");
    }

    public async Task<PayrollLockingDto> GetPayrollLockingAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/locking");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayrollLockingDto>(response, "Failed to read the payroll locking");
    }

    /// <summary>
    /// The date travels as a full DateTime in the JSON body, serialized with _jsonOptions. It is
    /// not the yyyy-MM-dd query text the reads use, so any time of day is sent as well. The reply
    /// is unwrapped as a DateTime.
    /// </summary>
    public async Task<DateTime> SetPayrollLockDateAsync(DateTime date)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/payroll/locking");
        message.Content = JsonContent.Create(new { date }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<DateTime>(response, "Failed to set payroll lock date");
    }

    public async Task<List<PayrollDetailChangeDto>> GetPayrollDetailChangesAsync(DateTime? since = null)
    {
        // When since is null, the ?. chain yields null, and that null is still handed to Q as the
        // since value.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/detail-changes" + Q(("since", since?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayrollDetailChangeDto>>(response, "Failed to read the payroll detail changes");
    }

    /// <summary>
    /// The body is { entered }, with the property named after the parameter. Nothing is returned,
    /// so the reply is only validated.
    /// </summary>
    public async Task SetPayrollDetailChangeEnteredAsync(int id, bool entered)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, $"api/payroll/detail-changes/{id}/entered");
        message.Content = JsonContent.Create(new { entered }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        await ValidateApiResponseAsync(response, "Failed to set payroll detail change entered");
    }

    public async Task<List<PayrollExpenseDto>> GetPayrollExpensesAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/expenses");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayrollExpenseDto>>(response, "Failed to read the payroll expenses");
    }

    public async Task<List<PayRateRowDto>> GetPayRatesAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-rates");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayRateRowDto>>(response, "Failed to read the pay rates");
    }

    /// <summary>
    /// Setting a rate is a PUT to the same pay-rates path that GetPayRatesAsync reads.
    /// </summary>
    public async Task<PayRateSetResult> SetPayRateAsync(PayRateSetRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/payroll/pay-rates");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRateSetResult>(response, "Failed to set pay rate");
    }

    /// <summary>
    /// Import posts the whole PayRatesImportRequest to the import sub-path and unwraps
    /// PayRatesImportDto.
    /// </summary>
    public async Task<PayRatesImportDto> ImportPayRatesAsync(PayRatesImportRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-rates/import");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRatesImportDto>(response, "Failed to import pay rates");
    }

    public async Task<PayComparisonDto> GetPayComparisonAsync(DateTime? start = null)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/comparison" + Q(("start", start?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayComparisonDto>(response, "Failed to read the pay comparison");
    }

    public async Task<PayComparisonPersonDto> GetPayComparisonPersonAsync(int userId, DateTime? start = null)
    {
        // Puts userId in the path and passes the optional start as the same yyyy-MM-dd text that
        // the overall comparison uses.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/payroll/comparison/{userId}" + Q(("start", start?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayComparisonPersonDto>(response, "Failed to read the pay comparison person");
    }

    /// <summary>
    /// The period comes back nullable, and start is optional.
    /// </summary>
    public async Task<PayRunPeriodDto?> GetPayRunPeriodAsync(DateTime? start = null)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-run/period" + Q(("start", start?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRunPeriodDto?>(response, "Failed to read the pay run period");
    }

    /// <summary>
    /// Both ends are required here, and each is formatted as invariant yyyy-MM-dd text.
    /// </summary>
    public async Task<PayRunLinesDto> GetPayRunLinesAsync(DateTime start, DateTime end)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-run/lines" + Q(("start", start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), ("end", end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRunLinesDto>(response, "Failed to read the pay run lines");
    }

    public async Task<ApptTimesheetsDto?> GetPayRunTimesheetsAsync(DateTime start, DateTime end, int skip, int take)
    {
        // skip and take go to Q after the two dates, so one call reads a single slice of the
        // timesheets.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-run/timesheets" + Q(("start", start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), ("end", end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), ("skip", skip), ("take", take)));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<ApptTimesheetsDto?>(response, "Failed to read the pay run timesheets");
    }

    public async Task<List<PayRunNewStaffDto>> GetPayRunNewStaffAsync(DateTime start, DateTime end)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-run/new-staff" + Q(("start", start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), ("end", end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayRunNewStaffDto>>(response, "Failed to read the pay run new staff");
    }

    /// <summary>
    /// overrideRules defaults to false and goes to Q as a bool after the two dates. The file comes
    /// back through DownloadFileAsync.
    /// </summary>
    public async Task<(byte[] Bytes, string FileName)> GetPayRunFileAsync(DateTime start, DateTime end, bool overrideRules = false)
    {
        return await DownloadFileAsync("api/payroll/pay-run/file" + Q(("start", start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), ("end", end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), ("overrideRules", overrideRules)), "Failed to read the pay run file");
    }

    /// <summary>
    /// Close-check and close both address a pay run by runId. The check is a GET, and the close is
    /// a POST with an empty body.
    /// </summary>
    public async Task<PayRunCloseCheckDto> GetPayRunCloseCheckAsync(int runId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/payroll/pay-runs/{runId}/close-check");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRunCloseCheckDto>(response, "Failed to read the pay run close check");
    }

    public async Task<PayRunCloseResult> ClosePayRunAsync(int runId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/payroll/pay-runs/{runId}/close");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRunCloseResult>(response, "Failed to close pay run");
    }

    public async Task<List<PayRunRecordDto>> GetPayRunHistoryAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-runs");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayRunRecordDto>>(response, "Failed to read the pay run history");
    }

    /// <summary>
    /// The lines of one past run come back nullable, unlike GetPayRunLinesAsync, which reads by
    /// dates.
    /// </summary>
    public async Task<PayRunLinesDto?> GetPayRunHistoryLinesAsync(int id)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/payroll/pay-runs/{id}/lines");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRunLinesDto?>(response, "Failed to read the pay run history lines");
    }

    /// <summary>
    /// The history file is addressed by pay-runs/{id}/file, not by the date query the pay-run file
    /// uses.
    /// </summary>
    public async Task<(byte[] Bytes, string FileName)> GetPayRunHistoryFileAsync(int id)
    {
        return await DownloadFileAsync($"api/payroll/pay-runs/{id}/file", "Failed to read the pay run history file");
    }

    public async Task<List<PayRunCashOutDto>> GetPayRunCashOutsAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-run/cash-outs");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayRunCashOutDto>>(response, "Failed to read the pay run cash outs");
    }

    /// <summary>
    /// Reads pay-run/expenses as PayExpenseDto, which differs from GetPayrollExpensesAsync, which
    /// reads payroll/expenses as PayrollExpenseDto.
    /// </summary>
    public async Task<List<PayExpenseDto>> GetPayExpensesAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-run/expenses");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayExpenseDto>>(response, "Failed to read the pay run expenses");
    }

    /// <summary>
    /// The pay file history path is unwrapped as nullable.
    /// </summary>
    public async Task<PayFileRunsDto?> GetPayFileRunsAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-file/history");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayFileRunsDto?>(response, "Failed to read the pay file runs");
    }

    public async Task<List<PayChangeClaimDto>> GetPayChangesAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-changes");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayChangeClaimDto>>(response, "Failed to read the pay changes");
    }

    public async Task<List<HolidayConflictDto>?> GetHolidayConflictsAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/holiday-conflicts");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<HolidayConflictDto>?>(response, "Failed to read the holiday conflicts");
    }

    public async Task<DashboardResponseDto?> GetDashboardAsync()
    {
        // The path read here is the payroll dashboard path under api/dashboard.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/dashboard/payroll");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<DashboardResponseDto?>(response, "Failed to read the dashboard");
    }

    public async Task<List<MyTeamSessionDto>?> GetMyTeamAsync()
    {
        // Reads the sessions path under teams/mine and unwraps a nullable list.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/mine/sessions");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<MyTeamSessionDto>?>(response, "Failed to read my team");
    }

    public async Task<List<MyResourceMemberDto>?> GetMyResourceAsync()
    {
        // Reads the members path under teams/mine, the counterpart of GetMyTeamAsync.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/teams/mine/members");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<MyResourceMemberDto>?>(response, "Failed to read my resource");
    }

    public async Task<List<StaffApplicationDto>?> GetStaffApplicationsAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/staff/applications");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<StaffApplicationDto>?>(response, "Failed to read the staff applications");
    }

    /// <summary>
    /// Paying cash-outs posts to the same path that GetPayRunCashOutsAsync reads.
    /// </summary>
    public async Task<PayRunPayCashOutsResult> PayRunPayCashOutsAsync(PayRunPayCashOutsRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-run/cash-outs");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRunPayCashOutsResult>(response, "Failed to pay run pay cash outs");
    }

    /// <summary>
    /// Expenses follow the same pairing: a POST to pay-run/expenses, the path that
    /// GetPayExpensesAsync reads.
    /// </summary>
    public async Task<PayRunPayExpensesResult> PayRunPayExpensesAsync(PayRunPayExpensesRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-run/expenses");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRunPayExpensesResult>(response, "Failed to pay run pay expenses");
    }

    public async Task<PayRunKeyLateResult> PayRunKeyLateAsync(PayRunKeyLateRequest request)
    {
        // Posts PayRunKeyLateRequest to the key-late sub-path of the pay run.
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-run/key-late");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRunKeyLateResult>(response, "Failed to pay run key late");
    }

    public async Task<List<PayRunLeaveFixDto>> GetPayRunLeaveFixesAsync(DateTime start, DateTime end)
    {
        // Both dates are required and go to Q as invariant yyyy-MM-dd text.
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-run/leave-fixes" + Q(("start", start.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)), ("end", end.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))));
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayRunLeaveFixDto>>(response, "Failed to read the pay run leave fixes");
    }

    public async Task<List<PayRunLeaveInAdvanceDto>> GetPayRunLeaveInAdvanceAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-run/leave-in-advance");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayRunLeaveInAdvanceDto>>(response, "Failed to read the pay run leave in advance");
    }

    public async Task<List<PayrollLeaveAdjustmentDto>> CalculatePayRunLeaveAsync(DateTime start, DateTime end, IReadOnlyList<UseAccruedLeave>? useAccrued = null)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-run/leave/calculate");
        // The anonymous body takes its field names from start, end and useAccrued. Here the dates
        // are serialized as full DateTime values, not as yyyy-MM-dd text, and useAccrued may be
        // null.
        message.Content = JsonContent.Create(new { start, end, useAccrued }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayrollLeaveAdjustmentDto>>(response, "Failed to calculate pay run leave");
    }

    public async Task<List<int>> FixPayRunLeaveAsync(IReadOnlyList<PayrollLeaveAdjustmentDto> rows)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-run/leave/fix");
        // The rows list itself is the JSON body, an array with no wrapper object, and the reply is
        // a list of ints.
        message.Content = JsonContent.Create(rows, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<int>>(response, "Failed to fix pay run leave");
    }

    /// <summary>
    /// Uses the same body and reply shapes as the fix call, posted to process instead.
    /// </summary>
    public async Task<List<int>> ProcessPayRunLeaveAsync(IReadOnlyList<PayrollLeaveAdjustmentDto> rows)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-run/leave/process");
        message.Content = JsonContent.Create(rows, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<int>>(response, "Failed to process pay run leave");
    }

    public async Task<int> UndoPayRunLeaveFixAsync(string operationId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-run/leave/undo");
        // operationId is sent as { operationId }, and the reply is a bare int.
        message.Content = JsonContent.Create(new { operationId }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<int>(response, "Failed to undo pay run leave fix");
    }

    public async Task<List<PayRunPayQueryDto>> GetPayRunPayQueriesAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/payroll/pay-queries");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<PayRunPayQueryDto>>(response, "Failed to read the pay run pay queries");
    }

    /// <summary>
    /// The shift is addressed by recordId and may come back null.
    /// </summary>
    public async Task<ApptPayQueryShiftDto?> GetPayQueryShiftAsync(int recordId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/payroll/pay-queries/shifts/{recordId}");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<ApptPayQueryShiftDto?>(response, "Failed to read the pay query shift");
    }

    /// <summary>
    /// Starting a query posts to the same pay-queries path that GetPayRunPayQueriesAsync reads.
    /// </summary>
    public async Task<ApptStartPayQueryResultDto> StartPayQueryAsync(ApptStartPayQueryRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-queries");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<ApptStartPayQueryResultDto>(response, "Failed to start pay query");
    }

    /// <summary>
    /// Settle and decline post to sub-paths with no id in the URL, so the query being acted on is
    /// named only in the body.
    /// </summary>
    public async Task<PayRunPayQueryResult> SettlePayQueryAsync(PayRunSettlePayQueryRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-queries/settle");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRunPayQueryResult>(response, "Failed to settle pay query");
    }

    public async Task<PayRunPayQueryResult> DeclinePayQueryAsync(PayRunDeclinePayQueryRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/payroll/pay-queries/decline");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PayRunPayQueryResult>(response, "Failed to decline pay query");
    }

    /// <summary>
    /// Reading, making and cancelling a user's code share one path and differ only by GET, POST and
    /// DELETE.
    /// </summary>
    public async Task<PhoneSetupCodeStatusDto> GetPhoneSetupCodeAsync(int userId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/access/users/{userId}/phone-setup-code");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PhoneSetupCodeStatusDto>(response, "Failed to read the phone setup code");
    }

    public async Task<PhoneSetupCodeIssuedDto> MakePhoneSetupCodeAsync(int userId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/access/users/{userId}/phone-setup-code");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PhoneSetupCodeIssuedDto>(response, "Failed to make phone setup code");
    }

    public async Task<PhoneSetupCodeSentDto> SendPhoneSetupCodeAsync(int userId, string code, string channel)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, $"api/access/users/{userId}/phone-setup-code/send");
        // The body is built from a SendPhoneSetupCodeRequest with code and channel as given, so
        // callers pass plain strings rather than a request object.
        message.Content = JsonContent.Create(new SendPhoneSetupCodeRequest(code, channel), options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PhoneSetupCodeSentDto>(response, "Failed to send phone setup code");
    }

    public async Task CancelPhoneSetupCodeAsync(int userId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/access/users/{userId}/phone-setup-code");
        var response = await _httpClient.SendAsync(message);
        // Cancelling returns nothing, so the reply is only validated.
        await ValidateApiResponseAsync(response, "Failed to cancel phone setup code");
    }

    /// <summary>
    /// The my-phone calls mirror the per-user ones, with users/me in place of a user id.
    /// </summary>
    public async Task<MyPhoneSetupDto> GetMyPhoneSetupAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/users/me/phone-setup");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<MyPhoneSetupDto>(response, "Failed to read the my phone setup");
    }

    public async Task<PhoneSetupCodeIssuedDto> MakeMyPhoneSetupCodeAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/users/me/phone-setup-code");
        message.Content = JsonContent.Create(new { }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PhoneSetupCodeIssuedDto>(response, "Failed to make my phone setup code");
    }

    public async Task<PhoneSetupCodeSentDto> SendMyPhoneSetupCodeAsync(string code, string channel)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/users/me/phone-setup-code/send");
        message.Content = JsonContent.Create(new SendPhoneSetupCodeRequest(code, channel), options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PhoneSetupCodeSentDto>(response, "Failed to send my phone setup code");
    }

    public async Task CancelMyPhoneSetupCodeAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Delete, "api/users/me/phone-setup-code");
        var response = await _httpClient.SendAsync(message);
        await ValidateApiResponseAsync(response, "Failed to cancel my phone setup code");
    }

    public async Task<PhoneSetupSettingsDto> GetPhoneSetupSettingsAsync()
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, "api/settings/phone-setup");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PhoneSetupSettingsDto>(response, "Failed to read the phone setup settings");
    }

    /// <summary>
    /// Settings are read with GET and saved with PUT on the same path, and both unwrap
    /// PhoneSetupSettingsDto.
    /// </summary>
    public async Task<PhoneSetupSettingsDto> SavePhoneSetupSettingsAsync(UpdatePhoneSetupSettingsRequest request)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/settings/phone-setup");
        message.Content = JsonContent.Create(request, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PhoneSetupSettingsDto>(response, "Failed to save phone setup settings");
    }

    public async Task<PhonePushTokenResultDto> SetPhonePushTokenAsync(string token)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, "api/users/me/push-token");
        // The token is wrapped in a PhonePushTokenRequest before it is sent by PUT.
        message.Content = JsonContent.Create(new PhonePushTokenRequest(token), options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<PhonePushTokenResultDto>(response, "Failed to set phone push token");
    }

    public async Task ForgetPhonePushTokenAsync()
    {
        // Forgetting the token is a DELETE with no body, so the reply is only validated.
        var message = CreateAuthenticatedRequest(HttpMethod.Delete, "api/users/me/push-token");
        var response = await _httpClient.SendAsync(message);
        await ValidateApiResponseAsync(response, "Failed to forget phone push token");
    }

    public async Task<List<AccessPhoneDto>> GetAccessPhonesAsync(int userId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Get, $"api/access/users/{userId}/phones");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<List<AccessPhoneDto>>(response, "Failed to read the access phones");
    }

    /// <summary>
    /// This DELETE unwraps an AccessPhoneDto from the reply instead of only validating it.
    /// </summary>
    public async Task<AccessPhoneDto> RemoveAccessPhoneAsync(int userId, Guid phoneId)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/access/users/{userId}/phones/{phoneId}");
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<AccessPhoneDto>(response, "Failed to remove access phone");
    }

    public async Task<AccessPhoneDto> SetAccessPhoneWorkPhoneAsync(int userId, Guid phoneId, bool workPhone)
    {
        var message = CreateAuthenticatedRequest(HttpMethod.Put, $"api/access/users/{userId}/phones/{phoneId}/work-phone");
        // workPhone is sent as { workPhone }, so its JSON name follows the parameter name.
        message.Content = JsonContent.Create(new { workPhone }, options: _jsonOptions);
        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<AccessPhoneDto>(response, "Failed to set access phone work phone");
    }
}

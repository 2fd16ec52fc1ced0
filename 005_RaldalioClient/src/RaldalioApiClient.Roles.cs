/*
 * Wraps the server's endpoints for meeting places, geocoding, roles and positions, the reference
 * catalog, identity-number lookups and the permission editor. Each method builds an authenticated
 * request with CreateAuthenticatedRequest and sends it once through the shared _httpClient. The
 * response then goes to UnwrapApiResponseAsync when a typed payload is wanted, or to
 * ValidateApiResponseAsync when only the outcome matters, with a message for the failure case.
 * Some methods check the status first: lookups by id turn a 404 into null, and several throw
 * HttpRequestException with text from ExtractErrorMessageAsync before any unwrapping. The methods
 * keep no state of their own between calls.
 */
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Common;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Application.DTOs.Dashboard;
using Raldalio.Application.DTOs.MeetingPlaces;
using Raldalio.Application.DTOs.Funding;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient,
    Raldalio.Client.Offline.Items.IReceiptVerifier,
    Raldalio.Client.Offline.Items.IHeldNoteSender,
    Raldalio.Client.Offline.Items.IHeldJournalSender
{
        #region Global Meeting Places

        /// <summary>
        /// Reads the shared list of meeting places and returns the unwrapped list payload as it
        /// stands.
        /// </summary>
        public async Task<List<MeetingPlaceDto>> GetGlobalMeetingPlacesAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/meeting-places/global");
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<List<MeetingPlaceDto>>(response, "Failed to retrieve global meeting places");
        }

        /// <summary>
        /// A null query is replaced with an empty string before escaping, because
        /// Uri.EscapeDataString throws on null; the request then goes out as "q=". The escaping
        /// keeps spaces and symbols inside the query value, so "12 Main St" is sent as
        /// "12%20Main%20St".
        /// </summary>
        public async Task<List<Raldalio.Application.DTOs.Geocoding.AddressSuggestionDto>> GeocodeAutocompleteAsync(string query)
        {
            var url = $"api/geocode/autocomplete?q={Uri.EscapeDataString(query ?? string.Empty)}";
            var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Geocoding.AddressSuggestionDto>>(response, "Failed to fetch address suggestions");
        }

        /// <summary>
        /// Unwraps the coordinates payload and returns only its latitude and longitude as a tuple.
        /// Either part may be null in the result.
        /// </summary>
        public async Task<(decimal? Latitude, decimal? Longitude)> GeocodeResolveAsync(string address)
        {
            // Uses the same null-to-empty guard and escaping as the autocomplete call, so the
            // address arrives at the server as one query value.
            var url = $"api/geocode/resolve?address={Uri.EscapeDataString(address ?? string.Empty)}";
            var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            var response = await _httpClient.SendAsync(request);
            var result = await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Geocoding.AddressCoordinatesDto>(response, "Failed to resolve address coordinates");
            return (result.Latitude, result.Longitude);
        }

        /// <summary>
        /// Returns the full address details payload, not just the two coordinates that
        /// GeocodeResolveAsync keeps.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Geocoding.AddressDetailsDto> GeocodeDetailsAsync(string address)
        {
            var url = $"api/geocode/details?address={Uri.EscapeDataString(address ?? string.Empty)}";
            var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Geocoding.AddressDetailsDto>(response, "Failed to resolve address details");
        }
        
        /// <summary>
        /// Posts the request body as JSON to the global route and returns the int that comes back
        /// in the response envelope.
        /// </summary>
        public async Task<int> CreateGlobalMeetingPlaceAsync(MeetingPlaceRequest createRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/meeting-places/global");
            request.Content = JsonContent.Create(createRequest);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<int>(response, "Failed to create global meeting place");
        }

        #endregion

        #region Meeting Places

        /// <summary>
        /// Returns null when the place does not exist.
        /// </summary>
        public async Task<MeetingPlaceDto?> GetMeetingPlaceAsync(int id)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/meeting-places/{id}");
            var response = await _httpClient.SendAsync(request);
            // A 404 returns null here. Any other failing status makes EnsureSuccessStatusCode
            // throw HttpRequestException, so only a successful response reaches the unwrap step.
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    return null;
                response.EnsureSuccessStatusCode();
            }

            return await UnwrapApiResponseAsync<MeetingPlaceDto>(response, "Failed to retrieve meeting place");
        }
        
        /// <summary>
        /// The place is posted under the user route for serviceClientId, not the global route, so
        /// it belongs to that user.
        /// </summary>
        public async Task<int> CreateMeetingPlaceAsync(int serviceClientId, MeetingPlaceRequest createRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/users/{serviceClientId}/meeting-places");
            request.Content = JsonContent.Create(createRequest);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<int>(response, "Failed to create meeting place");
        }
        
        /// <summary>
        /// Sends the whole request as the new state of the place. Only the outcome is validated and
        /// no payload is read.
        /// </summary>
        public async Task UpdateMeetingPlaceAsync(int id, MeetingPlaceRequest updateRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/meeting-places/{id}");
            request.Content = JsonContent.Create(updateRequest);
            var response = await _httpClient.SendAsync(request);
            await ValidateApiResponseAsync(response, "Failed to update meeting place");
        }

        /// <summary>
        /// Deletes by id and validates the outcome. Nothing is returned to the caller.
        /// </summary>
        public async Task DeleteMeetingPlaceAsync(int id)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/meeting-places/{id}");
            var response = await _httpClient.SendAsync(request);
            await ValidateApiResponseAsync(response, "Failed to delete meeting place");
        }

        /// <summary>
        /// Takes its path from ApiEndpoints instead of an inline string, and returns only the Code
        /// field of the revealed code payload.
        /// </summary>
        public async Task<string> RevealAccessCodeAsync(int placeId, int codeId)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, ApiEndpoints.MeetingPlaces.RevealAccessCode(placeId, codeId));
            var response = await _httpClient.SendAsync(request);
            // A failing status throws with the server's own error text where
            // ExtractErrorMessageAsync finds one, or with the given fallback. The unwrap below
            // therefore only sees successful responses.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The code could not be shown"));
            var dto = await UnwrapApiResponseAsync<RevealedAccessCodeDto>(response, "The code could not be shown");
            return dto.Code;
        }

        /// <summary>
        /// Replaces the access codes of one place in a single PUT. On success the body is not read
        /// at all; only a failing status leads to an exception.
        /// </summary>
        public async Task SaveAccessCodesAsync(int placeId, SaveAccessCodesRequest saveRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, ApiEndpoints.MeetingPlaces.AccessCodes(placeId));
            request.Content = JsonContent.Create(saveRequest);
            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The access codes were not saved"));
        }

        /// <summary>
        /// Both ids travel in the path, deleteId first and newHomeId second. One request therefore
        /// names both the place to remove and the place that becomes home.
        /// </summary>
        public async Task ReplaceHomeMeetingPlaceAsync(int deleteId, int newHomeId)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/meeting-places/{deleteId}/replace-home/{newHomeId}");
            var response = await _httpClient.SendAsync(request);
            await ValidateApiResponseAsync(response, "Failed to replace home meeting place");
        }

        #endregion

        #region Roles

        /// <summary>
        /// Reads the whole role analytics envelope but keeps only its RoleUsage list. Any other
        /// analytics data in the payload is dropped.
        /// </summary>
        public async Task<List<RoleUsageDto>> GetRolesWithDetailsAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/roles/analytics");
            var response = await _httpClient.SendAsync(request);
            var analytics = await UnwrapApiResponseAsync<RoleAnalyticsDto>(response, "Failed to load roles");
            return analytics.RoleUsage;
        }

        public async Task<RoleDetailDto?> GetRoleDetailsAsync(int roleId)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/roles/{roleId}/details");
            var response = await _httpClient.SendAsync(request);

            // Uses the same pattern as GetMeetingPlaceAsync: a 404 gives null, any other failure
            // throws from EnsureSuccessStatusCode, and only a success is unwrapped.
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    return null;
                response.EnsureSuccessStatusCode();
            }

            return await UnwrapApiResponseAsync<RoleDetailDto>(response, "Failed to load role details");
        }

        /// <summary>
        /// Fetches only the last-modified record of the role, without loading the full role
        /// details.
        /// </summary>
        public async Task<RoleLastModifiedDto?> GetRoleLastModifiedAsync(int roleId)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/roles/{roleId}/last-modified");
            var response = await _httpClient.SendAsync(request);

            // A missing role gives null, and other failing statuses throw before the unwrap.
            if (!response.IsSuccessStatusCode)
            {
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    return null;
                response.EnsureSuccessStatusCode();
            }

            return await UnwrapApiResponseAsync<RoleLastModifiedDto>(response, "Failed to load role modification info");
        }

        /// <summary>
        /// Returns permissions already grouped by the server, as a list of groups.
        /// </summary>
        public async Task<List<PermissionGroupDto>> GetPermissionsGroupedAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/roles/permissions/grouped");
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<List<PermissionGroupDto>>(response, "Failed to load permissions");
        }

        /// <summary>
        /// The caller passes bare permission keys. The method wraps them in
        /// UpdateRolePermissionsRequest so the body has the shape the endpoint reads.
        /// </summary>
        public async Task UpdateRolePermissionsAsync(int roleId, List<string> permissions)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/roles/{roleId}/permissions");
            var updateRequest = new UpdateRolePermissionsRequest
            {
                PermissionKeys = permissions
            };
            request.Content = JsonContent.Create(updateRequest);
            var response = await _httpClient.SendAsync(request);
            await ValidateApiResponseAsync(response, "Failed to update role permissions");
        }

        /// <summary>
        /// Deletes the role by id and validates the outcome. No payload is returned.
        /// </summary>
        public async Task DeleteRoleAsync(int roleId)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Delete, $"api/roles/{roleId}");
            var response = await _httpClient.SendAsync(request);
            await ValidateApiResponseAsync(response, "Failed to delete role");
        }

        public async Task<int> CreateRoleAsync(CreateRoleRequest createRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, "api/roles");
            request.Content = JsonContent.Create(createRequest);
            var response = await _httpClient.SendAsync(request);

            // Checks the status before unwrapping, so a rejected create surfaces the server's
            // error text rather than only the fixed message.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(await ExtractErrorMessageAsync(response, "Failed to create role"));
            }

            // Returns the int payload of a successful create.
            return await UnwrapApiResponseAsync<int>(response, "Failed to create role");
        }

        public async Task UpdateRoleAsync(int roleId, UpdateRoleRequest updateRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/roles/{roleId}");
            request.Content = JsonContent.Create(updateRequest);
            var response = await _httpClient.SendAsync(request);

            // A failing status throws with the extracted server message. After that,
            // ValidateApiResponseAsync still inspects the successful response before the method
            // returns.
            if (!response.IsSuccessStatusCode)
            {
                throw new HttpRequestException(await ExtractErrorMessageAsync(response, "Failed to update role"));
            }

            await ValidateApiResponseAsync(response, "Failed to update role");
        }

        /// <summary>
        /// Returns the bundle list from the roles area as unwrapped.
        /// </summary>
        public async Task<List<BundleDto>> GetBundlesAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/roles/bundles");
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<List<BundleDto>>(response, "Failed to get bundles");
        }

        /// <summary>
        /// Returns the position summaries from the same roles area.
        /// </summary>
        public async Task<List<PositionSummaryDto>> GetPositionsAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/roles/positions");
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<List<PositionSummaryDto>>(response, "Failed to get positions");
        }

        #endregion

        #region Reference Catalog

        /// <summary>
        /// Lists the reference lists in the catalog. Each entry of the result can then be opened by
        /// its key with GetReferenceListAsync.
        /// </summary>
        public async Task<List<Raldalio.Application.DTOs.Admin.ReferenceListDto>> GetReferenceListsAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/reference-catalog");
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<List<Raldalio.Application.DTOs.Admin.ReferenceListDto>>(response, "Failed to get reference lists");
        }

        /// <summary>
        /// The key is placed into the path as given, and the full detail of that one list comes
        /// back.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto> GetReferenceListAsync(string key)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, $"api/reference-catalog/{key}");
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto>(response, "Failed to get the reference list");
        }

        /// <summary>
        /// Every change call in this region returns the whole list detail after the change. The
        /// caller can redraw from that result without a second fetch.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto> AddReferenceValueAsync(string key, Raldalio.Application.DTOs.Admin.AddReferenceValueRequest addRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/reference-catalog/{key}/values");
            request.Content = JsonContent.Create(addRequest);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto>(response, "The value was not added");
        }

        /// <summary>
        /// Only the name of one value is changed. The value is identified by list key and id, and
        /// the new name travels in the body.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto> RenameReferenceValueAsync(string key, int id, Raldalio.Application.DTOs.Admin.RenameReferenceValueRequest renameRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/reference-catalog/{key}/values/{id}/name");
            request.Content = JsonContent.Create(renameRequest);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto>(response, "The value was not renamed");
        }

        /// <summary>
        /// Retiring and restoring are separate POST routes with no body. Each returns the refreshed
        /// list detail, so the caller sees the new state of that value.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto> RetireReferenceValueAsync(string key, int id)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/reference-catalog/{key}/values/{id}/retire");
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto>(response, "The value was not retired");
        }

        /// <summary>
        /// Reverses a retire for the same key and id pair, and returns the list detail again.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto> RestoreReferenceValueAsync(string key, int id)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Post, $"api/reference-catalog/{key}/values/{id}/restore");
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto>(response, "The value was not brought back");
        }

        // The IRD holder found by a number. Null where the lookup does not
        // succeed.
        public async Task<Raldalio.Application.DTOs.Users.IrdHolderDto?> FindIrdHolderAsync(string irdNumber)
        {
            // The number is escaped into the query the same way as the geocoding calls, and null
            // is sent as an empty value.
            var url = $"api/users/ird-holder?number={Uri.EscapeDataString(irdNumber ?? string.Empty)}";
            var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            var response = await _httpClient.SendAsync(request);
            // Any failing status returns null without reading the body. To the caller, a failed
            // lookup and a number with no holder look the same.
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }
            // Reads the ApiResponse envelope directly with _jsonOptions instead of going through
            // UnwrapApiResponseAsync. A null envelope or a null Data field both yield null.
            var envelope = await response.Content.ReadFromJsonAsync<Raldalio.Application.DTOs.Common.ApiResponse<Raldalio.Application.DTOs.Users.IrdHolderDto>>(_jsonOptions);
            return envelope?.Data;
        }

        /// <summary>
        /// Builds the same kind of query as the IRD lookup, but handles a failing status in a
        /// different way.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Users.NhiHolderDto?> FindNhiHolderAsync(string nhi)
        {
            var url = $"api/users/nhi-holder?number={Uri.EscapeDataString(nhi ?? string.Empty)}";
            var request = CreateAuthenticatedRequest(HttpMethod.Get, url);
            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
            {
                // A failed read is a fault, not a null holder, and must be
                // shown rather than taken for an empty answer.
                await ValidateApiResponseAsync(response, "The NHI could not be checked against the clients already on file.");
            }
            // On success the body is read directly as the envelope, as in the IRD lookup, and a
            // missing Data comes back as null.
            var envelope = await response.Content.ReadFromJsonAsync<Raldalio.Application.DTOs.Common.ApiResponse<Raldalio.Application.DTOs.Users.NhiHolderDto>>(_jsonOptions);
            return envelope?.Data;
        }

        /// <summary>
        /// Sets which value succeeds the given one in the list. The successor choice travels in the
        /// body, and the refreshed list detail is returned.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto> SetReferenceSuccessorAsync(string key, int id, Raldalio.Application.DTOs.Admin.SetReferenceSuccessorRequest successorRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/reference-catalog/{key}/values/{id}/successor");
            request.Content = JsonContent.Create(successorRequest);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto>(response, "The pair was not changed");
        }

        /// <summary>
        /// The column name is its own path segment, so each call changes exactly one setting of one
        /// value.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto> SetReferenceSettingAsync(string key, int id, string column, Raldalio.Application.DTOs.Admin.SetReferenceSettingRequest settingRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/reference-catalog/{key}/values/{id}/settings/{column}");
            request.Content = JsonContent.Create(settingRequest);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ReferenceListDetailDto>(response, "The setting was not changed");
        }

        /// <summary>
        /// Returns the assessment settings for every service type as one payload. The update calls
        /// below return the same shape.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Admin.ServiceTypeAssessmentsDto> GetServiceTypeAssessmentsAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/reference-catalog/servicetype/assessment");
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ServiceTypeAssessmentsDto>(response, "Failed to get what assessments cover");
        }

        /// <summary>
        /// Updates one service type's assessment settings, named by id in the path, and returns the
        /// refreshed assessment payload.
        /// </summary>
        public async Task<Raldalio.Application.DTOs.Admin.ServiceTypeAssessmentsDto> UpdateServiceTypeAssessmentAsync(int serviceTypeId, Raldalio.Application.DTOs.Admin.UpdateServiceTypeAssessmentRequest updateRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/reference-catalog/servicetype/assessment/{serviceTypeId}");
            request.Content = JsonContent.Create(updateRequest);
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ServiceTypeAssessmentsDto>(response, "The settings were not saved");
        }

        public async Task<Raldalio.Application.DTOs.Admin.ServiceTypeAssessmentsDto> SetServiceTypeReissueAsync(int serviceTypeId, bool supersedes)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/reference-catalog/servicetype/assessment/{serviceTypeId}/reissue");
            // The bare flag is wrapped in SetServiceTypeReissueRequest so the body has the field
            // name the endpoint reads.
            request.Content = JsonContent.Create(new Raldalio.Application.DTOs.Admin.SetServiceTypeReissueRequest { Supersedes = supersedes });
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ServiceTypeAssessmentsDto>(response, "On re-issue was not saved");
        }

        public async Task<Raldalio.Application.DTOs.Admin.ServiceTypeAssessmentsDto> SetServiceTypeHazardAsync(int serviceTypeId, Raldalio.Core.Enums.ServicePurchase optional)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/reference-catalog/servicetype/assessment/{serviceTypeId}/hazard");
            // The ServicePurchase value is sent as the Optional field of its own request object.
            // The refreshed payload comes back as with the other setters.
            request.Content = JsonContent.Create(new Raldalio.Application.DTOs.Admin.SetServiceTypeHazardRequest { Optional = optional });
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Raldalio.Application.DTOs.Admin.ServiceTypeAssessmentsDto>(response, "The hazard assessment setting was not saved");
        }

        #endregion

        #region Permission Editor

        public async Task<PermissionEditorDto> GetPermissionEditorAsync()
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get, "api/roles/permission-editor");
            var response = await _httpClient.SendAsync(request);
            // A failing status throws with the extracted server message before the unwrap runs.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The permissions did not load"));
            // If the unwrapped payload is null, the caller gets an empty PermissionEditorDto
            // instead. Callers can read it without a null check.
            return await UnwrapApiResponseAsync<PermissionEditorDto>(response, "The permissions did not load") ?? new PermissionEditorDto();
        }
        
        /// <summary>
        /// Replaces the key set of a position in one PUT. Failures throw with the server's text.
        /// </summary>
        public async Task<KeySetResultDto> UpdatePositionKeySetAsync(int roleId, UpdateKeySetRequest updateRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/roles/{roleId}/key-set");
            request.Content = JsonContent.Create(updateRequest);
            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The permissions were not saved"));
            // A null result becomes an empty KeySetResultDto, so the return value is never null.
            return await UnwrapApiResponseAsync<KeySetResultDto>(response, "The permissions were not saved") ?? new KeySetResultDto();
        }

        /// <summary>
        /// Saves the reach of a position. Only a failing status is acted on, by throwing with the
        /// extracted message, and a successful body is not read.
        /// </summary>
        public async Task UpdatePositionReachAsync(int roleId, UpdatePositionReachRequest updateRequest)
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Put, $"api/roles/{roleId}/reach");
            request.Content = JsonContent.Create(updateRequest);
            var response = await _httpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(await ExtractErrorMessageAsync(response, "The reach was not saved"));
        }

        #endregion
}

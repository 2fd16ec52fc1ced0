/*
 * Adds to the partial API client the calls for residential houses, house sites, briefings, house
 * funds, inductions and journal review, each sent over the shared _httpClient with a request built
 * by CreateAuthenticatedRequest. Most reads follow one pattern: an authenticated GET where a 404
 * becomes null and any other response goes to UnwrapApiResponseAsync with a failure message. Most
 * writes pass a method, path, body and failure text to HouseWriteAsync and get back a
 * HouseWriteResultDto. The two fund-receipt methods build their requests by hand to set a longer
 * file-transfer timeout and to send or read raw file bytes. The methods keep no state of their own
 * between calls.
 */
using Raldalio.Core.Interfaces;
using Raldalio.Application.DTOs;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Community;
using Microsoft.Extensions.Configuration;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.IO;
using System.Net;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Polly;
using Polly.Retry;
using Microsoft.Extensions.Logging;

namespace Raldalio.Client;

public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    /// <summary>
    /// HouseFindAsync returns null when the server answers 404, and the trailing ?? turns that
    /// null, or any other null result, into a new empty list, so callers can enumerate the result
    /// without a null check.
    /// </summary>
    public async Task<List<Application.DTOs.ResidentialHouses.HouseChoiceDto>> GetHouseTeamChoicesAsync(int houseId) =>
        await HouseFindAsync<List<Application.DTOs.ResidentialHouses.HouseChoiceDto>>(
            H(houseId, "/team/choices"), "Failed to read the teams")
        ?? new List<Application.DTOs.ResidentialHouses.HouseChoiceDto>();

    /// <summary>
    /// The empty anonymous object is the whole body; the only input the server gets is the house id
    /// in the path.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> BringHouseTeamUpToDateAsync(int houseId) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/team/up-to-date"), new { }, "The house team was not brought up to date");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SetHouseTeamAsync(
        int houseId, Application.DTOs.ResidentialHouses.SetHouseTeamRequest request) =>
        HouseWriteAsync(HttpMethod.Put, H(houseId, "/team"), request, "The house team was not changed");

    /// <summary>
    /// Formats the id with the invariant culture and appends rest unchanged, so S(7, "/notes")
    /// gives "api/residential/house-sites/7/notes" and S(7) gives the site's own path with no
    /// trailing slash.
    /// </summary>
    private static string S(int siteId, string rest = "") =>
        string.Format(CultureInfo.InvariantCulture, "api/residential/house-sites/{0}", siteId) + rest;

    public async Task<Application.DTOs.ResidentialHouses.SiteDto> GetHouseSiteAsync(int siteId)
    {
        // This repeats the HouseFindAsync pattern for the site path.
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, S(siteId)));
        // The 404 check runs before UnwrapApiResponseAsync, so a missing site comes back as null
        // and only the other statuses reach the unwrap with its failure message.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<Application.DTOs.ResidentialHouses.SiteDto>(response, "Failed to read the site");
    }

    /// <summary>
    /// Creation posts to the collection path written out in full, because S always puts a site id
    /// into the path it builds.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> CreateHouseSiteAsync(
        Application.DTOs.ResidentialHouses.SaveSiteRequest request) =>
        HouseWriteAsync(HttpMethod.Post, "api/residential/house-sites", request, "The site was not added");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SaveHouseSiteAsync(
        int siteId, Application.DTOs.ResidentialHouses.SaveSiteRequest request) =>
        HouseWriteAsync(HttpMethod.Put, S(siteId), request, "The site was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> AddHouseToSiteAsync(
        int siteId, Application.DTOs.ResidentialHouses.SiteHouseRequest request) =>
        HouseWriteAsync(HttpMethod.Post, S(siteId, "/houses"), request, "The house was not put on the site");

    /// <summary>
    /// Removal is a POST to a "/remove" path with an empty body, not an HTTP DELETE; the note,
    /// room, stay, absence and fund-entry removals below follow the same POST-to-action-path style.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> RemoveHouseFromSiteAsync(int siteId, int houseId) =>
        HouseWriteAsync(HttpMethod.Post, S(siteId, "/houses/" + N(houseId) + "/remove"), new { }, "The house was not taken off the site");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SetSiteStaffingAsync(
        int siteId, Application.DTOs.ResidentialHouses.SaveSiteStaffingRequest request) =>
        HouseWriteAsync(HttpMethod.Put, S(siteId, "/staffing"), request, "The staffing was not saved");

    /// <summary>
    /// Goes through HouseFindAsync, so a site whose notes are not found gives null rather than a
    /// failure.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.HouseNotesDto> GetSiteNotesAsync(int siteId) =>
        HouseFindAsync<Application.DTOs.ResidentialHouses.HouseNotesDto>(S(siteId, "/notes"), "Failed to read the site notes");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> AddSiteNoteAsync(
        int siteId, Application.DTOs.ResidentialHouses.SaveHouseNoteRequest request) =>
        HouseWriteAsync(HttpMethod.Post, S(siteId, "/notes"), request, "The note was not added");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SaveSiteNoteAsync(
        int siteId, int noteId, Application.DTOs.ResidentialHouses.SaveHouseNoteRequest request) =>
        HouseWriteAsync(HttpMethod.Put, S(siteId, "/notes/" + N(noteId)), request, "The note was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> DeleteSiteNoteAsync(int siteId, int noteId) =>
        HouseWriteAsync(HttpMethod.Post, S(siteId, "/notes/" + N(noteId) + "/delete"), new { }, "The note was not deleted");

    /// <summary>
    /// Reads through SendJsonAsync with a null body instead of HouseFindAsync, so a 404 here is not
    /// turned into null.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.EntryBriefingDto> GetEntryBriefingAsync() =>
        SendJsonAsync<Application.DTOs.ResidentialHouses.EntryBriefingDto>(HttpMethod.Get, "api/residential/briefing", null, "Failed to read the briefing");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> AcknowledgeEntryBriefingItemAsync(Application.DTOs.ResidentialHouses.BriefingReceiptRequest request) =>
        HouseWriteAsync(HttpMethod.Post, "api/residential/briefing/receipts", request, "It was not marked as read");

    /// <summary>
    /// The resident's client id goes into the path below the house, and the request body carries
    /// the own-staff details.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SetOwnStaffAsync(
        int houseId, int clientId, Application.DTOs.ResidentialHouses.SaveOwnStaffRequest request) =>
        HouseWriteAsync(HttpMethod.Put, H(houseId, "/residents/" + N(clientId) + "/own-staff"), request, "Their own staff was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> AddHouseRoomAsync(
        int houseId, Application.DTOs.ResidentialHouses.SaveRoomRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/rooms"), request, "The room was not added");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SaveHouseRoomAsync(
        int houseId, int roomId, Application.DTOs.ResidentialHouses.SaveRoomRequest request) =>
        HouseWriteAsync(HttpMethod.Put, H(houseId, "/rooms/" + N(roomId)), request, "The room was not saved");

    /// <summary>
    /// Unlike the note delete, the room delete sends a HouseReasonRequest body along with its POST.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> DeleteHouseRoomAsync(
        int houseId, int roomId, Application.DTOs.ResidentialHouses.HouseReasonRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/rooms/" + N(roomId) + "/delete"), request, "The room was not deleted");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> AssignHouseRoomAsync(
        int houseId, int roomId, Application.DTOs.ResidentialHouses.AssignRoomRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/rooms/" + N(roomId) + "/assign"), request, "The room was not assigned");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> UnassignHouseRoomAsync(
        int houseId, int roomId, Application.DTOs.ResidentialHouses.UnassignRoomRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/rooms/" + N(roomId) + "/unassign"), request, "The room was not freed");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> PlaceResidentAsync(
        int houseId, Application.DTOs.ResidentialHouses.PlaceResidentRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/residents"), request, "The resident was not placed");

    /// <summary>
    /// The placement id fills the "/stays/" segment; exit, move, correct and remove all act on that
    /// stay rather than on the resident.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> ExitResidentAsync(
        int houseId, int placementId, Application.DTOs.ResidentialHouses.ExitResidentRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/stays/" + N(placementId) + "/exit"), request, "The exit was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> MoveResidentAsync(
        int houseId, int placementId, Application.DTOs.ResidentialHouses.MoveResidentRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/stays/" + N(placementId) + "/move"), request, "The move was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> CorrectStayAsync(
        int houseId, int placementId, Application.DTOs.ResidentialHouses.CorrectStayRequest request) =>
        HouseWriteAsync(HttpMethod.Put, H(houseId, "/stays/" + N(placementId)), request, "The stay was not corrected");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> RemoveStayAsync(
        int houseId, int placementId, Application.DTOs.ResidentialHouses.HouseReasonRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/stays/" + N(placementId) + "/remove"), request, "The stay was not removed");

    /// <summary>
    /// The path nests three ids, house, then stay, then checklist item, and the tick is sent as a
    /// PUT to that item.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> TickMoveInChecklistAsync(
        int houseId, int placementId, int itemId, Application.DTOs.ResidentialHouses.ChecklistTickRequest request) =>
        HouseWriteAsync(HttpMethod.Put, H(houseId, "/stays/" + N(placementId) + "/checklist/" + N(itemId)), request, "The checklist was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> RecordAbsenceAsync(
        int houseId, Application.DTOs.ResidentialHouses.SaveAbsenceRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/absences"), request, "The absence was not recorded");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> CorrectAbsenceAsync(
        int houseId, int absenceId, Application.DTOs.ResidentialHouses.SaveAbsenceRequest request) =>
        HouseWriteAsync(HttpMethod.Put, H(houseId, "/absences/" + N(absenceId)), request, "The absence was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> MarkAbsenceReturnedAsync(
        int houseId, int absenceId, Application.DTOs.ResidentialHouses.AbsenceReturnedRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/absences/" + N(absenceId) + "/returned"), request, "The return was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> DeleteAbsenceAsync(
        int houseId, int absenceId, Application.DTOs.ResidentialHouses.HouseReasonRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/absences/" + N(absenceId) + "/delete"), request, "The absence was not deleted");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> AddHouseStaffAsync(
        int houseId, Application.DTOs.ResidentialHouses.AddStaffRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/staff"), request, "They were not added to the house");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> EndHouseStaffAsync(
        int houseId, int stintId, Application.DTOs.ResidentialHouses.EndStaffRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/staff/" + N(stintId) + "/end"), request, "The end was not saved");

    /// <summary>
    /// Shared read helper: the class constraint on T is what lets it return null for a 404.
    /// </summary>
    private async Task<T> HouseFindAsync<T>(string url, string failure) where T : class
    {
        var response = await _httpClient.SendAsync(CreateAuthenticatedRequest(HttpMethod.Get, url));
        // Only a 404 maps to null; every other status, success or failure, is passed on to
        // UnwrapApiResponseAsync with the caller's failure text.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<T>(response, failure);
    }

    public Task<Application.DTOs.ResidentialHouses.HouseNotesDto> GetHouseNotesAsync(int houseId) =>
        HouseFindAsync<Application.DTOs.ResidentialHouses.HouseNotesDto>(
            H(houseId, "/notes"), "Failed to read the house notes");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> AddHouseNoteAsync(
        int houseId, Application.DTOs.ResidentialHouses.SaveHouseNoteRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/notes"), request, "The note was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SaveHouseNoteAsync(
        int houseId, int noteId, Application.DTOs.ResidentialHouses.SaveHouseNoteRequest request) =>
        HouseWriteAsync(HttpMethod.Put, H(houseId, "/notes/" + N(noteId)), request, "The note was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> DeleteHouseNoteAsync(int houseId, int noteId) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/notes/" + N(noteId) + "/delete"), new { }, "The note was not deleted");

    public Task<Application.DTOs.ResidentialHouses.HouseBriefingDto> GetHouseBriefingAsync(int houseId) =>
        HouseFindAsync<Application.DTOs.ResidentialHouses.HouseBriefingDto>(
            H(houseId, "/briefing"), "Failed to read the briefing");

    /// <summary>
    /// Organisation-wide, so the path is written out in full and carries no house id.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.BriefingLookbackDto> GetOrganisationBriefingLookbackAsync() =>
        HouseFindAsync<Application.DTOs.ResidentialHouses.BriefingLookbackDto>(
            "api/residential/briefing-lookback", "Failed to read the briefing look-back");

    /// <summary>
    /// The number of days goes in the query string and the body is an empty object; the
    /// new-starters setting below works the same way on its own path.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SaveOrganisationNotesLookbackAsync(int days) =>
        HouseWriteAsync(HttpMethod.Put, "api/residential/briefing-lookback/notes?days=" + N(days), new { },
            "The briefing look-back was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SaveOrganisationNewStarterDaysAsync(int days) =>
        HouseWriteAsync(HttpMethod.Put, "api/residential/briefing-lookback/new-starters?days=" + N(days), new { },
            "The new starters' look-back was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> AcknowledgeBriefingItemAsync(
        int houseId, Application.DTOs.ResidentialHouses.BriefingReceiptRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/briefing/receipts"), request, "It was not marked as read");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SaveBriefingLookbackAsync(
        int houseId, Application.DTOs.ResidentialHouses.BriefingLookbackRequest request) =>
        HouseWriteAsync(HttpMethod.Put, H(houseId, "/briefing-settings"), request, "The look-back was not saved");

    /// <summary>
    /// Incidents are read through SendJsonAsync, so unlike the HouseFindAsync reads a 404 here is
    /// not mapped to null.
    /// </summary>
    public Task<List<Application.DTOs.ResidentialHouses.HouseIncidentDto>> GetHouseIncidentsAsync(int houseId) =>
        SendJsonAsync<List<Application.DTOs.ResidentialHouses.HouseIncidentDto>>(HttpMethod.Get, H(houseId, "/incidents"), null, "Failed to read the incidents");

    public Task<Application.DTOs.ResidentialHouses.BriefingGateDto> GetBriefingGateAsync() =>
        SendJsonAsync<Application.DTOs.ResidentialHouses.BriefingGateDto>(HttpMethod.Get, "api/residential/briefing-gate", null, "Failed to read the briefing gate");

    /// <summary>
    /// The flag is written as the lowercase literal "true" or "false" rather than through
    /// bool.ToString, which would give "True" or "False"; for example roleId 3 with on set gives
    /// ".../briefing-gate/3?on=true".
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SetBriefingGateAsync(int roleId, bool on) =>
        HouseWriteAsync(HttpMethod.Put, "api/residential/briefing-gate/" + N(roleId) + "?on=" + (on ? "true" : "false"), new { }, "The briefing gate was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SetBriefingNotesAsync(int roleId, bool on) =>
        HouseWriteAsync(HttpMethod.Put, "api/residential/briefing-gate/" + N(roleId) + "/notes?on=" + (on ? "true" : "false"), new { }, "The house notes setting was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SetEveryHouseAsync(int roleId, bool on) =>
        HouseWriteAsync(HttpMethod.Put, "api/residential/briefing-gate/" + N(roleId) + "/every-house?on=" + (on ? "true" : "false"), new { }, "The houses setting was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseFundDto> GetHouseFundAsync(int houseId) =>
        HouseFindAsync<Application.DTOs.ResidentialHouses.HouseFundDto>(H(houseId, "/fund"), "Failed to read the house fund");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> SetUpHouseFundAsync(int houseId, Application.DTOs.ResidentialHouses.FundSetupRequest request) =>
        HouseWriteAsync(HttpMethod.Put, H(houseId, "/fund/setup"), request, "The fund set-up was not saved");

    /// <summary>
    /// A POST with an empty body that returns a FundReferenceDto, so it goes through SendJsonAsync
    /// rather than HouseWriteAsync.
    /// </summary>
    public Task<Application.DTOs.ResidentialHouses.FundReferenceDto> RevealHouseFundReferenceAsync(int houseId) =>
        SendJsonAsync<Application.DTOs.ResidentialHouses.FundReferenceDto>(
            HttpMethod.Post, H(houseId, "/fund/setup/reveal-reference"), new { }, "The bank reference was not revealed");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> AddHouseFundEntryAsync(int houseId, Application.DTOs.ResidentialHouses.FundEntryRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/fund/entries"), request, "The entry was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> CorrectHouseFundEntryAsync(int houseId, int entryId, Application.DTOs.ResidentialHouses.FundCorrectRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/fund/entries/" + N(entryId) + "/correct"), request, "The correction was not saved");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> ReverseHouseFundEntryAsync(int houseId, int entryId, Application.DTOs.ResidentialHouses.HouseReasonRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/fund/entries/" + N(entryId) + "/reverse"), request, "The entry was not reversed");

    public Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> RemoveHouseFundReceiptAsync(int houseId, int receiptId, Application.DTOs.ResidentialHouses.HouseReasonRequest request) =>
        HouseWriteAsync(HttpMethod.Post, H(houseId, "/fund/receipts/" + N(receiptId) + "/remove"), request, "The receipt was not removed");

    /// <summary>
    /// Uploads one receipt file for a fund entry as multipart form data and unwraps the
    /// HouseWriteResultDto from the response.
    /// </summary>
    public async Task<Application.DTOs.ResidentialHouses.HouseWriteResultDto> AddHouseFundReceiptAsync(
        int houseId, int entryId, string fileName, string contentType, byte[] content)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post, H(houseId, "/fund/entries/" + N(entryId) + "/receipts"));
        // File transfers get their own per-request timeout taken from
        // HttpConfig.FileTransferTimeoutSeconds, set through the request's options rather than on
        // the shared client.
        request.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        var form = new MultipartFormDataContent();
        var file = new ByteArrayContent(content);
        // A null, empty or whitespace content type falls back to application/octet-stream; a
        // non-blank value that is not a valid media type makes the MediaTypeHeaderValue
        // constructor throw before anything is sent.
        file.Headers.ContentType = new MediaTypeHeaderValue(string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
        // The part goes in under the form field named by MailFileField, and fileName becomes the
        // file name in that part's content disposition.
        form.Add(file, MailFileField, fileName);
        request.Content = form;
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<Application.DTOs.ResidentialHouses.HouseWriteResultDto>(response, "The receipt was not added");
    }

    public async Task<Application.DTOs.ResidentialHouses.FundReceiptFileDto> DownloadHouseFundReceiptAsync(int houseId, int receiptId)
    {
        // Downloads take the same longer file-transfer timeout as the upload.
        var request = CreateAuthenticatedRequest(HttpMethod.Get, H(houseId, "/fund/receipts/" + N(receiptId) + "/file"));
        request.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        var response = await _httpClient.SendAsync(request);
        // Any non-success status, 404 included, throws an ApiException carrying the status code;
        // this method never returns null.
        if (!response.IsSuccessStatusCode)
            throw new ApiException("The receipt could not be opened.", null, response.StatusCode, false, null, null);
        // The file name is the encoded filename* value when present, else the plain filename with
        // its surrounding quotes trimmed, else "receipt"; for example a header of attachment;
        // filename="a b.pdf" gives a b.pdf.
        var disposition = response.Content.Headers.ContentDisposition;
        return new Application.DTOs.ResidentialHouses.FundReceiptFileDto
        {
            Bytes = await response.Content.ReadAsByteArrayAsync(),
            FileName = disposition?.FileNameStar ?? disposition?.FileName?.Trim('"') ?? "receipt",
            ContentType = response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream"
        };
    }

    public async Task<Application.DTOs.Inductions.InductionPersonDto> GetInductionPersonAsync(int userId)
    {
        // The user id is formatted with the invariant culture, as in S.
        var request = CreateAuthenticatedRequest(HttpMethod.Get,
            string.Format(CultureInfo.InvariantCulture, "api/inductions/people/{0}", userId));
        var response = await _httpClient.SendAsync(request);
        // There is no 404 check here, so a missing person goes to UnwrapApiResponseAsync like any
        // other response.
        return await UnwrapApiResponseAsync<Application.DTOs.Inductions.InductionPersonDto>(
            response, "Failed to read this person's induction");
    }

    public Task<Application.DTOs.Inductions.InductionMoveResultDto> StartInductionAsync(
        Application.DTOs.Inductions.StartInductionRequest body) =>
        SendInductionAsync(HttpMethod.Post, "api/inductions", body, "The induction was not started");

    public Task<Application.DTOs.Inductions.InductionMoveResultDto> ChangeInductionPersonAsync(
        int inductionId, Application.DTOs.Inductions.ChangeInductionPersonRequest body) =>
        SendInductionAsync(HttpMethod.Put,
            string.Format(CultureInfo.InvariantCulture, "api/inductions/{0}/people", inductionId), body,
            "The change was not saved");

    public Task<Application.DTOs.Inductions.InductionMoveResultDto> StopInductionAsync(
        int inductionId, Application.DTOs.Inductions.StopInductionRequest body) =>
        SendInductionAsync(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/inductions/{0}/stop", inductionId), body,
            "The induction was not stopped");

    /// <summary>
    /// Shared by the start, change and stop induction calls: the body is serialised as JSON and the
    /// response is unwrapped as an InductionMoveResultDto with the caller's failure message.
    /// </summary>
    private async Task<Application.DTOs.Inductions.InductionMoveResultDto> SendInductionAsync<T>(
        HttpMethod method, string path, T body, string failure)
    {
        var request = CreateAuthenticatedRequest(method, path);
        // JsonContent.Create serialises the body using T, the body's declared type.
        request.Content = JsonContent.Create(body);
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<Application.DTOs.Inductions.InductionMoveResultDto>(
            response, failure);
    }

    public async Task<Application.DTOs.Plan.HoldBackJournalResultDto> HoldBackJournalAsync(int journalId)
    {
        var request = CreateAuthenticatedRequest(HttpMethod.Post,
            $"api/journal-review/{journalId}/hold-back");
        // The hold-back request carries an empty JSON object; the journal id in the path is the
        // only input.
        request.Content = JsonContent.Create(new { });
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<Application.DTOs.Plan.HoldBackJournalResultDto>(
            response, "The entry was not held back");
    }

    public async Task<Application.DTOs.Plan.JournalPhotoDto> GetJournalPhotoAsync(int photoId)
    {
        // Any ApiException from the send or the unwrap, apart from a ConnectivityException,
        // becomes a null photo; a ConnectivityException, or an exception of any other type, still
        // reaches the caller.
        try
        {
            var request = CreateAuthenticatedRequest(HttpMethod.Get,
                $"api/journal-photos/{photoId}");
            var response = await _httpClient.SendAsync(request);
            return await UnwrapApiResponseAsync<Application.DTOs.Plan.JournalPhotoDto>(
                response, "The photo could not be opened");
        }
        catch (ApiException ex) when (ex is not ConnectivityException)
        {
            return null;
        }
    }

    public async Task<Application.DTOs.Plan.JournalReviewDetailDto> GetJournalForReviewAsync(int journalId)
    {
        // anyStatus=true is sent on every call, so the entry is requested whatever its review
        // status.
        var request = CreateAuthenticatedRequest(HttpMethod.Get,
            $"api/journal-review/{journalId}?anyStatus=true");
        var response = await _httpClient.SendAsync(request);
        // A 404 returns null before the unwrap, as in HouseFindAsync.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
        return await UnwrapApiResponseAsync<Application.DTOs.Plan.JournalReviewDetailDto>(
            response, "The entry did not load");
    }

    public async Task<Application.DTOs.Plan.JournalComposerDto> GetJournalComposerAsync(int clientId)
    {
        // Formats the client id with the invariant culture; no 404 check follows, so every
        // response is unwrapped, with a failure message that names the goals.
        var request = CreateAuthenticatedRequest(HttpMethod.Get,
            string.Format(CultureInfo.InvariantCulture, "api/clients/{0}/plan/journal-composer", clientId));
        var response = await _httpClient.SendAsync(request);
        return await UnwrapApiResponseAsync<Application.DTOs.Plan.JournalComposerDto>(response, "The goals did not load");
    }
}

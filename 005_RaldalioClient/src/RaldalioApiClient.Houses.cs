/*
 * Builds relative URLs under the residential houses route and sends authenticated HTTP requests
 * that read and change house records and their registers: assets, belongings, maintenance tasks
 * and completions, utilities, trades, hazards, the evacuation plan and layout, damage reports,
 * fire logs and codes. Most writes pass a method, a path made by H and N, a request body and a
 * failure message to HouseWriteAsync, which forwards them to SendJsonAsync typed as
 * HouseWriteResultDto. File uploads go through HouseUploadAsync as a multipart POST, and
 * DownloadHouseFileAsync returns raw bytes with a file name and media type. Both file paths set a
 * longer per-request timeout. GetHouseAsync maps a 404 to null, and Q adds an optional search term
 * to candidate lookups.
 */
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using Raldalio.Application.DTOs.ResidentialHouses;

namespace Raldalio.Client;

/// <summary>
/// Client for the housing remit.
/// </summary>
public partial class RaldalioApiClient
{
    // ── ops register: assets, belongings ─────────────────────────────

    /// <summary>Download a photo or report document.</summary>
    public async Task<FundReceiptFileDto?> DownloadHouseFileAsync(int houseId, int fileId)
    {
        // The path is built by H and N, so houseId 12 and fileId 7 give
        // "api/residential/houses/12/files/7". The request comes from CreateAuthenticatedRequest,
        // the same factory the upload helper uses.
        var req = CreateAuthenticatedRequest(HttpMethod.Get, H(houseId, "/files/" + N(fileId)));
        // The file-transfer timeout is attached as an option on this one request under
        // HttpConfig.TimeoutOption, so the shared _httpClient settings are left untouched and only
        // the transfer gets the longer limit. HouseUploadAsync sets the same option the same way.
        req.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        // The response is handled here instead of through UnwrapApiResponseAsync because the body
        // is read below as raw bytes, not turned into a typed result.
        var response = await _httpClient.SendAsync(req);
        // IsSuccessStatusCode is true only for statuses 200 to 299, so a redirect left unfollowed,
        // a 404 or a 500 all take the throwing branch. The method therefore either throws or
        // returns a filled DTO. It never returns null, despite the nullable return type.
        if (!response.IsSuccessStatusCode)
        {
            // The status code goes into the exception, so a caller can tell a missing file (404)
            // from a refused one (403) while the message stays the same MailFileNotOpened text.
            throw new ApiException(MailFileNotOpened, statusCode: response.StatusCode);
        }
        // The server may send no Content-Disposition header, so disposition can be null, and each
        // use below is null-conditional.
        var disposition = response.Content.Headers.ContentDisposition;
        // The file name is picked in order: the extended filename* value, which .NET has already
        // decoded, then the plain filename with surrounding double quotes trimmed, then the
        // MailFileField constant. For example, a header of attachment; filename="plan.pdf" with no
        // filename* gives "plan.pdf". The media type falls back to application/octet-stream when
        // Content-Type is missing. ReadAsByteArrayAsync buffers the whole body in memory, so a
        // large file is held in full in the returned Bytes.
        return new FundReceiptFileDto
        {
            Bytes = await response.Content.ReadAsByteArrayAsync(),
            FileName = disposition?.FileNameStar ?? disposition?.FileName?.Trim('"') ?? MailFileField,
            ContentType = response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream",
        };
    }

    /// <summary>File upload, shared by the photos and the documents.</summary>
    private async Task<HouseWriteResultDto?> HouseUploadAsync(
        string url, string fileName, string contentType, byte[] content, string failure)
    {
        // The url arrives already built by H. Callers are the hazard photo, completion invoice,
        // evacuation plan document, layout and damage document methods, and all of them use POST.
        var req = CreateAuthenticatedRequest(HttpMethod.Post, url);
        // This is the same per-request timeout as the download, so a slow upload of a large photo
        // or report is not cut off by the default limit.
        req.Options.Set(HttpConfig.TimeoutOption, TimeSpan.FromSeconds(HttpConfig.FileTransferTimeoutSeconds));
        // All uploads use a multipart body, which carries the file name and its media type
        // alongside the bytes.
        var form = new MultipartFormDataContent();
        // The byte array becomes the single file part. An empty array still produces a part with
        // no content.
        var file = new ByteArrayContent(content);
        // A null, empty or whitespace content type falls back to application/octet-stream. Any
        // other value is passed as it stands, and MediaTypeHeaderValue throws a FormatException
        // for a value that is not a bare type/subtype such as image/jpeg. That happens before any
        // request is sent.
        file.Headers.ContentType = new MediaTypeHeaderValue(
            string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
        // The part is named by MailFileField, and the caller's fileName goes into that part's
        // Content-Disposition. The same constant is the download's fallback file name.
        form.Add(file, MailFileField, fileName);
        // The form becomes the request content only after the part is added, so the request
        // carries the complete multipart body when it is sent.
        req.Content = form;
        // The send is awaited inside the argument list, then UnwrapApiResponseAsync turns the
        // response into a HouseWriteResultDto, with the caller's failure text used on failure.
        // This is the same result type the JSON writes return through HouseWriteAsync.
        return await UnwrapApiResponseAsync<HouseWriteResultDto>(
            await _httpClient.SendAsync(req), failure);
    }

    /// <summary>Add an asset.</summary>
    public Task<HouseWriteResultDto?> AddHouseAssetAsync(int houseId, SaveHouseItemRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/assets"), request, "The asset was not added");

    /// <summary>Save an asset.</summary>
    public Task<HouseWriteResultDto?> SaveHouseAssetAsync(int houseId, int assetId, SaveHouseItemRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/assets/" + N(assetId)), request, "The asset was not saved");

    /// <summary>Take an asset off the register.</summary>
    public Task<HouseWriteResultDto?> RemoveHouseAssetAsync(int houseId, int assetId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/assets/" + N(assetId) + "/remove"), request,
            "The asset was not taken off the register");

    /// <summary>Log an asset event.</summary>
    public Task<HouseWriteResultDto?> AddHouseAssetEventAsync(int houseId, int assetId, ItemEventRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/assets/" + N(assetId) + "/events"), request, "The event was not logged");

    /// <summary>Delete an asset event.</summary>
    public Task<HouseWriteResultDto?> DeleteHouseAssetEventAsync(int houseId, int assetId, int eventId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/assets/" + N(assetId) + "/events/" + N(eventId) + "/delete"),
            request, "The event was not deleted");

    /// <summary>Add a belonging.</summary>
    public Task<HouseWriteResultDto?> AddHouseBelongingAsync(int houseId, SaveHouseItemRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/belongings"), request, "The belonging was not added");

    /// <summary>Save a belonging.</summary>
    public Task<HouseWriteResultDto?> SaveHouseBelongingAsync(int houseId, int belongingId, SaveHouseItemRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/belongings/" + N(belongingId)), request, "The belonging was not saved");

    /// <summary>Take a belonging off the register.</summary>
    public Task<HouseWriteResultDto?> RemoveHouseBelongingAsync(int houseId, int belongingId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/belongings/" + N(belongingId) + "/remove"), request,
            "The belonging was not taken off the register");

    /// <summary>Log a belonging event.</summary>
    public Task<HouseWriteResultDto?> AddHouseBelongingEventAsync(int houseId, int belongingId, ItemEventRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/belongings/" + N(belongingId) + "/events"), request, "The event was not logged");

    /// <summary>Delete a belonging event.</summary>
    public Task<HouseWriteResultDto?> DeleteHouseBelongingEventAsync(int houseId, int belongingId, int eventId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/belongings/" + N(belongingId) + "/events/" + N(eventId) + "/delete"),
            request, "The event was not deleted");

    // ── ops register: maintenance ────────────────────────────────────

    /// <summary>Raise a task.</summary>
    public Task<HouseWriteResultDto?> AddHouseTaskAsync(int houseId, SaveMaintenanceTaskRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/maintenance"), request, "The task was not added");

    /// <summary>Save a task.</summary>
    public Task<HouseWriteResultDto?> SaveHouseTaskAsync(int houseId, int taskId, SaveMaintenanceTaskRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/maintenance/" + N(taskId)), request, "The task was not saved");

    /// <summary>Flag a task as being actioned.</summary>
    public Task<HouseWriteResultDto?> StartHouseTaskAsync(int houseId, int taskId)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/maintenance/" + N(taskId) + "/start"), new { }, "The task was not started");

    /// <summary>Complete a task and record the work.</summary>
    public Task<HouseWriteResultDto?> CompleteHouseTaskAsync(int houseId, int taskId, CompleteTaskRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/maintenance/" + N(taskId) + "/complete"), request, "The task was not completed");

    /// <summary>Cancel a task.</summary>
    public Task<HouseWriteResultDto?> CancelHouseTaskAsync(int houseId, int taskId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/maintenance/" + N(taskId) + "/cancel"), request, "The task was not cancelled");

    /// <summary>Reactivate a cancelled task.</summary>
    public Task<HouseWriteResultDto?> ReactivateHouseTaskAsync(int houseId, int taskId, ReactivateTaskRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/maintenance/" + N(taskId) + "/reactivate"), request,
            "The task was not reactivated");

    /// <summary>Save a booking.</summary>
    public Task<HouseWriteResultDto?> BookHouseTaskAsync(int houseId, int taskId, BookTaskRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/maintenance/" + N(taskId) + "/booking"), request, "The booking was not saved");

    /// <summary>Delete a task.</summary>
    public Task<HouseWriteResultDto?> DeleteHouseTaskAsync(int houseId, int taskId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/maintenance/" + N(taskId) + "/delete"), request, "The task was not deleted");

    /// <summary>Correct a completion.</summary>
    public Task<HouseWriteResultDto?> CorrectHouseCompletionAsync(
        int houseId, int taskId, int completionId, CompleteTaskRequest request)
        => HouseWriteAsync(
            HttpMethod.Put, H(houseId, "/maintenance/" + N(taskId) + "/completions/" + N(completionId)),
            request, "The completion was not saved");

    /// <summary>Delete a completion.</summary>
    public Task<HouseWriteResultDto?> DeleteHouseCompletionAsync(
        int houseId, int taskId, int completionId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/maintenance/" + N(taskId) + "/completions/" + N(completionId) + "/delete"),
            request, "The completion was not deleted");

    /// <summary>Attach an invoice to a completion.</summary>
    public Task<HouseWriteResultDto?> AddHouseInvoiceAsync(
        int houseId, int taskId, int completionId, string fileName, string contentType, byte[] content)
        => HouseUploadAsync(
            H(houseId, "/maintenance/" + N(taskId) + "/completions/" + N(completionId) + "/invoice"),
            fileName, contentType, content, "The invoice was not added");

    /// <summary>Remove an invoice.</summary>
    public Task<HouseWriteResultDto?> RemoveHouseInvoiceAsync(
        int houseId, int taskId, int completionId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/maintenance/" + N(taskId) + "/completions/" + N(completionId) + "/invoice/remove"),
            request, "The invoice was not removed");

    // ── ops register: utilities ──────────────────────────────────────

    /// <summary>Add a utility.</summary>
    public Task<HouseWriteResultDto?> AddHouseUtilityAsync(int houseId, SaveUtilityRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/utilities"), request, "The utility was not added");

    /// <summary>Save a utility.</summary>
    public Task<HouseWriteResultDto?> SaveHouseUtilityAsync(int houseId, int utilityId, SaveUtilityRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/utilities/" + N(utilityId)), request, "The utility was not saved");

    /// <summary>Delete a utility.</summary>
    public Task<HouseWriteResultDto?> DeleteHouseUtilityAsync(int houseId, int utilityId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/utilities/" + N(utilityId) + "/delete"), request, "The utility was not deleted");

    /// <summary>Add a trade.</summary>
    public Task<HouseWriteResultDto?> AddHouseTradeAsync(int houseId, SaveTradeRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/trades"), request, "The trade was not added");

    /// <summary>Save a trade.</summary>
    public Task<HouseWriteResultDto?> SaveHouseTradeAsync(int houseId, int tradeId, SaveTradeRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/trades/" + N(tradeId)), request, "The trade was not saved");

    /// <summary>Delete a trade.</summary>
    public Task<HouseWriteResultDto?> DeleteHouseTradeAsync(int houseId, int tradeId, HouseReasonRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/trades/" + N(tradeId) + "/delete"), request, "The trade was not deleted");

    // ── ops register: hazards ────────────────────────────────────────

    /// <summary>Raise a hazard.</summary>
    public Task<HouseWriteResultDto?> RaiseHouseHazardAsync(int houseId, SaveHazardRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/hazards"), request, "The hazard was not raised");

    /// <summary>Save a hazard.</summary>
    public Task<HouseWriteResultDto?> SaveHouseHazardAsync(int houseId, int hazardId, SaveHazardRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/hazards/" + N(hazardId)), request, "The hazard was not saved");

    /// <summary>Add a review.</summary>
    public Task<HouseWriteResultDto?> ReviewHouseHazardAsync(int houseId, int hazardId, ReviewHazardRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/hazards/" + N(hazardId) + "/reviews"), request, "The review was not saved");

    /// <summary>Close a hazard.</summary>
    public Task<HouseWriteResultDto?> CloseHouseHazardAsync(int houseId, int hazardId, CloseHazardRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/hazards/" + N(hazardId) + "/close"), request, "The hazard was not closed");

    /// <summary>Reopen.</summary>
    public Task<HouseWriteResultDto?> ReopenHouseHazardAsync(int houseId, int hazardId, HouseReasonRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/hazards/" + N(hazardId) + "/reopen"), request, "The hazard was not reopened");

    /// <summary>Delete a hazard.</summary>
    public Task<HouseWriteResultDto?> DeleteHouseHazardAsync(int houseId, int hazardId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/hazards/" + N(hazardId) + "/delete"), request, "The hazard was not deleted");

    /// <summary>Add a photo.</summary>
    public Task<HouseWriteResultDto?> AddHouseHazardPhotoAsync(
        int houseId, int hazardId, string fileName, string contentType, byte[] content)
        => HouseUploadAsync(
            H(houseId, "/hazards/" + N(hazardId) + "/photos"), fileName, contentType, content, "The photo was not added");

    /// <summary>Delete a photo.</summary>
    public Task<HouseWriteResultDto?> DeleteHouseHazardPhotoAsync(int houseId, int hazardId, int fileId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/hazards/" + N(hazardId) + "/photos/" + N(fileId) + "/delete"),
            request, "The photo was not deleted");

    // ── ops register: evacuation plan ────────────────────────────────

    /// <summary>Save the plan.</summary>
    public Task<HouseWriteResultDto?> SaveHousePlanAsync(int houseId, SaveEvacuationPlanRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/evacuation-plan"), request, "The plan was not saved");

    /// <summary>Review the plan.</summary>
    public Task<HouseWriteResultDto?> ReviewHousePlanAsync(int houseId, ReviewPlanRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/evacuation-plan/reviews"), request, "The review was not saved");

    /// <summary>Add a document.</summary>
    public Task<HouseWriteResultDto?> AddHousePlanDocumentAsync(int houseId, string fileName, string contentType, byte[] content)
        => HouseUploadAsync(
            H(houseId, "/evacuation-plan/document"), fileName, contentType, content, "The document was not added");

    /// <summary>Remove the document.</summary>
    public Task<HouseWriteResultDto?> RemoveHousePlanDocumentAsync(int houseId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/evacuation-plan/document/remove"), request, "The document was not removed");

    /// <summary>Add a layout.</summary>
    public Task<HouseWriteResultDto?> AddHouseLayoutAsync(int houseId, string fileName, string contentType, byte[] content)
        => HouseUploadAsync(H(houseId, "/layout"), fileName, contentType, content, "The layout was not added");

    /// <summary>Remove the layout.</summary>
    public Task<HouseWriteResultDto?> RemoveHouseLayoutAsync(int houseId, HouseReasonRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/layout/remove"), request, "The layout was not removed");

    // ── ops register: damage ────────────────────────────────────────────

    /// <summary>Report damage.</summary>
    public Task<HouseWriteResultDto?> ReportHouseDamageAsync(int houseId, SaveDamageReportRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/damage"), request, "The damage was not reported");

    /// <summary>Save a report.</summary>
    public Task<HouseWriteResultDto?> SaveHouseDamageAsync(int houseId, int reportId, SaveDamageReportRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/damage/" + N(reportId)), request, "The report was not saved");

    /// <summary>Save the booking.</summary>
    public Task<HouseWriteResultDto?> BookHouseDamageAsync(int houseId, int reportId, BookDamageRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/damage/" + N(reportId) + "/booking"), request, "The visit was not saved");

    /// <summary>Record the repair.</summary>
    public Task<HouseWriteResultDto?> RepairHouseDamageAsync(int houseId, int reportId, RepairDamageRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/damage/" + N(reportId) + "/repair"), request, "The repair was not saved");

    /// <summary>Add a document.</summary>
    public Task<HouseWriteResultDto?> AddHouseDamageDocumentAsync(
        int houseId, int reportId, string fileName, string contentType, byte[] content)
        => HouseUploadAsync(
            H(houseId, "/damage/" + N(reportId) + "/documents"), fileName, contentType, content, "The document was not added");

    /// <summary>Delete a report.</summary>
    public Task<HouseWriteResultDto?> DeleteHouseDamageAsync(int houseId, int reportId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/damage/" + N(reportId) + "/delete"), request, "The report was not deleted");

    // ── ops register: fire checks ───────────────────────────────────────

    /// <summary>Log a fire safety entry.</summary>
    public Task<HouseWriteResultDto?> AddHouseFireLogAsync(int houseId, SaveFireLogRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/fire-logs"), request, "The record was not saved");

    /// <summary>Save an entry.</summary>
    public Task<HouseWriteResultDto?> SaveHouseFireLogAsync(int houseId, int logId, SaveFireLogRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/fire-logs/" + N(logId)), request, "The record was not saved");

    /// <summary>Delete an entry.</summary>
    public Task<HouseWriteResultDto?> DeleteHouseFireLogAsync(int houseId, int logId, HouseReasonRequest request)
        => HouseWriteAsync(
            HttpMethod.Post, H(houseId, "/fire-logs/" + N(logId) + "/delete"), request, "The record was not deleted");

    // ── ops register: codes ─────────────────────────────────────────────

    /// <summary>Reveal a code.</summary>
    public Task<CodeRevealDto?> RevealHouseCodeAsync(int houseId, string slot)
        => SendJsonAsync<CodeRevealDto>(
            HttpMethod.Post, H(houseId, "/codes/" + Uri.EscapeDataString(slot) + "/reveal"),
            new { }, "The code was not revealed");

    /// <summary>Save the codes.</summary>
    public Task<HouseWriteResultDto?> SaveHouseCodesAsync(int houseId, SaveCodesRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/codes"), request, "The codes were not saved");

    /// <summary>
    /// Builds every house-scoped path. The house id is formatted with the invariant culture so no
    /// culture-specific digits or separators can appear, and rest is appended unchanged, so it must
    /// start with "/" or a "?" query. For example, H(12, "/assets/" + N(5)) gives
    /// "api/residential/houses/12/assets/5", and H(12) gives the house's own path used by
    /// GetHouseAsync and SaveHouseAsync. The result is relative, with no leading slash.
    /// </summary>
    private static string H(int houseId, string rest = "")
        => string.Format(CultureInfo.InvariantCulture, "api/residential/houses/{0}", houseId) + rest;

    /// <summary>
    /// Formats an id with the invariant culture for use as a path segment. No range check is made:
    /// 0 gives "0" and -3 gives "-3", both sent as they stand.
    /// </summary>
    private static string N(int id)
        => id.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns an empty string for a null, empty or whitespace term, so no query string is added.
    /// Otherwise it trims the term, escapes it and prefixes "?q=": "  ann lee " becomes
    /// "?q=ann%20lee". Callers append it as the last part of the URL, after the path.
    /// </summary>
    private static string Q(string? q)
        => string.IsNullOrWhiteSpace(q) ? "" : "?q=" + Uri.EscapeDataString(q.Trim());

    /// <summary>
    /// A thin wrapper that fixes the result type for all house writes. The body may be null.
    /// StartHouseTaskAsync, which has no payload, passes an empty anonymous object instead, and the
    /// reads pass null straight to SendJsonAsync.
    /// </summary>
    private Task<HouseWriteResultDto?> HouseWriteAsync(
        HttpMethod method, string url, object? body, string failure)
        => SendJsonAsync<HouseWriteResultDto>(method, url, body, failure);

    // ── reads ────────────────────────────────────────────────────────

    /// <summary>The houses overview.</summary>
    public Task<HousesCentreDto?> GetHousesCentreAsync()
        => SendJsonAsync<HousesCentreDto>(HttpMethod.Get, "api/residential/houses", null, "Failed to read the houses");

    /// <summary>One house, or null when it is not found.</summary>
    public async Task<HouseDto?> GetHouseAsync(int houseId)
    {
        // The request is sent here rather than through SendJsonAsync so the status can be checked
        // before the body is unwrapped.
        var response = await _httpClient.SendAsync(
            CreateAuthenticatedRequest(HttpMethod.Get, H(houseId)));
        // Only a 404 becomes null, so a caller can tell "no such house" apart from other failures.
        // Those still go to UnwrapApiResponseAsync with the failure message.
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return null;
        // Any status other than 404, success included, is handed to UnwrapApiResponseAsync, which
        // produces the HouseDto or handles the failure using the given text.
        return await UnwrapApiResponseAsync<HouseDto>(response, "Failed to read the house");
    }

    /// <summary>A house's history.</summary>
    public Task<List<HouseHistoryRowDto>?> GetHouseHistoryAsync(int houseId)
        => SendJsonAsync<List<HouseHistoryRowDto>>(HttpMethod.Get, H(houseId, "/history"), null, "Failed to read the house history");

    /// <summary>Residents who could live here.</summary>
    public Task<List<HouseCandidateDto>?> GetHouseResidentCandidatesAsync(int houseId, string? q)
        => SendJsonAsync<List<HouseCandidateDto>>(HttpMethod.Get, H(houseId, "/residents/candidates" + Q(q)), null, "Failed to search");

    /// <summary>Staff who could work here.</summary>
    public Task<List<HouseCandidateDto>?> GetHouseStaffCandidatesAsync(int houseId, string? q)
        => SendJsonAsync<List<HouseCandidateDto>>(HttpMethod.Get, H(houseId, "/staff/candidates" + Q(q)), null, "Failed to search");

    /// <summary>People fit to lead.</summary>
    public Task<List<HousePersonDto>?> GetHouseLeaderCandidatesAsync(string? q)
        => SendJsonAsync<List<HousePersonDto>>(HttpMethod.Get, "api/residential/candidates/leaders" + Q(q), null, "Failed to search");

    /// <summary>People fit to manage.</summary>
    public Task<List<HousePersonDto>?> GetSiteManagerCandidatesAsync(int siteId, string? q)
        => SendJsonAsync<List<HousePersonDto>>(
            HttpMethod.Get, S(siteId, "/manager-candidates" + Q(q)), null, "Failed to search");

    // ── writes ───────────────────────────────────────────────────────

    /// <summary>Add a house that did not exist before.</summary>
    public Task<HouseWriteResultDto?> CreateHouseAsync(SaveHouseRequest request)
        => HouseWriteAsync(HttpMethod.Post, "api/residential/houses", request, "The house was not added");

    /// <summary>Edit a house's details. Adding one is a separate act.</summary>
    public Task<HouseWriteResultDto?> SaveHouseAsync(int houseId, SaveHouseRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId), request, "The house details were not saved");

    /// <summary>Save its address.</summary>
    public Task<HouseWriteResultDto?> SaveHouseAddressAsync(int houseId, HouseAddressDto address)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/address"), address, "The address was not saved");

    /// <summary>Set or change who lives here.</summary>
    public Task<HouseWriteResultDto?> SaveHouseTenancyAsync(int houseId, SaveTenancyRequest request)
        => HouseWriteAsync(HttpMethod.Put, H(houseId, "/tenancy"), request, "The tenancy was not saved");

    /// <summary>Close a house, giving the reason.</summary>
    public Task<HouseWriteResultDto?> CloseHouseAsync(int houseId, HouseReasonRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/close"), request, "The house was not closed");

    /// <summary>Reopen a house, giving the reason.</summary>
    public Task<HouseWriteResultDto?> ReopenHouseAsync(int houseId, HouseReasonRequest request)
        => HouseWriteAsync(HttpMethod.Post, H(houseId, "/reopen"), request, "The house was not reopened");

    /// <summary>The house's team plan.</summary>
    public Task<HouseTeamPlanDto?> GetHouseTeamPlanAsync(int houseId)
        => HouseFindAsync<HouseTeamPlanDto>(H(houseId, "/team/plan"), "Failed to read the house team");
}

/*
 * Typed calls for the meetings API: each extension method on IRaldalioApiClient builds a relative
 * route, picks the HTTP verb and body, and passes them with a user-facing failure message to
 * SendJsonAsync. Request objects or multipart forms go out, and the shared client turns the reply
 * into DTOs; nothing is kept between calls. Routes cover meetings, items, questions, tables,
 * question banks, the host desk and screen, rosters, and play endpoints that take a participant
 * token instead of a meeting id. Only GetMeetingPictureAsync catches failures; the other methods
 * here leave any exception from SendJsonAsync to the caller.
 */
using System.Net.Http;
using Raldalio.Application.DTOs.Meetings;

namespace Raldalio.Client.Meetings;

public static class MeetingsApi
{
    /// <summary>
    /// Some routes below spell out "api/meetings/..." in full (venue, banks, play, roster/mine), so
    /// changing this prefix does not move them.
    /// </summary>
    private const string Base = "api/meetings";

    /// <summary>
    /// A GET carries no body, so null is passed in the body slot.
    /// </summary>
    public static Task<List<MeetingRowDto>> GetMeetingsAsync(this IRaldalioApiClient api)
        => api.SendJsonAsync<List<MeetingRowDto>>(HttpMethod.Get, Base, null, "The meetings could not be loaded");
    /// <summary>
    /// The id is appended to the prefix, so id 7 requests api/meetings/7.
    /// </summary>
    public static Task<MeetingDetailDto> GetMeetingAsync(this IRaldalioApiClient api, int id)
        => api.SendJsonAsync<MeetingDetailDto>(HttpMethod.Get, $"{Base}/{id}", null, "The meeting could not be loaded");
    /// <summary>
    /// Create posts to the collection and Update puts to the item route, both with the same request
    /// type and both returning the saved detail.
    /// </summary>
    public static Task<MeetingDetailDto> CreateMeetingAsync(this IRaldalioApiClient api, SaveMeetingRequest r)
        => api.SendJsonAsync<MeetingDetailDto>(HttpMethod.Post, Base, r, "The meeting was not saved");
    public static Task<MeetingDetailDto> UpdateMeetingAsync(this IRaldalioApiClient api, int id, SaveMeetingRequest r)
        => api.SendJsonAsync<MeetingDetailDto>(HttpMethod.Put, $"{Base}/{id}", r, "The meeting was not saved");
    /// <summary>
    /// The address string is wrapped in a MeetingVenueRequest and sent to the venue route, which is
    /// not tied to a meeting id.
    /// </summary>
    public static Task<MeetingVenueDto> MeetingVenueFromAddressAsync(this IRaldalioApiClient api, string address)
        => api.SendJsonAsync<MeetingVenueDto>(HttpMethod.Post, "api/meetings/venue", new MeetingVenueRequest { Address = address }, "The address was not set");
    /// <summary>
    /// With andLater true, id 7 becomes api/meetings/7?andLater=true; otherwise the query is left
    /// off. The overload without a type argument is used because no reply body is read.
    /// </summary>
    public static Task DeleteMeetingAsync(this IRaldalioApiClient api, int id, bool andLater = false)
        => api.SendJsonAsync(HttpMethod.Delete, andLater ? $"{Base}/{id}?andLater=true" : $"{Base}/{id}", null, "The meeting was not deleted");
    /// <summary>
    /// Items sit under their meeting, so both ids appear in item routes, as in
    /// api/meetings/7/items/3.
    /// </summary>
    public static Task<MeetingItemDto> AddMeetingItemAsync(this IRaldalioApiClient api, int id, SaveMeetingItemRequest r)
        => api.SendJsonAsync<MeetingItemDto>(HttpMethod.Post, $"{Base}/{id}/items", r, "The item was not added");
    public static Task<MeetingItemDto> UpdateMeetingItemAsync(this IRaldalioApiClient api, int id, int itemId, SaveMeetingItemRequest r)
        => api.SendJsonAsync<MeetingItemDto>(HttpMethod.Put, $"{Base}/{id}/items/{itemId}", r, "The item was not saved");
    public static Task DeleteMeetingItemAsync(this IRaldalioApiClient api, int id, int itemId)
        => api.SendJsonAsync(HttpMethod.Delete, $"{Base}/{id}/items/{itemId}", null, "The item was not removed");
    /// <summary>
    /// The whole list of ids is posted in the order given, so callers pass the full new order
    /// rather than a single move.
    /// </summary>
    public static Task ReorderMeetingItemsAsync(this IRaldalioApiClient api, int id, List<int> ids)
        => api.SendJsonAsync(HttpMethod.Post, $"{Base}/{id}/items/reorder", new ReorderRequest { Ids = ids }, "The order was not saved");
    /// <summary>
    /// The look request is posted as it is, with no wrapping.
    /// </summary>
    public static Task SetMeetingLookAsync(this IRaldalioApiClient api, int id, MeetingSlideLookRequest look)
        => api.SendJsonAsync(HttpMethod.Post, $"{Base}/{id}/look", look, "The look was not saved");

    /// <summary>
    /// Builds a multipart body holding one part named "file" with the raw bytes typed as
    /// application/octet-stream and the caller's file name; both upload calls below send this same
    /// shape.
    /// </summary>
    private static MultipartFormDataContent FileForm(string fileName, byte[] content)
    {
        var file = new ByteArrayContent(content);
        file.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
        return new MultipartFormDataContent { { file, "file", fileName } };
    }
    /// <summary>
    /// Picture routes take a "mine" segment before the id (api/meetings/mine/7/pictures), unlike
    /// the item and question routes.
    /// </summary>
    public static Task<MeetingPictureDto> AddMeetingPictureAsync(this IRaldalioApiClient api, int id, string fileName, byte[] content)
        => api.SendJsonAsync<MeetingPictureDto>(HttpMethod.Post, $"{Base}/mine/{id}/pictures", FileForm(fileName, content), "The picture was not added");
    /// <summary>
    /// Returns null instead of throwing when the load fails with ApiException, HttpRequestException
    /// or TaskCanceledException, the last of which HttpClient also raises on timeout; any other
    /// exception still propagates, and callers must allow for null.
    /// </summary>
    public static async Task<MeetingPictureContentDto?> GetMeetingPictureAsync(this IRaldalioApiClient api, int id, int pictureId)
    {
        try { return await api.SendJsonAsync<MeetingPictureContentDto>(HttpMethod.Get, $"{Base}/mine/{id}/pictures/{pictureId}", null, "The picture could not be loaded"); }
        catch (Exception ex) when (ex is ApiException or HttpRequestException or TaskCanceledException) { return null; }
    }
    /// <summary>
    /// The deck file goes to the items import route in the same multipart form as a picture.
    /// </summary>
    public static Task<MeetingImportResultDto> ImportMeetingDeckAsync(this IRaldalioApiClient api, int id, string fileName, byte[] content)
        => api.SendJsonAsync<MeetingImportResultDto>(HttpMethod.Post, $"{Base}/{id}/items/import", FileForm(fileName, content), "The PowerPoint was not brought in");

    /// <summary>
    /// Questions are nested under meeting and item, so a question route needs all three ids.
    /// </summary>
    public static Task<List<MeetingQuestionDto>> GetMeetingQuestionsAsync(this IRaldalioApiClient api, int id, int itemId) => api.SendJsonAsync<List<MeetingQuestionDto>>(HttpMethod.Get, $"{Base}/{id}/items/{itemId}/questions", null, "The questions could not be loaded");
    public static Task<MeetingQuestionDto> AddMeetingQuestionAsync(this IRaldalioApiClient api, int id, int itemId, SaveMeetingQuestionRequest r) => api.SendJsonAsync<MeetingQuestionDto>(HttpMethod.Post, $"{Base}/{id}/items/{itemId}/questions", r, "The question was not added");
    public static Task<MeetingQuestionDto> UpdateMeetingQuestionAsync(this IRaldalioApiClient api, int id, int itemId, int questionId, SaveMeetingQuestionRequest r) => api.SendJsonAsync<MeetingQuestionDto>(HttpMethod.Put, $"{Base}/{id}/items/{itemId}/questions/{questionId}", r, "The question was not saved");
    public static Task DeleteMeetingQuestionAsync(this IRaldalioApiClient api, int id, int itemId, int questionId)
        => api.SendJsonAsync(HttpMethod.Delete, $"{Base}/{id}/items/{itemId}/questions/{questionId}", null, "The question was not removed");
    public static Task ReorderMeetingQuestionsAsync(this IRaldalioApiClient api, int id, int itemId, List<int> ids)
        => api.SendJsonAsync(HttpMethod.Post, $"{Base}/{id}/items/{itemId}/questions/reorder", new ReorderRequest { Ids = ids }, "The order was not saved");
    /// <summary>
    /// The bank id goes in the route and the chosen question ids in the body; the reply lists the
    /// questions added to the item.
    /// </summary>
    public static Task<List<MeetingQuestionDto>> AddMeetingQuestionsFromBankAsync(this IRaldalioApiClient api, int id, int itemId, int bankId, List<int> questionIds)
        => api.SendJsonAsync<List<MeetingQuestionDto>>(HttpMethod.Post, $"{Base}/{id}/items/{itemId}/questions/from-bank/{bankId}", new CopyQuestionsRequest { QuestionIds = questionIds }, "The questions were not added");
    /// <summary>
    /// Same shape as the from-bank call but copies the other way, from the item into the bank.
    /// </summary>
    public static Task<List<MeetingQuestionDto>> SaveMeetingQuestionsToBankAsync(this IRaldalioApiClient api, int id, int itemId, int bankId, List<int> questionIds)
        => api.SendJsonAsync<List<MeetingQuestionDto>>(HttpMethod.Post, $"{Base}/{id}/items/{itemId}/questions/to-bank/{bankId}", new CopyQuestionsRequest { QuestionIds = questionIds }, "The questions were not saved to the bank");
    /// <summary>
    /// Adding a table sends no body; the reply carries the new table.
    /// </summary>
    public static Task<MeetingTableDto> AddMeetingTableAsync(this IRaldalioApiClient api, int id) => api.SendJsonAsync<MeetingTableDto>(HttpMethod.Post, $"{Base}/{id}/tables", null, "The table was not added");
    public static Task<MeetingTableDto> UpdateMeetingTableAsync(this IRaldalioApiClient api, int id, int tableId, SaveMeetingTableRequest r) => api.SendJsonAsync<MeetingTableDto>(HttpMethod.Put, $"{Base}/{id}/tables/{tableId}", r, "The table was not saved");
    public static Task DeleteMeetingTableAsync(this IRaldalioApiClient api, int id, int tableId) => api.SendJsonAsync(HttpMethod.Delete, $"{Base}/{id}/tables/{tableId}", null, "The table was not removed");
    /// <summary>
    /// These two spell the banks route in full, while the update and delete calls build the same
    /// prefix from Base.
    /// </summary>
    public static Task<List<MeetingQuestionBankDto>> GetQuestionBanksAsync(this IRaldalioApiClient api) => api.SendJsonAsync<List<MeetingQuestionBankDto>>(HttpMethod.Get, "api/meetings/banks", null, "The question banks could not be loaded");
    public static Task<MeetingQuestionBankDto> CreateQuestionBankAsync(this IRaldalioApiClient api, SaveQuestionBankRequest r) => api.SendJsonAsync<MeetingQuestionBankDto>(HttpMethod.Post, "api/meetings/banks", r, "The bank was not saved");
    public static Task<MeetingQuestionBankDto> UpdateQuestionBankAsync(this IRaldalioApiClient api, int bankId, SaveQuestionBankRequest r) => api.SendJsonAsync<MeetingQuestionBankDto>(HttpMethod.Put, $"{Base}/banks/{bankId}", r, "The bank was not saved");
    public static Task DeleteQuestionBankAsync(this IRaldalioApiClient api, int bankId) => api.SendJsonAsync(HttpMethod.Delete, $"{Base}/banks/{bankId}", null, "The bank was not removed");
    public static Task<List<MeetingQuestionDto>> GetBankQuestionsAsync(this IRaldalioApiClient api, int bankId) => api.SendJsonAsync<List<MeetingQuestionDto>>(HttpMethod.Get, $"{Base}/banks/{bankId}/questions", null, "The bank's questions could not be loaded");
    public static Task<MeetingQuestionDto> AddBankQuestionAsync(this IRaldalioApiClient api, int bankId, SaveMeetingQuestionRequest r) => api.SendJsonAsync<MeetingQuestionDto>(HttpMethod.Post, $"{Base}/banks/{bankId}/questions", r, "The question was not added");
    public static Task<MeetingQuestionDto> UpdateBankQuestionAsync(this IRaldalioApiClient api, int bankId, int questionId, SaveMeetingQuestionRequest r) => api.SendJsonAsync<MeetingQuestionDto>(HttpMethod.Put, $"{Base}/banks/{bankId}/questions/{questionId}", r, "The question was not saved");
    public static Task DeleteBankQuestionAsync(this IRaldalioApiClient api, int bankId, int questionId) => api.SendJsonAsync(HttpMethod.Delete, $"{Base}/banks/{bankId}/questions/{questionId}", null, "The question was not removed");
    public static Task<MeetingDeskStateDto> GetMeetingDeskAsync(this IRaldalioApiClient api, int id) => api.SendJsonAsync<MeetingDeskStateDto>(HttpMethod.Get, $"{Base}/{id}/desk", null, "The desk could not be read");
    /// <summary>
    /// Uses the same run route as RunMeetingAsync, with the action fixed to "take-ask" and the ask
    /// id set; both return the desk state after the step.
    /// </summary>
    public static Task<MeetingDeskStateDto> TakeMeetingAskAsync(this IRaldalioApiClient api, int id, int askId) => api.SendJsonAsync<MeetingDeskStateDto>(HttpMethod.Post, $"{Base}/{id}/run", new MeetingRunRequest { Action = "take-ask", AskId = askId }, "That did not work");
    /// <summary>
    /// The caller chooses the action string; item, table and text are optional and sent as null
    /// when left out.
    /// </summary>
    public static Task<MeetingDeskStateDto> RunMeetingAsync(this IRaldalioApiClient api, int id, string action, int? itemId = null, int? tableId = null, string? text = null)
        => api.SendJsonAsync<MeetingDeskStateDto>(HttpMethod.Post, $"{Base}/{id}/run", new MeetingRunRequest { Action = action, ItemId = itemId, TableId = tableId, Text = text }, "The desk did not do that");
    public static Task<MeetingScreenStateDto> GetMeetingScreenAsync(this IRaldalioApiClient api, int id) => api.SendJsonAsync<MeetingScreenStateDto>(HttpMethod.Get, $"{Base}/{id}/screen", null, "The screen could not be read");
    public static Task<MeetingResultsDto> GetMeetingResultsAsync(this IRaldalioApiClient api, int id) => api.SendJsonAsync<MeetingResultsDto>(HttpMethod.Get, $"{Base}/{id}/results", null, "The results could not be loaded");
    public static Task<List<MeetingLiveDto>> GetLiveMeetingsAsync(this IRaldalioApiClient api) => api.SendJsonAsync<List<MeetingLiveDto>>(HttpMethod.Get, "api/meetings/play/live", null, "Open meetings could not be read");
    /// <summary>
    /// Only the code is required; token and attend are sent as null unless given.
    /// </summary>
    public static Task<JoinMeetingResponse> JoinMeetingAsync(this IRaldalioApiClient api, string code, string? token = null, string? attend = null) => api.SendJsonAsync<JoinMeetingResponse>(HttpMethod.Post, "api/meetings/play/join", new JoinMeetingRequest { Code = code, Token = token, Attend = attend }, "The meeting could not be joined");
    public static Task<MeetingRosterDto> GetMeetingRosterAsync(this IRaldalioApiClient api, int id)
        => api.SendJsonAsync<MeetingRosterDto>(HttpMethod.Get, $"{Base}/{id}/roster", null, "The roster side of the meeting could not be loaded");
    public static Task<List<MeetingForManagerDto>> GetMeetingsForManagerAsync(this IRaldalioApiClient api)
        => api.SendJsonAsync<List<MeetingForManagerDto>>(HttpMethod.Get, "api/meetings/roster/mine", null, "The meetings could not be loaded");
    public static Task<MeetingRosterResultDto> SetMeetingPeopleAsync(this IRaldalioApiClient api, int id, MeetingPeopleRequest r)
        => api.SendJsonAsync<MeetingRosterResultDto>(HttpMethod.Post, $"{Base}/{id}/roster/people", r, "The people were not changed");
    /// <summary>
    /// A null or empty list sends no body; a non-empty one sends a copy of it as UserIds. The
    /// message is singular only for exactly one id, so [5] gives "They were not put on the roster"
    /// and [] gives the plural form with no body.
    /// </summary>
    public static Task<MeetingRosterResultDto> PlaceMeetingClearAsync(this IRaldalioApiClient api, int id, IReadOnlyList<int>? only = null)
        => api.SendJsonAsync<MeetingRosterResultDto>(HttpMethod.Post, $"{Base}/{id}/roster/place",
            only is { Count: > 0 } ? new MeetingPlaceRequest { UserIds = only.ToList() } : null,
            only is { Count: 1 } ? "They were not put on the roster" : "The people were not put on the roster");
    public static Task<MeetingRosterResultDto> RecordMeetingCallAsync(this IRaldalioApiClient api, int id, MeetingCallRequest r)
        => api.SendJsonAsync<MeetingRosterResultDto>(HttpMethod.Post, $"{Base}/{id}/roster/calls", r, "The call was not recorded");
    /// <summary>
    /// The keys are copied into a new list for the request body.
    /// </summary>
    public static Task<MeetingRosterResultDto> ReplaceMeetingShiftsAsync(this IRaldalioApiClient api, int id, IReadOnlyList<string> shiftKeys)
        => api.SendJsonAsync<MeetingRosterResultDto>(HttpMethod.Post, $"{Base}/{id}/roster/replace", new MeetingReplaceRequest { ShiftKeys = shiftKeys.ToList() }, "The shifts were not replaced");
    /// <summary>
    /// The random flag is the only input; which tables come out is decided by the server.
    /// </summary>
    public static Task<MeetingRosterResultDto> DealMeetingTablesAsync(this IRaldalioApiClient api, int id, bool random)
        => api.SendJsonAsync<MeetingRosterResultDto>(HttpMethod.Post, $"{Base}/{id}/roster/deal", new MeetingDealRequest { Random = random }, "The tables were not dealt");
    /// <summary>
    /// The token is escaped with Uri.EscapeDataString so characters such as '+', '&amp;' or '=' in
    /// it cannot break the query string.
    /// </summary>
    public static Task<MeetingPlayStateDto> GetMeetingPlayStateAsync(this IRaldalioApiClient api, string token) => api.SendJsonAsync<MeetingPlayStateDto>(HttpMethod.Get, "api/meetings/play/state?token=" + Uri.EscapeDataString(token), null, "The meeting could not be read");
    /// <summary>
    /// Both optionIndex and number are nullable, and the call sends whichever the caller sets,
    /// including neither.
    /// </summary>
    public static Task<MeetingPlayStateDto> AnswerMeetingQuestionAsync(this IRaldalioApiClient api, string token, int questionId, int? optionIndex, decimal? number) => api.SendJsonAsync<MeetingPlayStateDto>(HttpMethod.Post, "api/meetings/play/answer", new MeetingAnswerRequest { Token = token, QuestionId = questionId, OptionIndex = optionIndex, Number = number }, "Your answer was not taken");
    public static Task<MeetingPlayStateDto> AskMeetingMoreTimeAsync(this IRaldalioApiClient api, string token) => api.SendJsonAsync<MeetingPlayStateDto>(HttpMethod.Post, "api/meetings/play/more-time", new MeetingTokenRequest { Token = token }, "More time was not given");
    public static Task<MeetingPlayStateDto> AskMeetingHostAsync(this IRaldalioApiClient api, string token, string text) => api.SendJsonAsync<MeetingPlayStateDto>(HttpMethod.Post, "api/meetings/play/ask", new MeetingAskRequest { Token = token, Text = text }, "Your question was not sent");
    public static Task<MeetingPlayStateDto> MarkMeetingReachedAsync(this IRaldalioApiClient api, string token) => api.SendJsonAsync<MeetingPlayStateDto>(HttpMethod.Post, "api/meetings/play/reached", new MeetingTokenRequest { Token = token }, "The screen was not counted");
    /// <summary>
    /// Table number and table name are both optional and sent as given.
    /// </summary>
    public static Task<MeetingPlayStateDto> PickMeetingTableAsync(this IRaldalioApiClient api, string token, int? tableNumber, string? tableName) => api.SendJsonAsync<MeetingPlayStateDto>(HttpMethod.Post, "api/meetings/play/table", new MeetingPickTableRequest { Token = token, TableNumber = tableNumber, TableName = tableName }, "The table was not changed");
}

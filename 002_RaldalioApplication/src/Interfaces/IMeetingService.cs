using Raldalio.Application.DTOs.Meetings;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// A meeting is the children of a setting-out sheet with no client — an event rather than a
/// person's week — and each station on it is one row driving one function in the DSL tree.
/// See the meetings model.
/// </summary>
public interface IMeetingService
{
    /// <summary>
    /// The list of meetings, the rows a manager picks from.
    /// </summary>
    Task<List<MeetingRowDto>> ListAsync();
    /// <summary>
    /// Null when the id names no meeting; callers must handle that rather than expect an exception.
    /// </summary>
    Task<MeetingDetailDto?> GetAsync(int id);
    /// <summary>
    /// Create and update take the same request shape, so a field added to one reaches the other.
    /// </summary>
    Task<MeetingDetailDto> CreateAsync(SaveMeetingRequest request);
    /// <summary>
    /// The whole meeting is saved from the request; items, questions and tables have their own
    /// calls below.
    /// </summary>
    Task<MeetingDetailDto> UpdateAsync(int id, SaveMeetingRequest request);

    /// <summary>
    /// The parent's own Delete (vet 2026-07-15), and the same refusal as the
    /// sheet's: once the meeting has been run and reported into the place — its
    /// surveys played, its evaluation taken — it is no longer deletable.
    /// The meeting keeps its surveys and reports. If it is never run, the tree node
    /// goes and the parent with it. Wherever it stood is freed either way.
    /// </summary>
    /// <param name="andLater">
    /// The sheet's section "can be deleted, or it can be deleted with all others
    /// after it" (model, 2026-07-15): deleting a setting-out now also deletes
    /// the copies generated later, while the meetings it already holds refuse.
    /// </param>
    Task DeleteAsync(int id, bool andLater = false);

    /// <summary>
    /// The address becomes a latitude and a longitude here, and only here,
    /// and an unfound place is drawn rather than sent on: the
    /// place is the one fact every meeting under it shares, so a meeting
    /// that held its own copy of it would start to disagree with it.
    /// </summary>
    Task<MeetingVenueDto> VenueFromAddressAsync(MeetingVenueRequest request);

    /// <summary>
    /// Items belong to one meeting; the meeting id travels with every item call so an item id
    /// cannot be used across meetings.
    /// </summary>
    Task<MeetingItemDto> AddItemAsync(int meetingId, SaveMeetingItemRequest request);
    /// <summary>
    /// The item is named by both ids, so an item id taken from another meeting does not match.
    /// </summary>
    Task<MeetingItemDto> UpdateItemAsync(int meetingId, int itemId, SaveMeetingItemRequest request);
    /// <summary>
    /// Removing an item; its questions are reached only through the item, by meeting and item id.
    /// </summary>
    Task DeleteItemAsync(int meetingId, int itemId);

    /// <summary>Rule 14 — no magic index: an order is written down, and handed in written down.</summary>
    Task ReorderItemsAsync(int meetingId, ReorderRequest request);

    /// <summary>Four looks, "drawn as request from client site".</summary>
    Task SetSlideLookAsync(int meetingId, MeetingSlideLookRequest request);

    /// <summary>
    /// Questions are scoped by meeting and item together, so the same question id under another
    /// item does not match.
    /// </summary>
    Task<List<MeetingQuestionDto>> ListQuestionsAsync(int meetingId, int itemId);
    /// <summary>
    /// Adds a question to one item; bank questions arrive through the copy call instead.
    /// </summary>
    Task<MeetingQuestionDto> AddQuestionAsync(int meetingId, int itemId, SaveMeetingQuestionRequest request);
    /// <summary>
    /// The question is named by all three ids, so each level must agree.
    /// </summary>
    Task<MeetingQuestionDto> UpdateQuestionAsync(int meetingId, int itemId, int questionId, SaveMeetingQuestionRequest request);
    /// <summary>
    /// Removes one question from one item of one meeting.
    /// </summary>
    Task DeleteQuestionAsync(int meetingId, int itemId, int questionId);
    /// <summary>
    /// The new order is handed in written down, as with items, rather than derived from positions.
    /// </summary>
    Task ReorderQuestionsAsync(int meetingId, int itemId, ReorderRequest request);

    /// <summary>PICK — "selected are copied on to the meeting item list".</summary>
    Task<List<MeetingQuestionDto>> AddFromBankAsync(int meetingId, int itemId, int bankId, CopyQuestionsRequest request);

    // ---- Stations on the meeting --------------------------------

    Task<MeetingTableDto> AddTableAsync(int meetingId);
    /// <summary>
    /// A table is added empty and shaped afterwards through this update.
    /// </summary>
    Task<MeetingTableDto> UpdateTableAsync(int meetingId, int tableId, SaveMeetingTableRequest request);
    /// <summary>
    /// Removing one table from the meeting named beside it.
    /// </summary>
    Task DeleteTableAsync(int meetingId, int tableId);

    // ---- Banks (the bank is the master of its copies) ----------

    Task<List<MeetingQuestionBankDto>> ListBanksAsync();
    /// <summary>
    /// Banks are the master of their copies; create and update share one request shape.
    /// </summary>
    Task<MeetingQuestionBankDto> CreateBankAsync(SaveQuestionBankRequest request);
    /// <summary>
    /// Changing a bank does not reach questions already copied onto meetings through the copy
    /// calls.
    /// </summary>
    Task<MeetingQuestionBankDto> UpdateBankAsync(int bankId, SaveQuestionBankRequest request);
    /// <summary>
    /// Deleting the bank that owns the master questions.
    /// </summary>
    Task DeleteBankAsync(int bankId);

    /// <summary>
    /// The questions held in one bank, the list the pick copies from.
    /// </summary>
    Task<List<MeetingQuestionDto>> ListBankQuestionsAsync(int bankId);
    /// <summary>
    /// Bank questions use the same save request as meeting questions, so a question can move either
    /// way without conversion.
    /// </summary>
    Task<MeetingQuestionDto> AddBankQuestionAsync(int bankId, SaveMeetingQuestionRequest request);
    /// <summary>
    /// The question is named by bank and id together.
    /// </summary>
    Task<MeetingQuestionDto> UpdateBankQuestionAsync(int bankId, int questionId, SaveMeetingQuestionRequest request);
    /// <summary>
    /// Removes one question from the bank only.
    /// </summary>
    Task DeleteBankQuestionAsync(int bankId, int questionId);

    /// <summary>ADD-BANK — "the group of meeting items is saved to the question bank".</summary>
    Task<List<MeetingQuestionDto>> SaveToBankAsync(int meetingId, int itemId, int bankId, CopyQuestionsRequest request);

    /// <summary>
    /// What a run recorded and every tap showed it — the ledger per item and table, each
    /// attender's responses (a second go and a second ask are more than one row), and
    /// who reached each place. Read only; the setter is what wrote it (rules 7 and 8).
    /// </summary>
    Task<MeetingResultsDto?> ResultsAsync(int meetingId);

    /// <summary>
    /// Where each attender stands in the playing right now — read only, and the setter
    /// changes nothing, which is what keeps running a player safe at the same time.
    /// </summary>
    Task<List<MeetingLiveDto>> LiveAsync();
}

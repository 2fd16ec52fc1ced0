using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Meetings;

namespace Raldalio.Client.Meetings;

/// <summary>
/// The meetings the member sits on, as the member sees them, in the same form
/// as <see cref="MeetingsApi"/> for boards and committees.
/// </summary>
/// <remarks>
/// 6.11.8 / 6.11.34: asking to open an item and taking back an ask still to
/// be heard are the member's own calls.
/// </remarks>
public static class MeetingsProperApi
{
    /// <summary>
    /// Every call below is built on this route, so it reaches only meetings the caller sits on and
    /// the caller's own notes and actions.
    /// </summary>
    private const string Mine = "api/meetings/mine";

    /// <summary>The meetings the caller sits on.</summary>
    public static Task<List<MeetingRowDto>> GetMyMeetingsAsync(this IRaldalioApiClient api) =>
        api.SendJsonAsync<List<MeetingRowDto>>(HttpMethod.Get, Mine, null,
            "Your meetings could not be loaded");

    /// <summary>One meeting the caller sits on, with the order paper as it stands.</summary>
    public static Task<MeetingDetailDto> GetMyMeetingAsync(this IRaldalioApiClient api, int id) =>
        api.SendJsonAsync<MeetingDetailDto>(HttpMethod.Get, $"{Mine}/{id}", null,
            "The meeting could not be loaded");

    /// <summary>Asks for an item of business to be put on the meeting.</summary>
    public static Task<MeetingProposalDto> ProposeMeetingItemAsync(this IRaldalioApiClient api,
        int id, ProposeItemRequest r) =>
        api.SendJsonAsync<MeetingProposalDto>(HttpMethod.Post, $"{Mine}/{id}/proposals", r,
            "Your item was not proposed");

    /// <summary>Takes back an ask still to be heard (6.11.8).</summary>
    public static Task WithdrawMeetingProposalAsync(this IRaldalioApiClient api,
        int id, int proposalId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{Mine}/{id}/proposals/{proposalId}", null,
            "Your item was not withdrawn");

    /// <summary>The chair's ruling on an ask (6.11.34).</summary>
    public static Task<MeetingProposalDto> DecideMeetingProposalAsync(this IRaldalioApiClient api,
        int id, int proposalId, DecideProposalRequest r) =>
        api.SendJsonAsync<MeetingProposalDto>(HttpMethod.Post,
            $"{Mine}/{id}/proposals/{proposalId}/decide", r,
            r.Approve ? "The item was not approved" : "The item was not declined");

    /// <summary>Saves an item the member put on the order paper (6.11.6).</summary>
    public static Task<MeetingItemDto> UpdateOwnMeetingItemAsync(this IRaldalioApiClient api,
        int id, int itemId, SaveMeetingItemRequest r) =>
        api.SendJsonAsync<MeetingItemDto>(HttpMethod.Put, $"{Mine}/{id}/items/{itemId}", r,
            "Your item was not saved");

    /// <summary>
    /// Sends the member's apologies for the meeting, with an optional note,
    /// or takes them back (6.11.8).
    /// </summary>
    public static Task SetMeetingApologiesAsync(this IRaldalioApiClient api, int id,
        bool send, string? note) =>
        api.SendJsonAsync(HttpMethod.Post, $"{Mine}/{id}/apologies",
            new ApologiesRequest { Send = send, Note = note},
            send ? "Your apologies were not sent" : "Your apologies were not taken back");

    /// <summary>Saves the minutes of an item: the discussion and the decision (6.11.11).</summary>
    public static Task SaveMeetingMinutesAsync(this IRaldalioApiClient api,
        int id, int itemId, string? discussion, string? decision) =>
        api.SendJsonAsync(HttpMethod.Put, $"{Mine}/{id}/items/{itemId}/minutes",
            new SaveItemMinutesRequest { Discussion = discussion, Decision = decision},
            "The minutes were not saved");

    /// <summary>Adds an action to the meeting (6.11.36).</summary>
    public static Task<MeetingActionDto> AddMeetingActionAsync(this IRaldalioApiClient api,
        int id, SaveMeetingActionRequest r) =>
        api.SendJsonAsync<MeetingActionDto>(HttpMethod.Post, $"{Mine}/{id}/actions", r,
            "The action was not added");

    /// <summary>Saves an action on the meeting.</summary>
    public static Task<MeetingActionDto> UpdateMeetingActionAsync(this IRaldalioApiClient api,
        int id, int actionId, SaveMeetingActionRequest r) =>
        api.SendJsonAsync<MeetingActionDto>(HttpMethod.Put, $"{Mine}/{id}/actions/{actionId}", r,
            "The action was not saved");

    /// <summary>Removes an action from the meeting (6.11.36).</summary>
    public static Task DeleteMeetingActionAsync(this IRaldalioApiClient api, int id, int actionId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{Mine}/{id}/actions/{actionId}", null,
            "The action was not removed");

    /// <summary>Records what became of an arising matter at the meeting.</summary>
    /// <remarks>
    /// <paramref name="done"/> says whether the matter is done;
    /// <paramref name="newDue"/>, when given, is the new date it carries to.
    /// </remarks>
    public static Task<MeetingActionDto> MeetingArisingAsync(this IRaldalioApiClient api,
        int id, int actionId, bool done, DateTime? newDue = null) =>
        api.SendJsonAsync<MeetingActionDto>(HttpMethod.Post, $"{Mine}/{id}/arising/{actionId}",
            new ArisingRequest { Done = done, NewDueOn = newDue },
            "That was not recorded");

    /// <summary>Sends the meeting's minutes out (6.11.11).</summary>
    public static Task SendMeetingMinutesAsync(this IRaldalioApiClient api, int id) =>
        api.SendJsonAsync(HttpMethod.Post, $"{Mine}/{id}/minutes/send", null,
            "The minutes were not sent");

    /// <summary>Marks the meeting's minutes as read.</summary>
    public static Task MarkMeetingMinutesReadAsync(this IRaldalioApiClient api, int id) =>
        api.SendJsonAsync(HttpMethod.Post, $"{Mine}/{id}/minutes/read", null,
            "That was not recorded");

    /// <summary>
    /// What is on the screen at the meeting, as the member reads it: the live
    /// slide and where the meeting stands.
    /// </summary>
    public static Task<MeetingScreenStateDto> GetMyMeetingScreenAsync(this IRaldalioApiClient api,
        int id) =>
        api.SendJsonAsync<MeetingScreenStateDto>(HttpMethod.Get, $"{Mine}/{id}/screen", null,
            "The screen could not be read");

    /// <summary>
    /// Hands moving the screen on to another member, or takes it back when
    /// <paramref name="userId"/> is null (6.11.34).
    /// </summary>
    public static Task HandMeetingNextAsync(this IRaldalioApiClient api, int id,
        int? userId) =>
        api.SendJsonAsync(HttpMethod.Post, $"{Mine}/{id}/hand-next",
            new MeetingRunnerDto { UserId = userId ?? 0 },
            userId is null ? "Next was not taken back" : "Next was not handed over");

    /// <summary>Moves the meeting's screen one step on, or back (6.11.34).</summary>
    public static Task OwnerMeetingNextAsync(this IRaldalioApiClient api, int id,
        bool back = false) =>
        api.SendJsonAsync(HttpMethod.Post, $"{Mine}/{id}/next",
            new MeetingRunRequest { Action = back ? "back" : "next" },
            "The screen did not move");

    /// <summary>The actions on the member's meetings (6.11.5.1).</summary>
    public static Task<List<MeetingActionDto>> GetMyMeetingActionsAsync(this IRaldalioApiClient api) =>
        api.SendJsonAsync<List<MeetingActionDto>>(HttpMethod.Get, $"{Mine}/actions", null,
            "Your actions could not be loaded");

    /// <summary>Marks an action on the member's list done, or opens it again (6.11.5.1).</summary>
    public static Task<MeetingActionDto> CloseMeetingActionAsync(this IRaldalioApiClient api,
        int actionId, bool done) =>
        api.SendJsonAsync<MeetingActionDto>(HttpMethod.Post, $"{Mine}/actions/{actionId}/close",
            new ArisingRequest { Done = done },
            done ? "The action was not marked done" : "The action was not opened again");

    /// <summary>Every meeting the caller is a member of, with the notes taken at each.</summary>
    /// <remarks>
    /// 6.11.6.1: a note is the member's own, attached to the meeting and
    /// optionally an item of it.
    /// </remarks>
    public static Task<List<MyNotesMeetingDto>> GetMyMeetingNotesAsync(this IRaldalioApiClient api) =>
        api.SendJsonAsync<List<MyNotesMeetingDto>>(HttpMethod.Get, $"{Mine}/notes", null,
            "Your notes could not be loaded");

    /// <summary>
    /// Adds a note the member has taken: to a meeting, and optionally to one
    /// of its items.
    /// </summary>
    public static Task<MeetingNoteDto> AddMeetingNoteAsync(this IRaldalioApiClient api,
        int meetingId, int? itemId, string text) =>
        api.SendJsonAsync<MeetingNoteDto>(HttpMethod.Post, $"{Mine}/notes",
            new SaveMeetingNoteRequest { MeetingId = meetingId, ItemId = itemId, Text = text},
            "Your note was not saved");

    /// <summary>Changes the text of one of the member's notes.</summary>
    public static Task<MeetingNoteDto> UpdateMeetingNoteAsync(this IRaldalioApiClient api,
        int noteId, string text) =>
        api.SendJsonAsync<MeetingNoteDto>(HttpMethod.Put, $"{Mine}/notes/{noteId}",
            new SaveMeetingNoteRequest { Text = text},
            "Your note was not saved");

    /// <summary>Deletes one of the member's notes.</summary>
    public static Task DeleteMeetingNoteAsync(this IRaldalioApiClient api, int noteId) =>
        api.SendJsonAsync(HttpMethod.Delete, $"{Mine}/notes/{noteId}", null,
            "Your note was not deleted");
}

using System.IO;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Application.DTOs.Community;
using Microsoft.Extensions.Configuration;
using Raldalio.Core.Comms;

using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Microsoft.Extensions.Http;

namespace Raldalio.Client;

/// <summary>
/// Client for the Raldalio API server.
/// </summary>
public partial class RaldalioApiClient : ICommunityApi, IRaldalioApiClient, IReceiptVerifier, IHeldNoteSender, IHeldJournalSender
{
    // Sending out

    /// <summary>Send a test message.</summary>
    public Task<CommsTestResultDto> TestCommsAsync(TestCommsRequest request)
        => this.SendJsonAsync<CommsTestResultDto>(HttpMethod.Post, "api/comms/sends/test",
            request, failure: "The test was not sent");

    /// <summary>The test message, as copies Outlook can draft.</summary>
    public Task<CommsOutlookCopiesDto> GetCommsOutlookTestAsync(TestCommsRequest request)
        => this.SendJsonAsync<CommsOutlookCopiesDto>(HttpMethod.Post, "api/comms/sends/test/outlook",
            request, failure: "The test was not made for Outlook");

    /// <summary>Stop a send that has not finished going out.</summary>
    public Task<CommsWriteResultDto> StopCommsSendAsync(int id)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Post, CommsAt("api/comms/sends/{0}/stop", id),
            failure: "Sending was not stopped");

    /// <summary>Record someone's request to no longer hear from us.</summary>
    public Task<CommsWriteResultDto> SetCommsOptOutAsync(CommsOptOutRequest request)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Post, "api/comms/optouts",
            request, failure: "That was not saved");

    /// <summary>
    /// A send's drafted copies, in the form Outlook can take. Read only:
    /// <see cref="ReportCommsOutlookAsync"/> is what records what Outlook did.
    /// </summary>
    public Task<CommsOutlookCopiesDto> GetCommsOutlookCopiesAsync(int sendId)
        => this.SendJsonAsync<CommsOutlookCopiesDto>(HttpMethod.Get, CommsAt("api/comms/sends/{0}/outlook", sendId),
            failure: "Failed to read the copies for Outlook");

    /// <summary>Report what Outlook did with one drafted copy.</summary>
    public Task<CommsWriteResultDto> ReportCommsOutlookAsync(int sendId, int messageId, CommsOutlookResultRequest request)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Post,
            string.Format(CultureInfo.InvariantCulture, "api/comms/sends/{0}/outlook/{1}", sendId, messageId),
            request, failure: "What Outlook did was not recorded");

    // Set up to send (admin)

    /// <summary>Read how this organisation sends.</summary>
    public Task<CommsSetupDto> GetCommsSetupAsync()
        => this.SendJsonAsync<CommsSetupDto>(HttpMethod.Get, "api/comms/setup",
            failure: "Failed to read how your organisation sends");

    /// <summary>Save the sending address.</summary>
    public Task<CommsSetupResultDto> SaveCommsSenderAsync(SaveCommsSenderRequest request)
        => this.SendJsonAsync<CommsSetupResultDto>(HttpMethod.Put, "api/comms/setup/sender",
            request, failure: "The sending address was not saved");

    /// <summary>Add a sending domain.</summary>
    public Task<CommsSetupResultDto> AddCommsDomainAsync(string domain)
        => this.SendJsonAsync<CommsSetupResultDto>(HttpMethod.Post, "api/comms/setup/domains",
            new CommsDomainRequest { Domain = domain },
            failure: "The domain was not added");

    /// <summary>Check a sending domain being set up.</summary>
    public Task<CommsSetupResultDto> CheckCommsDomainAsync(string domain)
        => this.SendJsonAsync<CommsSetupResultDto>(HttpMethod.Post, "api/comms/setup/domains/check",
            new CommsDomainRequest { Domain = domain },
            failure: "The domain was not checked");

    /// <summary>Remove a sending domain.</summary>
    public Task<CommsSetupResultDto> RemoveCommsDomainAsync(string domain)
        => this.SendJsonAsync<CommsSetupResultDto>(HttpMethod.Post, "api/comms/setup/domains/remove",
            new CommsDomainRequest { Domain = domain },
            failure: "The domain was not removed");

    /// <summary>Save (or clear) the organisation's own account for texts.</summary>
    public Task<CommsSetupResultDto> SaveCommsTextAccountAsync(SaveCommsTextAccountRequest request)
        => this.SendJsonAsync<CommsSetupResultDto>(HttpMethod.Put, "api/comms/setup/text",
            request, failure: "The text account was not saved");

    /// <summary>Read the invitation's wording.</summary>
    public Task<InvitationWordingDto> GetInvitationWordingAsync()
        => this.SendJsonAsync<InvitationWordingDto>(HttpMethod.Get, "api/comms/setup/invitation",
            failure: "Failed to read the invitation's wording");

    /// <summary>Save the invitation's wording.</summary>
    public Task<InvitationWordingResultDto> SaveInvitationWordingAsync(SaveInvitationWordingRequest request)
        => this.SendJsonAsync<InvitationWordingResultDto>(HttpMethod.Put, "api/comms/setup/invitation",
            request, failure: "The invitation's wording was not saved");

    /// <summary>Send a sample invitation in the edited wording.</summary>
    public Task<CommsTestResultDto> TestInvitationWordingAsync(TestInvitationWordingRequest request)
        => this.SendJsonAsync<CommsTestResultDto>(HttpMethod.Post, "api/comms/setup/invitation/test",
            request, failure: "The test was not sent");

    /// <summary>The organisation's letters.</summary>
    public Task<List<CommsLetterDto>> ListCommsLettersAsync()
        => this.SendJsonAsync<List<CommsLetterDto>>(HttpMethod.Get, "api/comms/letters",
            failure: "Failed to read the letters");

    /// <summary>Save a letter.</summary>
    public Task<CommsWriteResultDto> SaveCommsLetterAsync(SaveCommsLetterRequest request)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Post, "api/comms/letters",
            request, failure: "The letter was not saved");

    /// <summary>Remove a letter.</summary>
    public Task<CommsWriteResultDto> RemoveCommsLetterAsync(int id)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Delete, CommsAt("api/comms/letters/{0}", id),
            failure: "The letter was not removed");

    /// <summary>Ask for help writing a letter.</summary>
    public async Task<CommsLetterAssistResultDto> AssistCommsLetterAsync(CommsLetterAssistRequest body)
    {
        // Every other write here goes through SendJsonAsync, but this one builds its own request
        // so that AsksClaude can act on the message before it is sent.
        var message = CreateAuthenticatedRequest(HttpMethod.Post, "api/comms/letters/assist");
        // The body is serialised as JSON as it stands, with no check for null first.
        message.Content = JsonContent.Create(body);
        // This has to run before SendAsync, because anything it sets on the message after sending
        // would have no effect.
        AsksClaude(message);

        var response = await _httpClient.SendAsync(message);
        // The failure text here names Raldalio rather than the action, unlike the other calls in
        // this file.
        return await UnwrapApiResponseAsync<CommsLetterAssistResultDto>(response, "Raldalio could not help with the letter");
    }

    /// <summary>Send a file up for a letter to carry.</summary>
    public async Task<CommsFileUploadResultDto> UploadCommsFileAsync(
        Raldalio.Core.Comms.CommsFileKind kind, string fileName, string? contentType, byte[] content)
    {
        // The kind goes in as its enum name, escaped, so the server has to accept the name rather
        // than the number. A value outside the enum would go in as its number instead.
        var path = "api/comms/files?kind=" + Uri.EscapeDataString(kind.ToString());

        var message = CreateAuthenticatedRequest(HttpMethod.Post, path);
        // Multipart is needed here, not JSON, because the file goes up as raw bytes with its own
        // content type and file name.
        var form = new MultipartFormDataContent();
        var part = new ByteArrayContent(content);
        // A null, empty or blank content type falls back to application/octet-stream, so the part
        // always carries a valid media type.
        part.Headers.ContentType = new MediaTypeHeaderValue(
            string.IsNullOrWhiteSpace(contentType) ? "application/octet-stream" : contentType);
        // The server reads the file from the field named by MailFileField, so that name and the
        // server's must match.
        form.Add(part, MailFileField, fileName);
        message.Content = form;

        var response = await _httpClient.SendAsync(message);
        return await UnwrapApiResponseAsync<CommsFileUploadResultDto>(response, "The file was not added");
    }

    /// <summary>Read back an organisation's own file.</summary>
    public Task<CommsFileContentDto> GetCommsFileAsync(int id)
        => this.SendJsonAsync<CommsFileContentDto>(HttpMethod.Get, CommsAt("api/comms/files/{0}", id),
            failure: "Failed to read the file");

    /// <summary>Read the organisation's letterhead.</summary>
    public Task<CommsLetterheadDto> GetCommsLetterheadAsync()
        => this.SendJsonAsync<CommsLetterheadDto>(HttpMethod.Get, "api/comms/letterhead",
            failure: "Failed to read the letterhead");

    /// <summary>The letterhead for printing.</summary>
    public Task<CommsPrintLetterheadDto> GetCommsPrintLetterheadAsync()
        => this.SendJsonAsync<CommsPrintLetterheadDto>(HttpMethod.Get, "api/comms/letterhead/print",
            failure: "Failed to read the letterhead");

    /// <summary>Save the organisation's letterhead.</summary>
    public Task<CommsWriteResultDto> SaveCommsLetterheadAsync(CommsLetterheadDto request)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Put, "api/comms/letterhead",
            request, failure: "The letterhead was not saved");

    /// <summary>Read the signature a message carries.</summary>
    public Task<CommsSignatureDto> GetCommsSignatureAsync()
        => this.SendJsonAsync<CommsSignatureDto>(HttpMethod.Get, "api/comms/signature",
            failure: "Failed to read your signature");

    /// <summary>Save the signature a message carries.</summary>
    public Task<CommsWriteResultDto> SaveCommsSignatureAsync(CommsSignatureDto request)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Put, "api/comms/signature",
            request, failure: "Your signature was not saved");

    /// <summary>Everything you have sent.</summary>
    public Task<List<CommsSendRowDto>> ListCommsSendsAsync()
        => this.SendJsonAsync<List<CommsSendRowDto>>(HttpMethod.Get, "api/comms/sends",
            failure: "Failed to read what was sent");

    /// <summary>One send, in detail.</summary>
    public Task<CommsSendDetailDto> GetCommsSendAsync(int id)
        => this.SendJsonAsync<CommsSendDetailDto>(HttpMethod.Get, CommsAt("api/comms/sends/{0}", id),
            failure: "Failed to read the send");

    /// <summary>What has come back undelivered.</summary>
    public Task<List<CommsUndeliverableDto>> ListCommsUndeliverableAsync(bool all = false)
        => this.SendJsonAsync<List<CommsUndeliverableDto>>(HttpMethod.Get, "api/comms/undeliverable" + (all ? "?all=true" : ""),
            failure: "Failed to read what did not arrive");

    /// <summary>Clear (or put back) entries in the undeliverable list.</summary>
    public Task<CommsWriteResultDto> ClearCommsUndeliverableAsync(ClearUndeliverableRequest request)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Post, "api/comms/undeliverable/clear",
            request, failure: request.Cleared ? "Nothing was cleared" : "Nothing was put back");

    // Broadcast (management)

    /// <summary>The broadcasts one has sent.</summary>
    public Task<CommsBroadcastsDto> ListCommsBroadcastsAsync()
        => this.SendJsonAsync<CommsBroadcastsDto>(HttpMethod.Get, "api/comms/broadcasts",
            failure: "Failed to read your broadcasts");

    /// <summary>One broadcast, in detail.</summary>
    public Task<CommsBroadcastDetailDto> GetCommsBroadcastAsync(int id)
        => this.SendJsonAsync<CommsBroadcastDetailDto>(HttpMethod.Get, CommsAt("api/comms/broadcasts/{0}", id),
            failure: "Failed to read the broadcast");

    /// <summary>Write a broadcast and send it.</summary>
    public Task<CommsWriteResultDto> CreateCommsBroadcastAsync(NewBroadcastRequest request)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Post, "api/comms/broadcasts",
            request, failure: "The broadcast was not sent");

    /// <summary>Withdraw a broadcast.</summary>
    public Task<CommsWriteResultDto> WithdrawCommsBroadcastAsync(int id)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Post, CommsAt("api/comms/broadcasts/{0}/withdraw", id),
            failure: "The broadcast was not withdrawn");

    /// <summary>The broadcasts sent to you.</summary>
    public Task<List<CommsShowingBroadcastDto>> ListShowingBroadcastsAsync()
        => this.SendJsonAsync<List<CommsShowingBroadcastDto>>(HttpMethod.Get, "api/comms/broadcasts/showing",
            failure: "Failed to read the broadcasts");

    /// <summary>Confirm a broadcast you have been sent.</summary>
    public Task<CommsWriteResultDto> ConfirmBroadcastAsync(int id)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Post, CommsAt("api/comms/broadcasts/{0}/confirm", id),
            failure: "Your confirmation was not saved");

    // Groups

    /// <summary>The organisation's groups.</summary>
    public Task<List<CommsGroupDto>> ListCommsGroupsAsync()
        => this.SendJsonAsync<List<CommsGroupDto>>(HttpMethod.Get, "api/comms/groups",
            failure: "Failed to read the groups");

    /// <summary>The people in a group.</summary>
    public Task<CommsGroupPeopleDto> GetCommsGroupPeopleAsync(int id)
        => this.SendJsonAsync<CommsGroupPeopleDto>(HttpMethod.Get, CommsAt("api/comms/groups/{0}/people", id),
            failure: "Failed to read who is in the group");

    /// <summary>Create a group.</summary>
    public Task<CommsWriteResultDto> CreateCommsGroupAsync(NewCommsGroupRequest request)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Post, "api/comms/groups",
            request, failure: "The group was not saved");

    /// <summary>Change a group.</summary>
    public Task<CommsWriteResultDto> ChangeCommsGroupAsync(int id, ChangeCommsGroupRequest request)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Put, CommsAt("api/comms/groups/{0}", id),
            request, failure: "The group was not changed");

    /// <summary>Tidy a group.</summary>
    public Task<CommsWriteResultDto> TidyCommsGroupAsync(int id)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Post, CommsAt("api/comms/groups/{0}/tidy", id),
            failure: "The group was not tidied");

    /// <summary>Delete a group.</summary>
    public Task<CommsWriteResultDto> DeleteCommsGroupAsync(int id)
        => this.SendJsonAsync<CommsWriteResultDto>(HttpMethod.Delete, CommsAt("api/comms/groups/{0}", id),
            failure: "The group was not deleted");

    // -----------------------------------------------------------------
    // Community — chat between an organisation's members.
    // -----------------------------------------------------------------

    /// <summary>
    /// Send one community call and unwrap its answer. A poll gets its own,
    /// longer timeout and is never retried.
    /// </summary>
    private async Task<T> CommunityAsync<T>(
        HttpMethod method,
        string url,
        object? body,
        string failure,
        bool poll = false,
        CancellationToken cancel = default)
    {
        // The authenticated request is built fresh for every call, because an HttpRequestMessage
        // cannot be sent twice.
        var message = CreateAuthenticatedRequest(method, url);
        // With no body, the request goes without content, which a GET or DELETE needs.
        if (body is not null) message.Content = JsonContent.Create(body);

        // Only calls that ask the server to wait are marked as polls, so ordinary calls keep the
        // shared timeout and retry policy.
        if (poll)
        {
            // A poll waits longer than the usual timeout, so it gets its own;
            // set on the request only, so other calls keep their limits.
            message.Options.Set(HttpConfig.TimeoutOption, PollTimeout);
            // A poll is never retried. A retry would start another long wait on top of the first,
            // and a poll that comes back empty is routine, not a failure.
            message.Options.Set(HttpConfig.NoRetryOption, true);
        }

        // The cancel token reaches SendAsync, so a caller can drop a long poll without waiting for
        // it to time out.
        var response = await _httpClient.SendAsync(message, cancel);
        return await UnwrapApiResponseAsync<T>(response, failure);
    }

    /// <summary>
    /// As for <see cref="CommunityAsync{T}(HttpMethod, string, object?, string, bool, CancellationToken)"/>,
    /// but a 404 answers null rather than failing.
    /// </summary>
    private async Task<T?> CommunityOrNullAsync<T>(
        HttpMethod method, string url, string failure, bool poll = false,
        CancellationToken cancel = default)
        where T : class
    {
        try
        {
            // The failure text and poll settings pass straight through, so a read that may return
            // null behaves the same as CommunityAsync in every other way.
            return await CommunityAsync<T>(method, url, null, failure, poll, cancel);
        }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            // Only a 404 becomes null. Any other status, or a cancellation, still throws to the
            // caller.
            return null;
        }
    }

    /// <summary>The same answer for every change that has nothing to come back but its outcome.</summary>
    private Task<CommunityResultDto> CommunityWriteAsync(
        HttpMethod method, string url, object? body, string failure)
        => CommunityAsync<CommunityResultDto>(method, url, body, failure);

    /// <summary>
    /// Build a query string from name/value pairs, leaving out null and empty
    /// values; times go in round-trip form.
    /// </summary>
    private static string Q(params (string Name, object? Value)[] pairs)
    {
        // Only null values and empty strings are left out. Zero and false are kept, so Q(("limit",
        // 0), ("wait", 5)) gives "?limit=0&wait=5", and a blank string such as " " is still sent.
        var parts = pairs
            .Where(p => p.Value is not null and not string { Length: 0 })
            .Select(p => p.Name + "=" +
                Uri.EscapeDataString(p.Value is DateTime time
                    ? time.ToString("o", CultureInfo.InvariantCulture)
                    : Convert.ToString(p.Value, CultureInfo.InvariantCulture)!));
        // Joining with "&" happens after the nulls are dropped, so no stray separators are left
        // behind.
        var query = string.Join("&", parts);
        // An empty query adds nothing at all rather than a lone "?", so callers can append Q to
        // any path.
        return query.Length == 0 ? "" : "?" + query;
    }

    /// <summary>Who you are in Community.</summary>
    public Task<CommunityMeDto> GetCommunityMeAsync()
        => CommunityAsync<CommunityMeDto>(HttpMethod.Get, Cm + "me", null, failure: "Could not open Community");

    /// <summary>Change your own Community settings.</summary>
    public Task<CommunityResultDto> SaveCommunityMySettingsAsync(SaveMySettingsRequest request)
        => CommunityWriteAsync(HttpMethod.Put, Cm + "me/settings", request, "That was not saved");

    /// <summary>
    /// Check for news in the community since the point given by the token.
    /// </summary>
    /// <param name="waitSeconds">
    /// How long the server may hold the call open if there is no news yet.
    /// Zero answers straight away.
    /// </param>
    public Task<CommunityPulseDto> GetCommunityPulseAsync(
        string token, int waitSeconds, CancellationToken cancel = default)
        => CommunityAsync<CommunityPulseDto>(HttpMethod.Get, Cm + "pulse" + Q(
            ("token", token),
            ("wait", waitSeconds)), null, failure: "Could not check for new messages",
            // Only a call that waits needs the longer timeout.
            poll: waitSeconds > 0, cancel: cancel);

    /// <summary>Look for people in the community.</summary>
    public Task<List<CommunityPersonDto>> SearchCommunityPeopleAsync(string? search)
        => CommunityAsync<List<CommunityPersonDto>>(HttpMethod.Get, Cm + "people" + Q(("search", search)),
            null, failure: "Could not look for people");

    /// <summary>Your friends and friend requests.</summary>
    public Task<CommunityFriendsDto> GetCommunityFriendsAsync()
        => CommunityAsync<CommunityFriendsDto>(HttpMethod.Get, Cm + "friends", null, failure: "Could not read your friends");

    /// <summary>Ask the person to be friends.</summary>
    public Task<CommunityResultDto> SendCommunityFriendRequestAsync(int participantId)
        => CommunityWriteAsync(HttpMethod.Post, Cm + "friends/requests",
            new FriendRequestRequest { ParticipantId = participantId }, "The friend request was not sent");

    /// <summary>
    /// The answer picks the last path segment, accept or decline. No body is sent, so the
    /// friendship id alone names the request.
    /// </summary>
    public Task<CommunityResultDto> RespondToCommunityFriendRequestAsync(int friendshipId, bool accept)
        => CommunityWriteAsync(HttpMethod.Post, $"{Cm}friends/{friendshipId}/{(accept ? "accept" : "decline")}",
            null, "That was not saved");

    /// <summary>
    /// This uses the friendship id, not the other person's participant id.
    /// </summary>
    public Task<CommunityResultDto> EndCommunityFriendshipAsync(int friendshipId)
        => CommunityWriteAsync(HttpMethod.Delete, $"{Cm}friends/{friendshipId}", null, "The friendship was not ended");

    /// <summary>Block the person.</summary>
    public Task<CommunityResultDto> BlockCommunityPersonAsync(int participantId)
        => CommunityWriteAsync(HttpMethod.Post, $"{Cm}blocks/{participantId}", null, "They were not blocked");

    /// <summary>
    /// This uses the participant id, the same as BlockCommunityPersonAsync, so block and unblock
    /// take the same kind of id.
    /// </summary>
    public Task<CommunityResultDto> UnblockCommunityPersonAsync(int participantId)
        => CommunityWriteAsync(HttpMethod.Delete, $"{Cm}blocks/{participantId}", null, "They were not unblocked");

    // Chats — between two people.

    /// <summary>Every chat.</summary>
    public Task<List<CommunityChatDto>> ListCommunityChatsAsync()
        => CommunityAsync<List<CommunityChatDto>>(HttpMethod.Get, Cm + "chats", null, failure: "Could not read your chats");

    /// <summary>Open the chat with the person.</summary>
    public Task<CommunityResultDto> OpenCommunityChatAsync(int otherParticipantId)
        => CommunityWriteAsync(HttpMethod.Post, $"{Cm}chats/with/{otherParticipantId}",
            null, "The chat did not open");

    /// <summary>
    /// A page of the chat's messages — after or before a given one — waiting a while
    /// for new ones when asked; null when the chat is not found.
    /// </summary>
    public Task<CommunityDirectPageDto?> GetCommunityChatAsync(
        int chatId, long? after, int waitSeconds = 0, CancellationToken cancel = default,
        long? before = default, int limit = 0)
        => CommunityOrNullAsync<CommunityDirectPageDto>(HttpMethod.Get,
            $"{Cm}chats/{chatId}" + Q(
                ("after", after), ("before", before),
                ("limit", limit), ("wait", waitSeconds)),
            failure: "Could not read the chat", poll: waitSeconds > 0, cancel: cancel);

    /// <summary>Send the person a message.</summary>
    public Task<CommunityResultDto> SendCommunityDirectAsync(int chatId, PostCommunityMessageRequest request)
        => CommunityWriteAsync(HttpMethod.Post, $"{Cm}chats/{chatId}/messages", request, "The message was not sent");

    /// <summary>Remove your own message.</summary>
    public Task<CommunityResultDto> DeleteCommunityDirectAsync(int chatId, long messageId)
        => CommunityWriteAsync(HttpMethod.Delete, $"{Cm}chats/{chatId}/messages/{messageId}", null, "The message was not removed");

    /// <summary>
    /// This puts to the same path that DeleteCommunityDirectAsync deletes, so only the method tells
    /// an edit from a removal.
    /// </summary>
    public Task<CommunityResultDto> EditCommunityDirectAsync(int chatId, long messageId, EditCommunityMessageRequest request)
        => CommunityWriteAsync(HttpMethod.Put, $"{Cm}chats/{chatId}/messages/{messageId}", request, "The message was not changed");

    /// <summary>Put a reaction on a message.</summary>
    public Task<CommunityResultDto> ReactToCommunityDirectAsync(int chatId, long messageId, string emoji)
        => CommunityWriteAsync(HttpMethod.Post, $"{Cm}chats/{chatId}/messages/{messageId}/reactions",
            new ReactRequest { Emoji = emoji }, "That was not saved");

    /// <summary>
    /// All the reactions in the chat at once. Fails quietly, answering an empty list.
    /// </summary>
    public async Task<List<CommunityMessageReactionsDto>> GetCommunityDirectReactionsAsync(int chatId)
    {
        // Any failure at all, including a server error, a timeout or a cancellation, is swallowed
        // here. A caller cannot tell an error from a chat with no reactions.
        try
        {
            // The failure text is only used inside the exception, which is caught below, so it
            // never reaches the user.
            return await CommunityAsync<List<CommunityMessageReactionsDto>>(
                HttpMethod.Get, $"{Cm}chats/{chatId}/reactions", null, "reactions");
        }
        catch
        {
            // A new empty list is made on each failure, so callers may change what they get back.
            return [];
        }
    }

    /// <summary>The chat's pinned messages.</summary>
    public Task<List<CommunityPinnedMessageDto>> GetCommunityDirectPinnedAsync(int chatId)
        => CommunityAsync<List<CommunityPinnedMessageDto>>(HttpMethod.Get,
            $"{Cm}chats/{chatId}/pinned", null, failure: "Could not read the pinned messages");

    /// <summary>Pin or unpin a message.</summary>
    public Task<CommunityResultDto> PinCommunityDirectAsync(int chatId, long messageId, bool pinned)
        => CommunityWriteAsync(HttpMethod.Put, $"{Cm}chats/{chatId}/messages/{messageId}/pin",
            new SetPinnedRequest { Pinned = pinned }, "That was not saved");

    /// <summary>The messages in the chat that match the text.</summary>
    public Task<List<CommunitySearchHitDto>> SearchCommunityDirectAsync(int chatId, string text)
        => CommunityAsync<List<CommunitySearchHitDto>>(HttpMethod.Get,
            $"{Cm}chats/{chatId}/search?q={Uri.EscapeDataString(text)}", null, failure: "The search did not run");

    /// <summary>Report a message for an administrator to look at.</summary>
    public Task<CommunityResultDto> ReportCommunityDirectAsync(int chatId, long messageId, CommunityReportRequest request)
        => CommunityWriteAsync(HttpMethod.Post, $"{Cm}chats/{chatId}/messages/{messageId}/report",
            request, "The report was not sent");
}

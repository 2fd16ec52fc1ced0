using Raldalio.Core.Comms;

namespace Raldalio.Application.DTOs.Comms;

/// <summary>What is stopping a send from getting through.</summary>
public sealed class CommsUndeliverableDto
{
    /// <summary>
    /// Identifies the failed message. Clearing uses these ids through
    /// ClearUndeliverableRequest.MessageIds.
    /// </summary>
    public int MessageId { get; set; }
    public CommsRecipientKind Kind { get; set; }
    public string Name { get; set; } = "";
    public string Relationship { get; set; } = "";
    public string ToAddress { get; set; } = "";
    public string Problem { get; set; } = "";
    public int SendId { get; set; }
    public DateTime At { get; set; }
    public int ProfileUserId { get; set; }
    /// <summary>How many times this was sent — copies one by one, or one copy to several
    /// addresses, which otherwise all look the same in the list.</summary>
    public int Times { get; set; }
    /// <summary>
    /// Pairs with ClearedAt and ClearedBy, which stay null until the entry is cleared.
    /// </summary>
    public CommsUndeliverableState State { get; set; }
    public string SortedNote { get; set; } = "";
    public DateTime? ClearedAt { get; set; }
    public string? ClearedBy { get; set; }
    public string Reference { get; set; } = "";
}

/// <summary>
/// Acts on several entries at once. An empty MessageIds list names nothing to change.
/// </summary>
public sealed class ClearUndeliverableRequest
{
    /// <summary>
    /// A repeated id names the same entry twice.
    /// </summary>
    public List<int> MessageIds { get; set; } = new();
    /// <summary>True marks them cleared; false puts them back on the list.</summary>
    public bool Cleared { get; set; } = true;
}

/// <summary>Broadcasts to support workers and managers, shown on their desk screen.</summary>
public sealed class CommsBroadcastsDto
{
    /// <summary>The people a broadcast could be sent to.</summary>
    public CommsAudienceDto Audience { get; set; } = new();

    /// <summary>Broadcasts you have sent, and who has confirmed.</summary>
    public List<CommsBroadcastRowDto> Mine { get; set; } = new();
}

/// <summary>
/// One broadcast as its sender sees it. Confirmed against Reached gives the read count, for example
/// 7 of 12.
/// </summary>
public sealed class CommsBroadcastRowDto
{
    public int Id { get; set; }
    public DateTime FromDate { get; set; }
    public DateTime UntilDate { get; set; }
    /// <summary>
    /// When false, Confirmed has no read confirmations to count.
    /// </summary>
    public bool ConfirmRead { get; set; }
    public string Reference { get; set; } = "";
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    /// <summary>Whole team, or the names of the teams it goes to.</summary>
    public string To { get; set; } = "";
    /// <summary>
    /// Counted out of Reached, so it should not exceed it.
    /// </summary>
    public int Confirmed { get; set; }
    public int Reached { get; set; }
    public BroadcastState State { get; set; }
    public DateTime CreatedAt { get; set; }
}

/// <summary>The people a broadcast can be sent to: everyone, teams, or groups.</summary>
public sealed class CommsAudienceDto
{
    /// <summary>Whether all staff is among the ways of sending.</summary>
    public bool Everyone { get; set; }
    /// <summary>How many people sending to everyone reaches.</summary>
    public int EveryoneCount { get; set; }
    public List<CommsAudienceTeamDto> Teams { get; set; } = new();
    /// <summary>Lists you put together, that go to whoever is on them
    /// when the letter is sent.</summary>
    public List<CommsAudienceGroupDto> Groups { get; set; } = new();
}

/// <summary>A group of people that a broadcast can be sent to.</summary>
public sealed class CommsAudienceGroupDto
{
    public int GroupId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>Whether it is shared, so others can see it but not change it.</summary>
    public bool IsShared { get; set; }
    public int Count { get; set; }
    /// <summary>How much of it falls outside your own teams — 0 when none does.</summary>
    public int Outside { get; set; }
}

/// <summary>
/// A team that can be chosen as an audience. Count is how many people sending to it reaches.
/// </summary>
public sealed class CommsAudienceTeamDto
{
    public int TeamId { get; set; }
    public string Name { get; set; } = "";
    public int Count { get; set; }
}

/// <summary>
/// The two lists split the audience by whether each person has confirmed.
/// </summary>
public sealed class CommsBroadcastDetailDto
{
    public CommsBroadcastRowDto Broadcast { get; set; } = new();
    /// <summary>In the audience but not yet confirmed — the figure that tells you
    /// who still needs to read it.</summary>
    public List<CommsReaderDto> NotConfirmed { get; set; } = new();
    public List<CommsReaderDto> Confirmed { get; set; } = new();
}

/// <summary>
/// ConfirmedAt is set for people in Confirmed and null in NotConfirmed.
/// </summary>
public sealed class CommsReaderDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = "";
    /// <summary>Which team this person is in, when it is not yours. Null for your own teams.</summary>
    public string? Team { get; set; }
    public DateTime? ConfirmedAt { get; set; }
}

/// <summary>
/// All takes precedence over TeamIds. GroupId picks a list instead of teams.
/// </summary>
public sealed class NewBroadcastRequest
{
    /// <summary>Whether to send to everyone this person can reach.</summary>
    public bool All { get; set; }
    /// <summary>The teams to send it to.
    /// Ignored when <see cref="All"/> is set.</summary>
    public List<int> TeamIds { get; set; } = new();
    /// <summary>A list that goes to whoever is on it, instead of teams.</summary>
    public int? GroupId { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    /// <summary>
    /// The last day the broadcast shows. FromDate is not taken from the request.
    /// </summary>
    public DateTime UntilDate { get; set; }
    /// <summary>Whether the desk screen asks who has read it.</summary>
    public bool ConfirmRead { get; set; }
}

/// <summary>A broadcast a worker at this desk should see — the title,
/// words, and who it is from.</summary>
public sealed class CommsShowingBroadcastDto
{
    /// <summary>
    /// Id is what a read confirmation refers to when ConfirmRead is set.
    /// </summary>
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public string By { get; set; } = "";
    public DateTime FromDate { get; set; }
    public bool ConfirmRead { get; set; }
}

// ---------------------------------------------------------------------------
// The invitation sent with a login code — what it says, how it says it.
// ---------------------------------------------------------------------------

/// <summary>The words that go with a sign-in code, for looking at and changing.</summary>
public sealed class InvitationWordingDto
{
    /// <summary>
    /// Subject, Email and Text are nullable, so a part with no saved words can be told apart from
    /// one with words.
    /// </summary>
    public string Organisation { get; set; } = "";
    public string? Subject { get; set; }
    public string? Email { get; set; }
    public string? Text { get; set; }
    public string SentBy { get; set; } = "";
    public string Link { get; set; } = "";
    /// <summary>
    /// Tells whether the wording can be sent as it stands.
    /// </summary>
    public bool Ready { get; set; }
    public string? ChangedLine { get; set; }
}

/// <summary>The new words for the invitation.</summary>
public sealed class SaveInvitationWordingRequest
{
    /// <summary>
    /// Null leaves that part unset. Each channel's words are given on their own.
    /// </summary>
    public string? Subject { get; set; }
    public string? Email { get; set; }
    public string? Text { get; set; }
}

/// <summary>What a change to the invitation came to.</summary>
public sealed class InvitationWordingResultDto
{
    /// <summary>What was wrong with it, if anything.</summary>
    public string? Problem { get; set; }
    /// <summary>
    /// Null when the change did not go through. Problem then says why.
    /// </summary>
    public InvitationWordingDto? Wording { get; set; }
}

/// <summary>Sends a copy of the invitation, filled in as a person's would be,
/// to check what it reads like.</summary>
public sealed class TestInvitationWordingRequest
{
    /// <summary>
    /// Defaults to email when no channel is given.
    /// </summary>
    public string Channel { get; set; } = "Email";
    public string? Subject { get; set; }
    public string? Email { get; set; }
    public string? Text { get; set; }
}

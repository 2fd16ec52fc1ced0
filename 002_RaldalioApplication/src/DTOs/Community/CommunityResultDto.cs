namespace Raldalio.Application.DTOs.Community;

/// <summary>
/// Every community hub command answers with one of these rather than a bare status
/// code, because the client shows the answer instead of guessing: "that room is
/// full" is the answer, a red line saying Error(400) was the communication.
/// </summary>
public sealed class CommunityResultDto
{
    /// <summary>null when it was done; otherwise why it was not.</summary>
    public string? Problem { get; set; }
    /// <summary>The room, the invitation, the entry - whichever the command made.</summary>
    public int? Id { get; set; }
    /// <summary>An entry keeps its log identity through an owner merge.</summary>
    public long? LongId { get; set; }
    /// <summary>For the people part of the answer, never a name.</summary>
    public string? Note { get; set; }
    /// <summary>
    /// Done and DoneLong leave Problem null, so Ok is true for both; only Refused sets Problem.
    /// </summary>
    public bool Ok => Problem is null;

    public static CommunityResultDto Done(int? id = null, string? note = null) =>
        new() { Id = id, Note = note };

    /// <summary>
    /// Used where the entry's id is a long; Id stays null, so the reader looks at LongId.
    /// </summary>
    public static CommunityResultDto DoneLong(long id, string? note = null) =>
        new() { LongId = id, Note = note };

    /// <summary>
    /// The problem string is shown to the person as it stands, so it should read as a sentence and
    /// not as a code.
    /// </summary>
    public static CommunityResultDto Refused(string problem) => new() { Problem = problem };
}

/// <summary>
/// Who the signed-in person is in the hub: their identity, their kind of person,
/// their eligibility and the rights of their role - answered by the server, because
/// every one of them is a reason to refuse and a client cannot be trusted to say
/// no to itself.
/// </summary>
public sealed class CommunityMeDto
{
    /// <summary>
    /// ParticipantId is the hub identity and UserId the login, so two different keys for the same
    /// person.
    /// </summary>
    public int ParticipantId { get; set; }
    public int UserId { get; set; }
    /// <summary>The name shown for this person in the hub.</summary>
    public string DisplayName { get; set; } = string.Empty;
    public string Initials { get; set; } = string.Empty;
    public string TenantName { get; set; } = string.Empty;
    /// <summary>Client · Staff · Family · Advocate.</summary>
    public string Kind { get; set; } = "Client";
    /// <summary>
    /// SuspendedUntilUtc null while IsSuspended is true leaves no end date on the suspension.
    /// </summary>
    public bool IsSuspended { get; set; }
    public DateTime? SuspendedUntilUtc { get; set; }
    public string? SuspendedReason { get; set; }
    /// <summary>
    /// OnProbation is a separate flag and does not imply IsSuspended.
    /// </summary>
    public bool OnProbation { get; set; }
    /// <summary>The community settings this person keeps about themselves
    /// (<c>CommunityParticipant</c>): online visibility, which kinds of
    /// notification the inbox shows them, and the UI language.</summary>
    public bool ShowWhenOnline { get; set; } = true;
    /// <summary>
    /// Defaults are true, so a profile with nothing saved shows every kind of notification.
    /// </summary>
    public bool NotifyFriendRequests { get; set; } = true;
    public bool NotifyJoinAnswers { get; set; } = true;
    public bool NotifyFriendMessages { get; set; } = true;
    /// <summary>The UI language: <c>en</c>, <c>fil</c>, <c>ceb</c>.</summary>
    public string Language { get; set; } = "en";
    /// <summary>The eligibility that decides what they may do: Client hosts free, Family and
    /// Advocate need the permission below, Staff may not.</summary>
    public bool CanCreateRooms { get; set; } = true;
    /// <summary>How many rooms this participant may host at once.</summary>
    public int RoomsOneCanHost { get; set; } = 3;
    /// <summary>How many notifications unread, shown on the hub's bell badge from the start.</summary>
    public int UnreadNotices { get; set; }
    /// <summary>Settings and answers from anyone's room, not only the rooms they host.</summary>
    public bool CanModerate { get; set; }
    /// <summary>Every room of the tenant - its occupants and its messages - on the
    /// Sessions page's all-rooms view: a wider lens with the same read-only seat.</summary>
    public bool CanViewAllRooms { get; set; }
    /// <summary>Suspending and unsuspending participants.</summary>
    public bool CanSuspend { get; set; }
    /// <summary>Handing a room to a new owner, and removing a room.</summary>
    public bool CanTransferRooms { get; set; }
    /// <summary>Editing the tenant's community settings.</summary>
    public bool CanEditSettings { get; set; }
    /// <summary>Reviewing direct messages.</summary>
    public bool CanReviewDirectMessages { get; set; }
    /// <summary>Seeing the username and accepting into the hub a client's family or advocate login.</summary>
    public bool CanManageLogins { get; set; }
    /// <summary>The tenant's immutable community history, a narrower read-only seat than the settings page.</summary>
    public bool CanViewAuditLog { get; set; }
    /// <summary>Opening the settings page at all.</summary>
    public bool CanViewSettings { get; set; }
}

/// <summary>
/// The signed-in person's own community settings (<c>CommunityParticipant</c>):
/// visibility online, which notification kinds their inbox shows them, and the UI
/// language. Unset fields are left unchanged, so one toggle is one field in one
/// request.
/// </summary>
public sealed class SaveMySettingsRequest
{
    /// <summary>
    /// Every field is nullable: null means unchanged, so false must be sent explicitly to turn a
    /// setting off.
    /// </summary>
    public bool? ShowWhenOnline { get; set; }
    public bool? NotifyFriendRequests { get; set; }
    public bool? NotifyJoinAnswers { get; set; }
    public bool? NotifyFriendMessages { get; set; }
    /// <summary>en · fil · ceb.</summary>
    public string? Language { get; set; }
}

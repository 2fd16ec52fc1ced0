namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One person's own record in this tenant's community - their profile and preferences, kept
/// apart from <see cref="CommunityModerator"/>, a separate concept a team member can hold
/// alongside it.
///
/// <para>
/// <see cref="Status"/> is deliberately kept beside <see cref="ShowWhenOnline"/> rather than overlapping it:
/// being suspended or not is an account-state concern, whether they want their presence
/// shown to anyone else is a separate preference.
/// </para>
/// </summary>
public class CommunityParticipant
{
    /// <summary>
    /// Store key, separate from UserId, which links the participant to their account.
    /// </summary>
    public int Id { get; set; }
    public int UserId { get; set; }
    /// <summary>
    /// The name others see, kept on this row so a friendship or message shows the current name.
    /// </summary>
    public string DisplayName { get; set; } = string.Empty;

    /// <summary>
    /// The kind of participant, such as a young person or a support worker.
    /// </summary>
    public CommunityParticipantKind Kind { get; set; }

    /// <summary>
    /// Whether others can see when this participant is online; independent of <see cref="Status"/>.
    /// </summary>
    public bool ShowWhenOnline { get; set; } = true;

    /// <summary>
    /// Opt-in toggles for notifications. Every toggle here defaults on, so a new member is
    /// reachable until they choose otherwise.
    /// </summary>
    public bool NotifyFriendRequests { get; set; } = true;

    /// <summary>
    /// Defaults on, the same as the other notification toggles.
    /// </summary>
    public bool NotifyJoinAnswers { get; set; } = true;

    public bool NotifyFriendMessages { get; set; } = true;
    /// <summary>
    /// The participant's language code, "en" until it is changed.
    /// </summary>
    public string Language { get; set; } = "en";
    /// <summary>
    /// Account state, independent of ShowWhenOnline; SuspendedUntilUtc means something only while
    /// this is suspended.
    /// </summary>
    public CommunityParticipantStatus Status { get; set; }

    /// <summary>
    /// Only meaningful while <see cref="Status"/> is suspended; null otherwise. Kept per
    /// participant, since each person's suspension ends on their own timetable.
    /// </summary>
    public DateTime? SuspendedUntilUtc { get; set; }

    /// <summary>
    /// Why the participant was suspended, kept on the participant's own record so a screen
    /// can say why without an extra join against <see cref="CommunityAction"/>.
    /// </summary>
    public string? SuspendedReason { get; set; }
    /// <summary>
    /// The staff member who suspended them, alongside SuspendedReason.
    /// </summary>
    public int? SuspendedByUserId { get; set; }
    /// <summary>
    /// When they joined the community, which can differ from CreatedAt.
    /// </summary>
    public DateTime JoinedUtc { get; set; }

    /// <summary>
    /// When the participant's probation ends; null when they are not on probation.
    /// </summary>
    public DateTime? ProbationEndsUtc { get; set; }

    /// <summary>
    /// When this participant was last seen.
    /// </summary>
    public DateTime? LastSeenUtc { get; set; }

    /// <summary>
    /// Audit and soft-delete columns; a deleted participant stays as a row with IsDeleted set.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    public int? CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime? DeletedAt { get; set; }
    public int? DeletedBy { get; set; }
}

namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// A request to join a room that requires approval (<see cref="CommunityRoom.RequireJoinApproval"/>)
/// - one request, and the decision about it. Kept apart from <see cref="CommunityRoomMember"/> so
/// a membership and a request still waiting on a decision are two separately resolvable things.
///
/// <para>
/// A room that does not require approval never creates one of these at all - anyone simply joins
/// it directly instead.
/// </para>
/// </summary>
public class CommunityJoinRequest
{
    /// <summary>
    /// Store key; a room that does not need approval never creates one of these.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The room to be joined, together with the participant asking to join it.
    /// </summary>
    public int RoomId { get; set; }
    public int ParticipantId { get; set; }

    /// <summary>An optional covering message from the requester.</summary>
    public string? Message { get; set; }

    /// <summary>
    /// Where the request stands; DecidedByParticipantId and DecidedUtc are set when it is answered.
    /// </summary>
    public CommunityJoinRequestStatus Status { get; set; }
    public DateTime RequestedUtc { get; set; }
    /// <summary>
    /// The decider is a participant id here, unlike the user ids that record staff decisions
    /// elsewhere.
    /// </summary>
    public int? DecidedByParticipantId { get; set; }
    public DateTime? DecidedUtc { get; set; }

    /// <summary>
    /// When the person who sent the request last saw the answer to it; null until then.
    /// </summary>
    public DateTime? AnswerSeenUtc { get; set; }
}

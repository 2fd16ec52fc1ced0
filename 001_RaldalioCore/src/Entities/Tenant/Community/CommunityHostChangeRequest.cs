namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// A request that a room's host be replaced, which has to be approved before it takes effect.
/// </summary>
public class CommunityHostChangeRequest
{
    /// <summary>
    /// Store key; the change takes effect only once the request is approved.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The room whose host would change.
    /// </summary>
    public int RoomId { get; set; }
    /// <summary>
    /// The participant who asked; SuggestedParticipantId is the one they put forward, or null when
    /// they named nobody.
    /// </summary>
    public int RequestedByParticipantId { get; set; }
    public int? SuggestedParticipantId { get; set; }
    /// <summary>
    /// Where the request stands; DecidedByUserId and DecidedUtc are set together when it is
    /// decided.
    /// </summary>
    public CommunityHostChangeStatus Status { get; set; }
    /// <summary>Why the change is being asked for.</summary>
    public string Reason { get; set; } = string.Empty;

    public DateTime RequestedUtc { get; set; }
    public int? DecidedByUserId { get; set; }
    public DateTime? DecidedUtc { get; set; }
}

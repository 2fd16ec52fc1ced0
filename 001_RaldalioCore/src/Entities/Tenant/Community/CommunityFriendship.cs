namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// A friendship between two participants of this tenant's community - kept here rather than as
/// part of <see cref="CommunityParticipant"/> itself, since a person can have many, current or
/// ones that have ended or been declined.
///
/// <para>
/// The names each person carries live on their own <see cref="CommunityParticipant"/> row - a
/// friendship only ever refers to a person's identity, never to their name as it stood when the
/// friendship was made.
/// </para>
/// </summary>
public class CommunityFriendship
{
    /// <summary>
    /// Store key; one row runs from request to answer and on to any ending.
    /// </summary>
    public int Id { get; set; }

    /// <summary>The person who sent this request.</summary>
    public int RequesterParticipantId { get; set; }
    /// <summary>The person the request is for.</summary>
    public int AddresseeParticipantId { get; set; }

    /// <summary>
    /// A key identifying the pair of participants, whichever of them made the request.
    /// </summary>
    public string PairKey { get; set; } = string.Empty;
    /// <summary>
    /// Where the friendship stands; EndedBy is kept separately from it.
    /// </summary>
    public CommunityFriendshipStatus Status { get; set; }
    /// <summary>
    /// When the request was sent; RespondedUtc and EndedUtc follow it in that order.
    /// </summary>
    public DateTime RequestedUtc { get; set; }

    /// <summary>When the addressee answered - accepted or declined; a friendship that has since ended is recorded by <see cref="EndedUtc"/> instead.</summary>
    public DateTime? RespondedUtc { get; set; }

    /// <summary>
    /// When a friendship was ended - by either person, or by the team; null while it stands.
    /// </summary>
    public DateTime? EndedUtc { get; set; }

    /// <summary>Which side ended this friendship, when it has been ended - a separate column rather than folded into <see cref="Status"/>.</summary>
    public CommunityFriendshipEndedBy? EndedBy { get; set; }
}

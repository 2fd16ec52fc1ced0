namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One participant blocking another.
///
/// <para>
/// Direction matters: "A blocks B" and "B blocks A" are two different rows, carried
/// independently.
/// </para>
/// </summary>
public class CommunityBlock
{
    /// <summary>
    /// Store key; a pair blocking each other has two rows, one for each direction.
    /// </summary>
    public int Id { get; set; }
    /// <summary>Who is asking not to see someone else from now on.</summary>
    public int BlockerParticipantId { get; set; }
    /// <summary>Who they are asking not to see.</summary>
    public int BlockedParticipantId { get; set; }
    /// <summary>When the block was made.</summary>
    public DateTime CreatedUtc { get; set; }
}

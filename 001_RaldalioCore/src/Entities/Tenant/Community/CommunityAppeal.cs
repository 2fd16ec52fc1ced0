namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// A participant's appeal against a suspension, sent to the team who suspended them.
/// </summary>
public class CommunityAppeal
{
    /// <summary>
    /// Store key; an appeal always points at one notice through NoticeId.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The suspension notice the appeal is about.
    /// </summary>
    public int NoticeId { get; set; }
    /// <summary>
    /// The participant appealing, who is also the recipient of the notice being appealed.
    /// </summary>
    public int ParticipantId { get; set; }
    /// <summary>
    /// Where the appeal stands; DecidedUtc and DecidedByUserId are filled once it moves to a
    /// decision.
    /// </summary>
    public CommunityAppealStatus Status { get; set; }
    public string Reason { get; set; } = string.Empty;
    /// <summary>
    /// When the appeal was made; DueUtc is measured from the same clock, so one past DueUtc with no
    /// DecidedUtc counts as overdue.
    /// </summary>
    public DateTime CreatedUtc { get; set; }

    /// <summary>
    /// The time by which somebody is due to have dealt with the appeal, so an appeal left
    /// waiting can be seen as overdue.
    /// </summary>
    public DateTime DueUtc { get; set; }
    /// <summary>
    /// When the appeal was decided; null while it still waits.
    /// </summary>
    public DateTime? DecidedUtc { get; set; }

    /// <summary>
    /// Who made the first call on the appeal. Null while the appeal is still waiting to be
    /// decided.
    /// </summary>
    public int? OriginalDecidedByUserId { get; set; }

    /// <summary>
    /// Who decided the appeal. Null until it is decided.
    /// </summary>
    public int? DecidedByUserId { get; set; }

    /// <summary>What is sent back to the participant about the decision; null while there is none.</summary>
    public string? ReplyToParticipant { get; set; }

    /// <summary>A note for staff about the appeal; null when there is nothing to pass on.</summary>
    public string? StaffNote { get; set; }
}

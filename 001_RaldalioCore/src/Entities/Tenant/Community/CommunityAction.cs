namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// One thing a team member has done about something in the community - a room, a message, a
/// report, a participant.
///
/// <para>
/// Append-only: there is no modified-by or deleted-by anywhere on it. An action, once recorded,
/// is only ever added to by a later one, so the record can never change out from under anyone
/// reading it.
/// </para>
/// </summary>
public class CommunityAction
{
    /// <summary>
    /// Store key; later actions are added as new rows, and a lift is recorded on this row through
    /// LiftedUtc.
    /// </summary>
    public int Id { get; set; }
    public CommunityActionKind Kind { get; set; }

    /// <summary>Set when the action came out of a safeguarding review; null for the direct moderation verbs.</summary>
    public int? ReportId { get; set; }

    /// <summary>Set for kinds that act on a specific participant; null for room-level moderation.</summary>
    public int? TargetParticipantId { get; set; }

    /// <summary>Set for kinds that act on a whole room; null for message- and participant-level moderation.</summary>
    public int? RoomId { get; set; }

    /// <summary>Set for the kinds that act on a single message; stays null otherwise.</summary>
    public long? MessageId { get; set; }

    /// <summary>
    /// The team member who took the action; always set, since every action here is somebody's
    /// doing.
    /// </summary>
    public int PerformedByUserId { get; set; }

    /// <summary>
    /// Set for a temporary suspend: how many minutes it runs for. Kept on the action itself, not
    /// just on the participant's until-when, so the record says what was asked for rather than
    /// only what it amounted to.
    /// </summary>
    public int? DurationMinutes { get; set; }

    /// <summary>
    /// When the action takes effect; with DurationMinutes and EndsUtc, a 60-minute suspend starting
    /// at 10:00 ends at 11:00.
    /// </summary>
    public DateTime StartsUtc { get; set; }

    /// <summary>
    /// When the action ends, for a temporary one; null otherwise.
    /// </summary>
    public DateTime? EndsUtc { get; set; }

    /// <summary>
    /// Why it was done; an empty string rather than null when no reason was written.
    /// </summary>
    public string Reason { get; set; } = string.Empty;
    /// <summary>
    /// Set when the action is lifted before it runs out, together with LiftedByUserId; null while
    /// it still stands.
    /// </summary>
    public DateTime? LiftedUtc { get; set; }
    public int? LiftedByUserId { get; set; }
    public DateTime CreatedUtc { get; set; }
}

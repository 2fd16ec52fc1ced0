using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// A joined person. <see cref="UserId"/> set means this person is
/// logged in; null means an invite-code guest. Credential material lives
/// only in <see cref="TokenHash"/>.
/// </summary>
public class MeetingParticipant
{
    /// <summary>Longest <see cref="Name"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int NameMax = 80;

    /// <summary>
    /// The participant's own key; answers and asks point here.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The meeting this person joined.
    /// </summary>
    public int MeetingId { get; set; }
    /// <summary>
    /// Null for an invite-code guest.
    /// </summary>
    public int? UserId { get; set; }
    /// <summary>
    /// Null until the person is seated at a table.
    /// </summary>
    public int? TableId { get; set; }
    /// <summary>Longest <see cref="NameMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>Nullable until the credential-material pass stores a hash; deliberately not derived for any staged-import row.</summary>
    public string? TokenHash { get; set; }
    /// <summary>
    /// True when this participant has been given extra answer time.
    /// </summary>
    public bool MoreTime { get; set; }
    // Kept after Remove, cleared only by Join.
    public DateTime JoinedAt { get; set; }
    /// <summary>
    /// Moved forward on activity; it can drift far from JoinedAt.
    /// </summary>
    public DateTime LastSeenAt { get; set; }
    /// <summary>Set once on the first correct answer and kept forever — the only attendance counter with memory across an Unjoin; every other count keyed on this column covers the running session only.</summary>
    public DateTime? AttendedAt { get; set; }
    /// <summary>
    /// Running total of the Points from this participant's answers.
    /// </summary>
    public int Score { get; set; }
    /// <summary>Rights, answered and fastest count the running session only — no improvement save.</summary>
    public int Right { get; set; }
    /// <summary>
    /// Counted for the running session only, like Right.
    /// </summary>
    public int Answered { get; set; }
    /// <summary>
    /// Counted for the running session only, like Right.
    /// </summary>
    public int Fastest { get; set; }
}

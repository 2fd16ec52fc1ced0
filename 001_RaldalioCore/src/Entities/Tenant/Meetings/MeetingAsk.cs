using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// A question a participant still wants on the screen
/// — persisted exactly as asked, never
/// normalised or trimmed server-side; a deliberately blank
/// <see cref="Text"/> is legitimate data. Ready for use at launch; none of
/// this tenancy's host screens, participant screens, chart overlays,
/// attendance screens or event rows consume it yet.
/// </summary>
public class MeetingAsk
{
    /// <summary>
    /// The ask's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The meeting the question was asked in.
    /// </summary>
    public int MeetingId { get; set; }
    /// <summary>Nullable: a plain column python's undefined would otherwise be inexpressible; no write path here ever omits it yet, every future endpoint's job to say what belongs when it does.</summary>
    public int? ItemId { get; set; }
    /// <summary>A parameter's own value, always stored as text — the choice itself, for a button question; the free-text entry's own content, even if blank.</summary>
    public string Text { get; set; } = string.Empty;
    /// <summary>
    /// The participant who asked.
    /// </summary>
    public int ParticipantId { get; set; }
    /// <summary>
    /// When the question was asked.
    /// </summary>
    public DateTime AskedAt { get; set; }
    /// <summary>Sticky once a concern meeting has marked it taken — nothing else in this tenancy writes or clears it, ever.</summary>
    public DateTime? TakenAt { get; set; }
}

namespace Raldalio.Core.Entities.Tenant.Community;

/// <summary>
/// A notice sent to one participant about a moderation action - a warning or a suspension -
/// saying what happened, what it means and what to do now.
/// </summary>
public class CommunityNotice
{
    /// <summary>
    /// Store key; an appeal points at a notice through NoticeId.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Which participant receives the notice.
    /// </summary>
    public int RecipientParticipantId { get; set; }
    /// <summary>
    /// The moderation action this notice is about, or null for a notice not tied to one.
    /// </summary>
    public int? ActionId { get; set; }
    /// <summary>
    /// The kind of notice, such as a warning or a suspension; EffectEndsUtc is set only for a timed
    /// one.
    /// </summary>
    public CommunityNoticeKind Kind { get; set; }

    /// <summary>The notice's title.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Where it happened, as a short label.</summary>
    public string? Place { get; set; }

    /// <summary>
    /// What happened, in a short sentence, kept as it was when the notice was sent rather than
    /// rebuilt later.
    /// </summary>
    public string? WhatHappened { get; set; }

    /// <summary>Why the action was taken, in a participant-safety-first way rather than punishment-first way.</summary>
    public string? WhatItMeans { get; set; }

    /// <summary>What the recipient should do now.</summary>
    public string? WhatToDo { get; set; }

    /// <summary>
    /// When a timed suspension lifts. Null for any kind that has no fixed end of its own.
    /// </summary>
    public DateTime? EffectEndsUtc { get; set; }
    /// <summary>
    /// When the notice was sent; SentByUserId is null where no staff member sent it.
    /// </summary>
    public DateTime SentUtc { get; set; }
    public int? SentByUserId { get; set; }

    /// <summary>When the recipient read the notice; null until then.</summary>
    public DateTime? ReadUtc { get; set; }

    /// <summary>When the recipient first opened the notice; null until then.</summary>
    public DateTime? OpenedUtc { get; set; }

    /// <summary>When the recipient acknowledged the notice; null until then.</summary>
    public DateTime? AcknowledgedUtc { get; set; }

    /// <summary>
    /// When a reminder about this notice was sent, so it is never sent a second time for the
    /// same notice.
    /// </summary>
    public DateTime? ReminderSentUtc { get; set; }

    /// <summary>
    /// When the recipient asked their support worker to look into this notice; null when they
    /// have not.
    /// </summary>
    public DateTime? SupportWorkerAskedUtc { get; set; }
}

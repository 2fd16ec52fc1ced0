using Raldalio.Core.Enums;
using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// One agenda entry: a slide or a question, in <see cref="Ordinal"/>
/// order, with its own projector scale.
/// </summary>
public class MeetingItem
{
    /// <summary>Longest <see cref="Title"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int TitleMax = 120;
    /// <summary>Longest <see cref="Body"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int BodyMax = 2000;

    /// <summary>
    /// The item's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The meeting this item belongs to.
    /// </summary>
    public int MeetingId { get; set; }
    /// <summary>
    /// Order on the agenda; items are shown by this, not by Id.
    /// </summary>
    public int Ordinal { get; set; }
    /// <summary>
    /// Slide or Question; several properties below apply only to slides.
    /// </summary>
    public MeetingItemKind Kind { get; set; }
    /// <summary>Longest <see cref="TitleMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string Title { get; set; } = string.Empty;
    /// <summary>Longest <see cref="BodyMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string? Body { get; set; }
    /// <summary>Speaker notes, host only, never on a projector.</summary>
    public string? Notes { get; set; }
    /// <summary>TRUE makes the first ensure-shaped pass land on step 1, so one plain forward click can start a built slide. Never on a Question item; nothing else in the persisted model is ever derived from it.</summary>
    public bool Builds { get; set; }
    /// <summary>Nullable tri-state as the five phone-answer columns' <c>MeetingQuestion.Kind</c> is, decoded absent to <see cref="MeetingSlideLayout.Title"/> so no non-picking path persists a wrong value; never on a Question item.</summary>
    public MeetingSlideLayout Layout { get; set; }
    /// <summary>Never on a Question item.</summary>
    public bool LargeText { get; set; }
    /// <summary>Null =&gt; the meeting's own value wins at display time; a non-null value wins there regardless of <c>Layout</c>. Never on a Question item.</summary>
    public MeetingSlideBackground? Background { get; set; }
    /// <summary>Never on a Question item.</summary>
    public MeetingSlideFont? Font { get; set; }
    /// <summary>Never on a Question item.</summary>
    public MeetingSlidePattern? Pattern { get; set; }
    /// <summary>Nullable tri-state as the six wiring booleans do, decoded absent to false so no non-picking path persists a wrong value.</summary>
    public bool ScoresAfterEach { get; set; }
    /// <summary>Unchanged semantics, kept sound where every slide is now a real control question.</summary>
    public DateTime? StartedAt { get; set; }
    /// <summary>
    /// Null while the item has not ended.
    /// </summary>
    public DateTime? EndedAt { get; set; }
    /// <summary>
    /// Default 20 seconds for a question on this item.
    /// </summary>
    public int DefaultSeconds { get; set; } = 20;
    /// <summary>
    /// Default 1000 points, the full value an instant right answer earns.
    /// </summary>
    public int DefaultPoints { get; set; } = 1000;
    /// <summary>
    /// Null where nobody owns the item.
    /// </summary>
    public int? OwnerUserId { get; set; }
    /// <summary>
    /// Null where no time is planned.
    /// </summary>
    public int? PlannedMinutes { get; set; }
    /// <summary>The item's discussion and decision fields.</summary>
    public string? Discussion { get; set; }
    /// <summary>
    /// Null until a decision is written.
    /// </summary>
    public string? Decision { get; set; }
    /// <summary>The small text strip across the top of the projected agenda row; the store never otherwise learned what the managed slide's content means.</summary>
    public string? Callout { get; set; }
    /// <summary>Deleting the picture row leaves this behind for a meeting that keeps the slide, so the store decodes no picture at all for it and the projector's orphan path draws its notice, rather than this simply clearing to null. A picture deleted with its meeting is a different end: the whole meeting ends, and there is no projector standing on a deleted store.</summary>
    public int? PictureId { get; set; }
    /// <summary>
    /// Soft delete: the row stays, and reads must filter on this flag.
    /// </summary>
    public bool IsDeleted { get; set; }
}

using Raldalio.Core.Enums;
using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// A worker's proposed discussion item, entered while a meeting is still a
/// draft. Nothing else in the live
/// meetings tenancy reads this. Ready for use at launch; none of this
/// tenancy's host screens, participant screens, chart overlays, attendance
/// screens or event rows consume it yet.
/// </summary>
public class MeetingProposal
{
    /// <summary>Longest <see cref="Title"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int TitleMax = 120;
    /// <summary>Longest <see cref="Why"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int WhyMax = 600;
    /// <summary>Longest <see cref="NoteMax"/> a decision note or "I cannot come back" reason may be; mirrors both columns' <c>HasMaxLength</c>.</summary>
    public const int NoteMax = 400;

    /// <summary>
    /// The proposal's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The meeting the item is proposed for.
    /// </summary>
    public int MeetingId { get; set; }
    /// <summary>
    /// The worker who proposed it; the row stays if that user is later removed.
    /// </summary>
    public int UserId { get; set; }
    /// <summary>Longest <see cref="TitleMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string Title { get; set; } = string.Empty;
    /// <summary>Longest <see cref="WhyMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string? Why { get; set; }
    /// <summary>
    /// True when the proposer wants a slide with the item.
    /// </summary>
    public bool WithSlide { get; set; }
    /// <summary>
    /// Null where no time is asked for.
    /// </summary>
    public int? PlannedMinutes { get; set; }
    /// <summary>
    /// Where the proposal stands; ItemId is filled only on Accepted.
    /// </summary>
    public MeetingProposalState State { get; set; }
    /// <summary>Set only on <see cref="MeetingProposalState.Accepted"/> — a proposal never crosses tenancies, so nothing here relates to a follow-up tenancy that has yet to be built.</summary>
    public int? ItemId { get; set; }
    /// <summary>Longest <see cref="NoteMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string? DecisionNote { get; set; }
    /// <summary>
    /// Null until the proposal is decided; set together with DecidedBy.
    /// </summary>
    public DateTime? DecidedAt { get; set; }
    /// <summary>
    /// Set together with DecidedAt.
    /// </summary>
    public int? DecidedBy { get; set; }
    /// <summary>
    /// When the proposal was entered.
    /// </summary>
    public DateTime CreatedAt { get; set; }
}

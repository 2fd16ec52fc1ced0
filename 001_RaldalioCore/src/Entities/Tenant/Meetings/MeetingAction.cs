using Raldalio.Core.Enums;
using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// One entry in a meeting's follow-up list
/// — the Follow-up tenancy's complete record of an action team. Ready
/// for use at launch; none of this tenancy's host screens, participant screens,
/// chart overlays, attendance screens or event rows consume it yet.
/// </summary>
public class MeetingAction
{
    /// <summary>Longest <see cref="What"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int WhatMax = 400;

    /// <summary>
    /// The action's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// The number shown on the follow-up list, kept apart from Id.
    /// </summary>
    public int Number { get; set; }
    /// <summary>
    /// The meeting whose list holds this action.
    /// </summary>
    public int MeetingId { get; set; }
    /// <summary>
    /// Null where the action is tied to no agenda item.
    /// </summary>
    public int? ItemId { get; set; }
    /// <summary>Longest <see cref="WhatMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string What { get; set; } = string.Empty;
    /// <summary>A calendar <c>date</c>, midnight — never a computed date time, decided with the model's own "add a week" and the attendance view's own every x weeks. <c>New</c> only on a date that is before today, and only ever written once played; nothing here overwrites a due date whose status the caller passed explicitly, and a passed value is kept whether or not it fits the new carry-forward rule.</summary>
    public DateTime DueOn { get; set; }
    /// <summary>
    /// New, Done and the other states; DoneInMeetingId and CarriedInMeetingId depend on it.
    /// </summary>
    public MeetingActionState State { get; set; }
    /// <summary>The Follow-up tenancy's only completion trace outside the item itself — never this meeting's own modification record.</summary>
    public DateTime? DoneAt { get; set; }
    /// <summary>
    /// Set together with DoneAt.
    /// </summary>
    public int? DoneBy { get; set; }
    /// <summary>Set only when <see cref="State"/> is <see cref="MeetingActionState.Done"/>, to the current meeting's own id; a control endpoint that carries a Done item forward fills it if it is still unset — nothing else this endpoint wrote is ever overwritten by that fill.</summary>
    public int? DoneInMeetingId { get; set; }
    /// <summary>Set only when <see cref="State"/> is <see cref="MeetingActionState.New"/> on a date passed deliberately, so the Action screen can point back at the meeting a carried item came from; the Follow-up tenancy itself stores only the date. May name this meeting — the dissertation record this one's predecessor reads off wrote it twice that way — and is never overwritten by a later carry, its own propagation or a clear.</summary>
    public int? CarriedInMeetingId { get; set; }
    /// <summary>
    /// When the action was made.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Null where no creator is recorded.
    /// </summary>
    public int? CreatedBy { get; set; }
    /// <summary>
    /// Null until the first change.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
    /// <summary>
    /// Set together with ModifiedAt.
    /// </summary>
    public int? ModifiedBy { get; set; }
    /// <summary>
    /// Soft delete: the row stays, and reads must filter on this flag.
    /// </summary>
    public bool IsDeleted { get; set; }
}

using Raldalio.Core.Enums;
using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// A live session — the <c>Meeting</c> table, houses' tenant database
/// (<c>simple.Meetings</c> only for a standing
/// repeat). One row is one gathering: its phone room, its screen, its current
/// slide and its running counts live here and nowhere else.
/// </summary>
public class Meeting
{
    /// <summary>Longest <see cref="Title"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int TitleMax = 120;
    /// <summary>Longest <see cref="Kind"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int KindMax = 60;
    /// <summary>Longest <see cref="Place"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int PlaceMax = 160;
    /// <summary>Longest <see cref="Audience"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int AudienceMax = 120;
    /// <summary>Longest <see cref="RoomCode"/> accepted — fixed-width, like the store's own.</summary>
    public const int RoomCodeMax = 12;
    /// <summary>Longest <see cref="AttendCode"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int AttendCodeMax = 12;

    /// <summary>
    /// The meeting's own key; items, participants, answers and the other rows point here.
    /// </summary>
    public int Id { get; set; }
    /// <summary>Longest <see cref="TitleMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string Title { get; set; } = string.Empty;
    /// <summary>From the meetings' own language list; free text over fifty characters, since <c>VarChar</c> here is per character. Null when a meeting keeps none of a kind.</summary>
    public string? Kind { get; set; }
    /// <summary>The held local meeting time (local timestamp for DATETIME2). The date the list opens on; never a machine clock read.</summary>
    public DateTime StartsAt { get; set; }
    /// <summary>Null = not yet ended, and during a repeat's run these are overwritten by the current meeting's own time.</summary>
    public DateTime? EndsAt { get; set; }
    /// <summary>Free text of <see cref="PlaceMax"/> characters, what a place is worth as a snapshot to a meeting it has left: carried repeats re-point at the live optional place, and a place's own rename is followed by re-pointing, not by copying the changed text through.</summary>
    public string? Place { get; set; }
    /// <summary>Verbatim placement memory on THIS meeting's own <c>Place</c> text, never a live link to the place object: an explicitly carried repeat inherits the source's id into its own text and own id, and a rename after that keeps both aimed at the old place.</summary>
    public int? MeetingPlaceId { get; set; }
    /// <summary>Editable plan for the next one only — changing it never alters past runs, and the field is a single int the caption decodes into its day-of-month, whole day count or 4-attempt INYA bundle.</summary>
    public int? RepeatId { get; set; }
    /// <summary>Human-readable, unique among live meetings. Fixed width of <see cref="AttendCodeMax"/>, the question catalogue's <c>Code</c> shape. Stored normalised to upper case — every comparison against this means its normalised form.</summary>
    public string? AttendCode { get; set; }
    /// <summary>Longest <see cref="AudienceMax"/> characters; mirrors the column's <c>HasMaxLength</c>.</summary>
    public string? Audience { get; set; }
    /// <summary>Journal copy for the host only: the held invitation count this meeting, or a carried repeat's own work-sourced attendance, was planned for. Null on a meeting with no held count — never keeps a nullable enabling field's own meaning.</summary>
    public int? InvitedCount { get; set; }
    /// <summary>
    /// Required: every meeting has a host.
    /// </summary>
    public int HostUserId { get; set; }
    /// <summary>Source of truth, not the derived screen label; control code writes the existing Draft/Open/Closed — no fourth status value is defined by this contract.</summary>
    public MeetingStatus Status { get; set; }
    /// <summary><c>Type</c> is the finished tenancy's field; host-visible now while its five switches unlock only later, at Opening.</summary>
    public MeetingType Type { get; set; }
    /// <summary>The first switch: only their own people may propose — every other of these five raises no one's account access at all.</summary>
    public bool ProposalsOn { get; set; }
    /// <summary>Nullable tri-state as the six wiring booleans do, decoded absent to false so no non-picking path persists a wrong value.</summary>
    public bool MinutesOn { get; set; }
    /// <summary>Only ever set on the switch's own off-to-on, never filled at confirm-time or handover.</summary>
    public int? MinuteTakerUserId { get; set; }
    /// <summary>
    /// Null until the minutes are sent; set together with MinutesSentBy.
    /// </summary>
    public DateTime? MinutesSentAt { get; set; }
    /// <summary>
    /// Set together with MinutesSentAt.
    /// </summary>
    public int? MinutesSentBy { get; set; }
    /// <summary>
    /// Null unless the next meeting has been handed to someone.
    /// </summary>
    public int? NextHandedTo { get; set; }
    /// <summary>Nullable tri-state as the six wiring booleans do, decoded absent to Screen so no non-picking path persists a wrong value.</summary>
    public MeetingTeamsBy TeamsBy { get; set; }
    /// <summary>Nullable tri-state as the six wiring booleans do, decoded absent to true so no non-picking path persists a wrong value.</summary>
    public bool ReactionsOnScreen { get; set; }
    /// <summary>Nullable tri-state as the six wiring booleans do, decoded absent to <see cref="MeetingOwnScore.Off"/> so no non-picking path persists a wrong value.</summary>
    public MeetingOwnScore OwnScore { get; set; }
    /// <summary>Stage cosmetics chosen at the switches, applied to every slide without granting any slide property a component could not set itself — nullable tri-states, decoded absent to <see langword="default"/> so no non-picking path persists a wrong value. Always the meeting-wide value; Opening may still restyle any one slide.</summary>
    public MeetingSlideBackground SlideBackground { get; set; }
    /// <summary>Stage cosmetics chosen at the switches, applied to every slide without granting any slide property a component could not set itself.</summary>
    public MeetingSlideFont SlideFont { get; set; }
    /// <summary>Stage cosmetics chosen at the switches, applied to every slide without granting any slide property a component could not set itself.</summary>
    public MeetingSlidePattern SlidePattern { get; set; }
    /// <summary>See <see cref="MeetingPhase"/> — decides what a late first join reaches without inventing a value: Draft joins reach Lobby, Open joins reach the running meeting at its own current item.</summary>
    public MeetingPhase Phase { get; set; }
    /// <summary>Only a <c>Question</c>-kind item's id may ever be held here, and the control endpoints that set it also write the three <c>CurrentQuestion*</c> fields in the same transaction. FK ON DELETE NO ACTION.</summary>
    public int? CurrentItemId { get; set; }
    /// <summary>Whichever build step of <see cref="CurrentItemId"/> is on screen now — a number of builds of the one slide, not a second meaning in place of it. New-only storage; nothing reads this as where play was when a slide opened.</summary>
    public int SlideStep { get; set; }
    /// <summary>
    /// Set in the same write as CurrentItemId and cleared with it when the item is left.
    /// </summary>
    public int? CurrentQuestionId { get; set; }
    /// <summary>Set together with <see cref="QuestionClosesAt"/>; distinct from the item's own <c>OpenedAt</c>, the two differ once a meeting pauses.</summary>
    public DateTime? QuestionOpenedAt { get; set; }
    /// <summary>Set together with <see cref="QuestionOpenedAt"/>; an original deadline preserved through pause and go. Every one of those — together with <c>CurrentQuestionId</c>, <c>QuestionSettledAt</c>, <c>PausedAt</c> and the shown figures — returns to its absent value whenever the item is left, since the store has no triggers or stored procedures.</summary>
    public DateTime? QuestionClosesAt { get; set; }
    /// <summary>Set once on the running-to-paused transition, kept verbatim by `MakeThisTheQuestionAsync`'s own redraw so it can resume it exactly; returns to Null the whole time the running meeting is on any ordinary screen — the countdown applies only while the host's own screen is on a Question item, so nothing runs off-question. Null also covers every meeting that was never paused.</summary>
    public DateTime? PausedAt { get; set; }
    /// <summary>Set together with the question's <c>Phase</c> switch to RoundOver, returned to Null in the same write on any move off that item; nothing off-question ever reads it.</summary>
    public DateTime? QuestionSettledAt { get; set; }
    /// <summary>The control fingerprint — written by exactly the writes whose acceptance needs it, and no others; the one hidden change between the Action and Decisions screens is a scroll amount, so no control endpoint's redraw ever changes it.</summary>
    public int StateVersion { get; set; }
    /// <summary>Journal only, not a transition rule; set by the switch that reaches <see cref="MeetingPhase.Running"/> and cleared by everything that does not return there.</summary>
    public DateTime? OpenedAt { get; set; }
    /// <summary>
    /// Null while the meeting has not ended.
    /// </summary>
    public DateTime? EndedAt { get; set; }
    /// <summary>
    /// When the row was made.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    /// <summary><c>PaySauce</c> Rule U2: always the host, however many meetings they hold at once.</summary>
    public int? CreatedBy { get; set; }
    /// <summary>Start-time edits stay allowed after a meeting has ended, so the screen shows this as sent rather than as a forbidden edit; nothing at "Send to PaySauce" is written for a pass that changes no time.</summary>
    public DateTime? ModifiedAt { get; set; }
    /// <summary>
    /// Set together with ModifiedAt.
    /// </summary>
    public int? ModifiedBy { get; set; }
    /// <summary>
    /// Soft delete: the row stays, and reads must filter on this flag.
    /// </summary>
    public bool IsDeleted { get; set; }
    /// <summary>
    /// Set together with IsDeleted.
    /// </summary>
    public DateTime? DeletedAt { get; set; }
    /// <summary>
    /// Set together with IsDeleted.
    /// </summary>
    public int? DeletedBy { get; set; }
    /// <summary>
    /// Shared with the questions-source field (a proposal's own screen setting and these remain two independent settings in the model); <see cref="MeetingQuestion"/>'s modelBuilder carries its own <c>HasMaxLength</c> beside its property.
    /// </summary>
    public int ProposalsCloseHours { get; set; } = 24;
    /// <summary>One per active meeting, decided 2026-07-17: one fixed-width ASCII string per meeting is what the physical projection has to break by day and show to a phone; the acceptance token, never a person's <c>LoginID</c>.</summary>
    public string RoomCode { get; set; } = string.Empty;
    /// <summary><c>Participant</c> rows that merely joined and never answered, score 0, count as nothing; <c>Missed</c> also counts them — a Missed choice is this one deliberately left on.</summary>
    public bool JoiningCountsAsAttendance { get; set; } = true;
    /// <summary>No choice ever turns this on for a meeting with no phone room: a room off by choice sits outside the choice entirely, it is not a fourth state of it.</summary>
    public bool GuestsMayJoin { get; set; } = true;
    /// <summary>
    /// Starts on for a new meeting.
    /// </summary>
    public bool MoreTimeOnRequest { get; set; } = true;
    /// <summary>Decided 2026-08-12: twice on by default; <c>Join</c> also nags only while this is still eligible, and never on a first ever admission.</summary>
    public bool LateJoin { get; set; } = true;
}

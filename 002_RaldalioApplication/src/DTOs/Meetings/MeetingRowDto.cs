using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Meetings
{
    /// <summary>
    /// The meeting an organiser needs before an evening: the room, how many are joined, how many tables.
    /// </summary>
    public class MeetingRowDto
    {
        public int Id { get; set; }
        public string Title { get; set; } = string.Empty;
        /// <summary>Meeting kind. NULL on an old row.</summary>
        public string? Kind { get; set; }
        /// <summary>The evening's type.</summary>
        public Raldalio.Core.Enums.MeetingType Type { get; set; }
        public DateTime StartsAt { get; set; }
        /// <summary>
        /// Null when the evening has no set end.
        /// </summary>
        public DateTime? EndsAt { get; set; }
        /// <summary>Free-text place. NULL when a saved Site is linked — see PlaceId.</summary>
        public string? Place { get; set; }
        /// <summary>Optional targeting line. NULL when the meeting is open to all.</summary>
        public string? Audience { get; set; }
        /// <summary>Number invited. NULL when unknown — NEVER 0 standing for unknown.</summary>
        public int? InvitedCount { get; set; }
        /// <summary>Members on the roster now — live, not a snapshot.</summary>
        public int JoinedCount { get; set; }
        /// <summary>Active tables right now.</summary>
        public int TableCount { get; set; }
        /// <summary>The one person who may end it. 0 on an old row, never on a saved one.</summary>
        public int HostUserId { get; set; }
        public string HostName { get; set; } = string.Empty;
        /// <summary>
        /// Read together with CanRun: a caller who cannot run the meeting still sees its status.
        /// </summary>
        public Raldalio.Core.Enums.MeetingStatus Status { get; set; }
        /// <summary>True when the caller may RUN it — create, edit, end, and drive the screen.
        /// False means read-only.</summary>
        public bool CanRun { get; set; }
        // One evening (recurring scheduling, 6C) ------------------------------------------------
        // The live row this one repeats as — null on a one-off.
        public int? RepeatId { get; set; }
        /// <summary>The line that says what repeats ("Every Monday").
        /// Null = this is not one of a repeating meeting.</summary>
        public string? RepeatWords { get; set; }
        /// <summary>
        /// Plain int, so a meeting that does not repeat still carries a value here.
        /// </summary>
        public int RepeatsAfter { get; set; }
        // Surface planes — 6K feature parity ------------------------------------------------------
        /// <summary>The caller is on the roster (hosting included).</summary>
        public bool IsInvited { get; set; }
        /// <summary>Proposals still awaiting the caller's verdict, if there are any. 0 = none.</summary>
        public int ProposalsWaiting { get; set; }
        /// <summary>Minutes sent, if sent. NULL = not sent yet.</summary>
        public DateTime? MinutesSentAt { get; set; }
        /// <summary>The caller has sent apologies.</summary>
        public bool SentApologies { get; set; }
        /// <summary>
        /// Defaults to empty, so a row without a room code serialises as an empty string rather
        /// than null.
        /// </summary>
        public string RoomCode { get; set; } = string.Empty;
        /// <summary>Ready-to-send particulars lines, already filled — the page's Invite block reads it, never rebuilds from the name + time.</summary>
        public string Programme { get; set; } = string.Empty;
    }

    /// <summary>One evening in full — the meeting plus its running sheet, tables and roster.</summary>
    public class MeetingDetailDto : MeetingRowDto
    {
        public List<MeetingItemDto> Items { get; set; } = new();
        public List<MeetingTableDto> Tables { get; set; } = new();
        public List<MeetingRunnerDto> Runners { get; set; } = new();
        /// <summary>
        /// How tables are formed for the evening.
        /// </summary>
        public Raldalio.Core.Enums.MeetingTeamsBy TeamsBy { get; set; }
        // Screen controls (6I).
        public bool JoiningCountsAsAttendance { get; set; }
        public bool GuestsMayJoin { get; set; }
        public bool ReactionsOnScreen { get; set; }
        public bool MoreTimeOnRequest { get; set; }
        public bool LateJoin { get; set; }
        public Raldalio.Core.Enums.MeetingOwnScore OwnScore { get; set; }
        // Slide look (6J) — the evening's defaults.
        public Raldalio.Core.Enums.MeetingSlideBackground SlideBackground { get; set; }
        public Raldalio.Core.Enums.MeetingSlideFont SlideFont { get; set; }
        public Raldalio.Core.Enums.MeetingSlidePattern SlidePattern { get; set; }
        /// <summary>Venue — FK Site. Set when a saved Site is linked.</summary>
        public int? PlaceId { get; set; }
        /// <summary>
        /// Read alongside PlaceId: only meaningful when a saved Site is linked.
        /// </summary>
        public string? PlaceAddress { get; set; }
        public string? AttendCode { get; set; }
        public int PeopleCount { get; set; }
        public int OnRosterCount { get; set; }
        /// <summary>Minute taker's display name. Empty when unnominated.</summary>
        public string MinuteTakerName { get; set; } = string.Empty;
        /// <summary>FK cm_Person (staff). NULL = unnominated.</summary>
        public int? MinuteTakerUserId { get; set; }
        public bool MayMinute { get; set; }
        public bool MayPropose { get; set; }
        public int ProposalsCloseHours { get; set; }
        /// <summary>
        /// Carried alongside ProposalsCloseHours so the client need not work out the cutoff itself.
        /// </summary>
        public DateTime ProposalsCloseAt { get; set; }
        /// <summary>Who hands the next run of THIS meeting off, by default. NULL = no standing arrangement.</summary>
        public int? NextHandedTo { get; set; }
        /// <summary>The caller's own apologies for this evening, if any.</summary>
        public MeetingApologyDto? MyApologies { get; set; }
        /// <summary>
        /// Both next-in-repeat fields are null when there is no later run to point at.
        /// </summary>
        public DateTime? NextInRepeatAt { get; set; }
        public int? NextInRepeatId { get; set; }
        public bool MinutesOn { get; set; }
        public bool ProposalsOn { get; set; }
        /// <summary>Who sent the minutes out, by name. NULL = not sent yet.</summary>
        public string? MinutesSentByName { get; set; }
        public bool MayReadMinutes { get; set; }
        public List<MeetingProposalDto> Proposals { get; set; } = new();
        public List<MeetingApologyDto> Apologies { get; set; } = new();
        /// <summary>
        /// Reuses the runner shape, so invitees carry only a name and a user id.
        /// </summary>
        public List<MeetingRunnerDto> Invitees { get; set; } = new();
        // The minutes, as two groups
        /// <summary>Actions taken and still open.</summary>
        public List<MeetingActionDto> Actions { get; set; } = new();
        /// <summary>Other actions arising.</summary>
        public List<MeetingActionDto> Arising { get; set; } = new();
    }

    /// <summary>Someone on an evening's invite list, by name.</summary>
    public class MeetingRunnerDto
    {
        /// <summary>Display name.</summary>
        public string Name { get; set; } = string.Empty;
        /// <summary>FK cm_Person (staff).</summary>
        public int UserId { get; set; }
    }

    /// <summary>The venue picker's capture — one address string.</summary>
    public class MeetingVenueRequest
    {
        /// <summary>
        /// Defaults to empty, so a body without an address binds to an empty string rather than
        /// null.
        /// </summary>
        public string Address { get; set; } = "";
    }

    /// <summary>The wizard's capture form.</summary>
    public class SaveMeetingRequest
    {
        /// <summary>
        /// Required with a 120-character cap; an empty title fails validation.
        /// </summary>
        [Required, MaxLength(120)] public string Title { get; set; } = string.Empty;
        // Meeting kind — tenant values.
        [MaxLength(60)] public string? Kind { get; set; }
        public DateTime StartsAt { get; set; }
        public DateTime? EndsAt { get; set; }
        [MaxLength(160)] public string? Place { get; set; }
        // Venue — FK Site. Set when the host chose a saved Site; NULL when free-text was typed.
        public int? PlaceId { get; set; }
        [MaxLength(120)] public string? Audience { get; set; }
        /// <summary>
        /// Range allows 0 but the field is nullable, so null (unknown) and 0 stay distinct.
        /// </summary>
        [Range(0, 100_000)] public int? InvitedCount { get; set; }
        public Raldalio.Core.Enums.MeetingTeamsBy TeamsBy { get; set; }
        // Screen controls (6I). All defaulted — the wizard's initial body may omit them.
        public bool JoiningCountsAsAttendance { get; set; } = true;
        public bool GuestsMayJoin { get; set; } = true;
        public bool ReactionsOnScreen { get; set; }
        public bool MoreTimeOnRequest { get; set; } = true;
        public bool LateJoin { get; set; } = true;
        public Raldalio.Core.Enums.MeetingOwnScore OwnScore { get; set; }
        // The minutes — NULL = unnominated.
        public int? MinuteTakerUserId { get; set; }
        public bool MinutesOn { get; set; }
        // Proposals (6K).
        public bool ProposalsOn { get; set; }
        /// <summary>
        /// Defaults to 24 when omitted; no Range attribute, so any int the client sends is accepted
        /// here.
        /// </summary>
        public int ProposalsCloseHours { get; set; } = 24;
        // The people who run the evening.
        public List<int>? RunnerUserIds { get; set; }
        /// <summary>
        /// Capped at 60 tables; null leaves the count unstated.
        /// </summary>
        [Range(0, 60)] public int? TableCount { get; set; }
        // The repeat rule. Null = one-off.
        public Raldalio.Application.DTOs.AppointmentCentre.ApptRecurrenceDto? Repeat { get; set; }
        /// <summary>
        /// Plain bool, so an omitted value binds as false.
        /// </summary>
        public bool AndLater { get; set; }
        public Raldalio.Core.Enums.MeetingType Type { get; set; }
    }

    /// <summary>The slide look's Screen card (6J).</summary>
    public class MeetingSlideLookRequest
    {
        public Raldalio.Core.Enums.MeetingSlideBackground Background { get; set; }
        public Raldalio.Core.Enums.MeetingSlideFont Font { get; set; }
        public Raldalio.Core.Enums.MeetingSlidePattern Pattern { get; set; }
    }
}

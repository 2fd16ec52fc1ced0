using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Meetings
{
    // Imports ---------------------
    public class MeetingImportResultDto
    {
        /// <summary>
        /// The items the import produced.
        /// </summary>
        public List<MeetingItemDto> Items { get; set; } = new();
        /// <summary>What was left out of the import.</summary>
        public List<string> LeftOut { get; set; } = new();
    }

    // The question bank (6L).
    public class MeetingQuestionBankDto
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public string? KeeperName { get; set; }
        public int? KeeperUserId { get; set; }
        /// <summary>
        /// Number of questions held in the bank.
        /// </summary>
        public int QuestionCount { get; set; }
        public DateTime? LastUsedAt { get; set; }
        public DateTime CreatedAt { get; set; }
    }
    public class CopyQuestionsRequest
    {
        /// <summary>
        /// Starts empty, so a request with no ids binds to an empty list rather than null.
        /// </summary>
        public List<int> QuestionIds { get; set; } = new();
    }
    public class MeetingQuestionDto
    {
        public int Id { get; set; }
        // Belongs to an evening's item or to a bank (6L).
        public int? MeetingItemId { get; set; }
        public int? BankId { get; set; }
        public int Ordinal { get; set; }
        public MeetingQuestionKind Kind { get; set; }
        public string Text { get; set; } = string.Empty;
        public List<string> Options { get; set; } = new();
        /// <summary>
        /// Index into Options for the right answer; RightNumber holds a numeric answer instead.
        /// </summary>
        public int? RightIndex { get; set; }
        public decimal? RightNumber { get; set; }
        public int Seconds { get; set; }
        public int Points { get; set; }
        public string? Source { get; set; }
        public string? Topic { get; set; }
        public string? Explanation { get; set; }
        // Usage — the last-asked fields are null on a question nobody's been asked yet.
        public int TimesAsked { get; set; }
        /// <summary>
        /// Nullable, so a question never asked is not shown as 0 percent right.
        /// </summary>
        public int? LastRightPercent { get; set; }
        public DateTime? LastAskedAt { get; set; }
        // Provenance — who wrote it.
        public string? WrittenByName { get; set; }
        public DateTime CreatedAt { get; set; }
    }
    /// <summary>
    /// The same 5–300 second and 0–100,000 point limits as an item's defaults, with the same 20 and
    /// 1000 fallbacks.
    /// </summary>
    public class SaveMeetingQuestionRequest
    {
        /// <summary>Required — the validator refuses a blank question.</summary>
        [Required, MaxLength(400)] public string Text { get; set; } = string.Empty;
        public MeetingQuestionKind Kind { get; set; }
        /// <summary>
        /// Options has no length limit of its own here.
        /// </summary>
        public List<string> Options { get; set; } = new();
        public int? RightIndex { get; set; }
        public decimal? RightNumber { get; set; }
        [Range(5, 300)] public int Seconds { get; set; } = 20;
        [Range(0, 100_000)] public int Points { get; set; } = 1000;
        [MaxLength(160)] public string? Source { get; set; }
        [MaxLength(80)] public string? Topic { get; set; }
        [MaxLength(600)] public string? Explanation { get; set; }
    }

    // Tables (6J) ---------------------------------------------------
    public class SaveMeetingTableRequest
    {
        /// <summary>
        /// Both fields optional; name up to 60 characters, hint up to 120.
        /// </summary>
        [MaxLength(60)] public string? Name { get; set; }
        // One line to show on the screen — e.g. "Walk back down, slowly".
        [MaxLength(120)] public string? Hint { get; set; }
    }

    // The meeting screen (6I) ---------------------------------------------------
    public class MeetingScreenStateDto
    {
        public int MeetingId { get; set; }
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// Carried with every screen state so a client can tell a newer state from an older one.
        /// </summary>
        public int Version { get; set; }
        public string? Place { get; set; }
        public DateTime StartsAt { get; set; }
        public MeetingStatus Status { get; set; }
        public MeetingPhase Phase { get; set; }
        public string RoomCode { get; set; } = string.Empty;
        /// <summary>
        /// Sent alongside RoomCode as a second string for display.
        /// </summary>
        public string RoomCodeShown { get; set; } = string.Empty;
        /// <summary>
        /// The server's clock, sent with the state, so a client can time ClosesAt against the
        /// server rather than its own clock.
        /// </summary>
        public DateTime ServerNow { get; set; }
        public int JoinedCount { get; set; }
        public int? InvitedCount { get; set; }
        public List<MeetingTableDto> Tables { get; set; } = new();
        // Look & explain controls (6I/6J).
        public bool GuestsMayJoin { get; set; }
        public bool ReactionsOnScreen { get; set; }
        // The item on screen — NULL when nothing is running.
        public MeetingItemDto? Item { get; set; }
        /// <summary>
        /// Position of the item on screen, out of ItemCount.
        /// </summary>
        public int ItemIndex { get; set; }
        public int ItemCount { get; set; }
        // Slide look (6J).
        public MeetingSlideBackground SlideBackground { get; set; }
        public MeetingSlideFont SlideFont { get; set; }
        public MeetingSlidePattern SlidePattern { get; set; }
        // The slide (10D).
        public string? SlideTitle { get; set; }
        public string? SlideBody { get; set; }
        public List<string> SlideLines { get; set; } = new();
        /// <summary>
        /// Sent as its own count alongside SlideLines.
        /// </summary>
        public int SlideLineCount { get; set; }
        public int? SlideMark { get; set; }
        public string? VideoId { get; set; }
        public string? GuideId { get; set; }
        public string? GuideTitle { get; set; }
        public string? GuideHtml { get; set; }
        public string? TryKey { get; set; }
        public string? TryLabel { get; set; }
        public string? TryHint { get; set; }
        // The bullets of a Session item (11A). The screen ticks them off as the presenter gets through them.
        public List<string> TopicPoints { get; set; } = new();
        // The question under the projector — Null while showing slides, or once done (6L).
        public MeetingLiveQuestionDto? Question { get; set; }
        /// <summary>
        /// Position of the live question, out of QuestionCount.
        /// </summary>
        public int QuestionIndex { get; set; }
        public int QuestionCount { get; set; }
        public DateTime? OpenedAt { get; set; }
        /// <summary>
        /// Null while no question is open.
        /// </summary>
        public DateTime? ClosesAt { get; set; }
        public bool Paused { get; set; }
        public bool Closed { get; set; }
        public int ReachedCount { get; set; }
        public int AnsweredCount { get; set; }
        /// <summary>
        /// Null until an answer is revealed.
        /// </summary>
        public MeetingRevealDto? Reveal { get; set; }
        // The winners' table (6J).
        public List<MeetingAwardDto> Awards { get; set; } = new();
    }

    /// <summary>What an asker sees about their own question (6K): whether it's been taken yet.</summary>
    public class MeetingAskDto
    {
        public int Id { get; set; }
        public string Who { get; set; } = string.Empty;
        public string Text { get; set; } = string.Empty;
        /// <summary>The asker's table, if any.</summary>
        public string? Table { get; set; }
        public DateTime AskedAt { get; set; }
        /// <summary>
        /// Set once the question has been taken.
        /// </summary>
        public bool Taken { get; set; }
    }

    /// <summary>The answer reveal (6L).</summary>
    public class MeetingRevealDto
    {
        public int? RightIndex { get; set; }
        public decimal? RightNumber { get; set; }
        // Counts per option so the screen can draw the bar chart.
        public List<int> CountByOption { get; set; } = new();
        public int RightCount { get; set; }
        public int AnsweredCount { get; set; }
        /// <summary>Where the answer comes from.</summary>
        public string? Source { get; set; }
        /// <summary>Explanation of the answer.</summary>
        public string? Explanation { get; set; }
        // Placing.
        public string? FastestName { get; set; }
        public string? FastestTable { get; set; }
        /// <summary>
        /// Null when no one answered fast enough to place.
        /// </summary>
        public int? FastestMillis { get; set; }
        /// <summary>
        /// Starts empty, so a reveal with nobody close still yields an empty list.
        /// </summary>
        public List<string> ClosestNames { get; set; } = new();
    }
}

using System;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Meetings;

/// <summary>
/// One part of the running sheet, as the room and the presenter see it.
/// </summary>
public class MeetingItemDto
{
    public int Id { get; set; }
    /// <summary>
    /// Position within the running sheet.
    /// </summary>
    public int Ordinal { get; set; }
    public MeetingItemKind Kind { get; set; }
    /// <summary>Question / statement — the wording the room reads.</summary>
    public string Title { get; set; } = string.Empty;
    /// <summary>Null where there isn't one.</summary>
    public string? Body { get; set; }
    /// <summary>What to SAY when showing the slide — the presenter's script.</summary>
    public string? Notes { get; set; }
    // Builds — the list reveals a line at a time when shown, instead of all at once.
    public bool Builds { get; set; }
    // Layout (6J).
    public MeetingSlideLayout Layout { get; set; }
    /// <summary>
    /// Per-item switch, independent of the evening's slide look.
    /// </summary>
    public bool LargeText { get; set; }
    // Slide look overrides (6J) — NULL = fall through to the evening's defaults.
    public MeetingSlideBackground? Background { get; set; }
    public MeetingSlideFont? Font { get; set; }
    public MeetingSlidePattern? Pattern { get; set; }
    // Question shape (6L).
    public int DefaultSeconds { get; set; }
    /// <summary>
    /// Default points for questions under this item.
    /// </summary>
    public int DefaultPoints { get; set; }
    public bool ScoresAfterEach { get; set; }
    /// <summary>
    /// How many questions sit under this item.
    /// </summary>
    public int QuestionCount { get; set; }
    // Run state.
    public DateTime? StartedAt { get; set; }
    /// <summary>
    /// Both run-state times stay null until the item is started and ended.
    /// </summary>
    public DateTime? EndedAt { get; set; }
    // Who takes THIS part and for how long (mins) — NULL = no standing owner.
    public int? OwnerUserId { get; set; }
    public string? OwnerName { get; set; }
    public int? PlannedMinutes { get; set; }
    // Where the talk went and what it came to. NULL until filled.
    public string? Discussion { get; set; }
    public string? Decision { get; set; }
    // A slide's callout.
    public string? Callout { get; set; }
    // A slide's picture — MeetingPicture id. NULL until one is uploaded.
    public int? PictureId { get; set; }
}

/// <summary>
/// Validation limits here: title up to 120 characters, body and notes up to 2000, callout up to
/// 400.
/// </summary>
public class SaveMeetingItemRequest
{
    [Required, MaxLength(120)] public string Title { get; set; } = string.Empty;
    public MeetingItemKind Kind { get; set; }
    [MaxLength(2000)] public string? Body { get; set; }
    [MaxLength(2000)] public string? Notes { get; set; }
    public bool Builds { get; set; }
    public MeetingSlideLayout Layout { get; set; }
    public bool LargeText { get; set; }
    public MeetingSlideBackground? Background { get; set; }
    public MeetingSlideFont? Font { get; set; }
    public MeetingSlidePattern? Pattern { get; set; }
    // 20/1000 are the defaults — the client may send them or omit them.
    [Range(5, 300)] public int DefaultSeconds { get; set; } = 20;
    /// <summary>
    /// Points run 0 to 100,000; 0 is allowed, and 1000 applies when omitted.
    /// </summary>
    [Range(0, 100_000)] public int DefaultPoints { get; set; } = 1000;
    public bool ScoresAfterEach { get; set; }
    // Who takes the part, how long. NULL owner = open; NULL minutes = unstated.
    [Range(0, 240)] public int? PlannedMinutes { get; set; }
    public int? OwnerUserId { get; set; }
    // See MeetingItemDto.
    [MaxLength(400)] public string? Callout { get; set; }
    // A slide's picture — MeetingPicture id. NULL until one is uploaded.
    public int? PictureId { get; set; }
}

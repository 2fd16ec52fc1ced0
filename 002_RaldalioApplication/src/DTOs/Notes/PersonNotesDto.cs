using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Notes;

public class PersonNotesDto
{
    /// <summary>
    /// Starts empty rather than null, so a caller with no visible notes still gets a list to
    /// iterate.
    /// </summary>
    public List<PersonNoteDto> Notes { get; set; } = new();
    public List<NoteCategoryOptionDto> Categories { get; set; } = new();
    /// <summary>
    /// Nullable so a missing total is not read as zero notes.
    /// </summary>
    public int? Total { get; set; }
    // CanAdd = caller may add a note on this person.
    public bool CanAdd { get; set; }
    // True when the caller may see only their own notes.
    public bool OwnOnly { get; set; }
    // The tiers the caller may attach a note at, so the tier picker matches what the
    // server will accept.
    public List<NoteTierOptionDto> WritableTiers { get; set; } = new();
    // Who may open documents from the listed notes.
    public string? OpensTo { get; set; }
    // The person's most recent declined request to see notes, if any.
    public DeclinedNotesRequestDto? Declined { get; set; }
}

public class DeclinedNotesRequestDto
{
    /// <summary>
    /// Defaults to empty so a declined request always carries a name string, never null.
    /// </summary>
    public string ByName { get; set; } = string.Empty;
    public DateTime On { get; set; }
    public string? Reason { get; set; }
}

public class NoteCategoryOptionDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
}

/// <summary>
/// Title and Body are both required; a whitespace-free empty string fails the Required check, so a
/// blank note is refused before it reaches the server logic.
/// </summary>
public class SavePersonNoteRequest
{
    /// <summary>
    /// Plain int, so an omitted category binds as 0 rather than null.
    /// </summary>
    public int CategoryId { get; set; }

    [Required, MaxLength(500)] public string Title { get; set; } = string.Empty;
    [Required] public string Body { get; set; } = string.Empty;
    // The chosen tier. null = server suggests one.
    public int? NoteTierId { get; set; }

    // Client-minted UUID for offline queue-and-send. Same key replayed = same note.
    [MaxLength(36)] public string? IdempotencyKey { get; set; }
}

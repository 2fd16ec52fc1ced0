using Raldalio.Core.Enums;
using System;

namespace Raldalio.Core.Entities.Tenant.Notes;

/// <summary>
/// A note about one user or one site, filed under a category and written by one author.
/// </summary>
public class Note
{
    /// <summary>
    /// The note's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>One of <see cref="TargetType"/>'s four living values; WorkerClient's stored 2 is retired.</summary>
    public NoteTargetType TargetType { get; set; }
    /// <summary>The engine user this note is about — never the author.</summary>
    public int? UserId { get; set; }
    /// <summary>The site this note is about — never the author's own site.</summary>
    public int? SiteId { get; set; }
    /// <summary>When the note was entered (machine clock — non-ms instant).</summary>
    public DateTime Date { get; set; }
    /// <summary>
    /// Required: every note has a category.
    /// </summary>
    public int CategoryId { get; set; }
    /// <summary>
    /// Virtual, so it can be loaded lazily when the data layer allows it.
    /// </summary>
    public virtual NoteCategory Category { get; set; }
    /// <summary>The held numeric Code; Level is retired.</summary>
    public string? Title { get; set; }
    /// <summary>
    /// Null when the note has no body.
    /// </summary>
    public string? Body { get; set; }
    /// <summary>
    /// Controls who may see the note.
    /// </summary>
    public NoteViewStatus ViewStatus { get; set; }
    /// <summary>
    /// Kept apart from UserId, which names who the note is about.
    /// </summary>
    public int AuthorId { get; set; }
    /// <summary>The staff member behind the survivor account named in <see cref="AuthorId"/> — the person the screen shows, never the account's name.</summary>
    public string? ActorName { get; set; }
    /// <summary>The full account-name VALUE of the last person to
    /// <i>change</i> a note carrying this tenancy handle, kept with the handle so the
    /// bodies still pointing at it can display the rename. Null on a
    /// body whose handle was never corrected, so the tag names the author alone.</summary>
    public string? EditedBy { get; set; }
    /// <summary>
    /// Null where the writer sent no key; a repeated key lets a replayed save be recognised.
    /// </summary>
    public string? IdempotencyKey { get; set; }
}

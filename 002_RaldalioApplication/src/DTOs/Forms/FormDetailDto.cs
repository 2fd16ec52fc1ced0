using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// One suggested action, computed by the side that owns the checklist.
/// </summary>
/// <param name="Key">Stable/i18n key (e.g. "file.cpr") — the UI renders its localized form.</param>
/// <param name="AssigneeId">Concrete user id when the duty is personal, else null.</param>
public sealed record FormSuggestedActionDto(string Key, string What, string Who, int DueDays, bool Must, int? AssigneeId = null);

/// <summary>An action as recorded on the form.</summary>
public sealed record FormActionDto
{
    public int Id { get; init; }
    /// <summary>
    /// Defaults to an empty string so an unset value is never null.
    /// </summary>
    public string What { get; init; } = "";
    /// <summary>Who should have done it — user id if personal, else null.</summary>
    public int? AssigneeId { get; init; }
    /// <summary>Supplied by the side that owns the checklist (TB resolves to a name).</summary>
    public string? AssigneeName { get; init; }
    /// <summary>
    /// Nullable, so an action may carry no due date at all.
    /// </summary>
    public DateTime? DueDate { get; init; }
    public bool MustBeDone { get; init; }
    /// <summary>
    /// Nullable, along with DoneBy and DoneNote, so an action that is not done can leave all three
    /// unset.
    /// </summary>
    public DateTime? DoneAt { get; init; }
    public string? DoneBy { get; init; }
    public string? DoneNote { get; init; }
    /// <summary>
    /// Holds a name string, unlike AssigneeId, which is a numeric user id. Defaults to an empty
    /// string rather than null.
    /// </summary>
    public string RaisedBy { get; init; } = "";
    public DateTime RaisedAt { get; init; }
    /// <summary>Whether the caller may mark it done — computed side-blind.</summary>
    public bool CanMarkDone { get; init; }
    /// <summary>True when the caller is the stated assignee (personal action).</summary>
    public bool IsMine { get; init; }
    /// <summary>Round number when this action sat in a linked study's checklist.</summary>
    public int? Round { get; init; }
}

/// <summary>A linked study as seen from either side (caller-stated, not derived).</summary>
public sealed record FormLinkedDto(
    int Id,
    string Reference,
    string TypeName,
    string Status,
    bool MustFile);

/// <summary>Attachment metadata (bytes live in IformFileStore, fetched by id).</summary>
public sealed record FormDocumentDto(Guid Id, string FieldKey, string Name, long Size, DateTime UploadedAt);

using Raldalio.Core.Audit;
using Raldalio.Core.Enums;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// One entry in a person's history.
/// </summary>
public class UserAuditDto
{
    public int Id { get; set; }

    public int UserId { get; set; }
    public string UserName { get; set; } = string.Empty;

    /// <summary>The action taken.</summary>
    public UserAuditType AuditType { get; set; }

    public DateTime OccurredAt { get; set; }

    /// <summary>The account that made the change, if any.</summary>
    public int? PerformedByUserId { get; set; }
    public string? PerformedByName { get; set; }

    /// <summary>
    /// Where the action came from, kept apart from the performer.
    /// </summary>
    public AuditActionSource Source { get; set; }

    /// <summary>The teams this entry is about.</summary>
    public int[] TeamIds { get; set; } = [];

    /// <summary>Groups every row written by one logical operation.</summary>
    public Guid? OperationId { get; set; }

    /// <summary>
    /// The entry's display line.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    /// A typed reason when IsVerbatim is true, otherwise the one picked from a list.
    /// </summary>
    public string? Reason { get; set; }

    /// <summary>
    /// Paired with RelatedEntityType; both are null when the entry refers to no other entity.
    /// </summary>
    public int? RelatedEntityId { get; set; }
    public string? RelatedEntityType { get; set; }

    /// <summary>
    /// The value that used to be on a corrected field.
    /// </summary>
    public string? OldValue { get; set; }

    /// <summary>
    /// The value that was set on the corrected field, the partner of OldValue.
    /// </summary>
    public string? NewValue { get; set; }

    /// <summary>
    /// Which corrected field this entry is about; empty for any entry without
    /// one.
    /// </summary>
    public string FieldLabel { get; set; } = string.Empty;

    /// <summary>
    /// Which profile area the entry belongs to.
    /// </summary>
    public ProfileArea Area { get; set; }

    /// <summary>
    /// Whether the recorded action succeeded, failed or ended some other way.
    /// </summary>
    public AuditOutcome Outcome { get; set; }

    /// <summary>
    /// True when this entry was written quietly.
    /// </summary>
    public bool IsQuiet { get; set; }

    /// <summary>
    /// True when <see cref="Reason"/> was typed free text rather than chosen
    /// from a pick list.
    /// </summary>
    public bool IsVerbatim { get; set; }

    /// <summary>Which kind of person <see cref="UserId"/> is.</summary>
    public string PersonKind { get; set; } = string.Empty;

    /// <summary>
    /// An optional reference for the person beside the numeric UserId.
    /// </summary>
    public string? PersonRef { get; set; }

    /// <summary>The performer's role at the time of the action.</summary>
    public string? PerformedByRole { get; set; }
}

/// <summary>
/// A page of history.
/// </summary>
public class PeopleLogDto
{
    /// <summary>
    /// Holds only the entries the caller may see; hidden ones count toward HiddenByPermission
    /// instead.
    /// </summary>
    public List<UserAuditDto> Entries { get; set; } = [];

    /// <summary>The number of entries in the requested range that the caller
    /// was not permitted to see.</summary>
    public int HiddenByPermission { get; set; }

    /// <summary>
    /// True when the row limit was reached.
    /// </summary>
    public bool ReachedLimit { get; set; }

    /// <summary>The row limit this page was read under.</summary>
    public int Limit { get; set; }
}

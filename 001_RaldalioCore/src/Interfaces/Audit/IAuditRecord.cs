using Raldalio.Core.Enums;

namespace Raldalio.Core.Interfaces.Audit;

/// <summary>
/// The envelope every audit trail line carries: when, who,
/// by what route, and — where a route that gathers writes more than one line —
/// the one operation those lines belong to. Each audit surface keeps its own
/// EF type and each owner-changes kind keeps its own text; what they share is
/// this shape, so the code that collects them for the print forms can read the
/// trail as one thing. Nothing else moves onto a common type.
/// </summary>
public interface IAuditRecord
{
    /// <summary>
    /// Id is per audit surface, so two surfaces can hold the same Id. Use OperationId, not Id, to
    /// group lines written by one action.
    /// </summary>
    int Id { get; set; }
    DateTime OccurredAt { get; set; }
    int? PerformedByUserId { get; set; }
    AuditActionSource Source { get; set; }

    /// <summary>Lines written by one action share a value; null on an ordinary change.</summary>
    Guid? OperationId { get; set; }

    /// <summary>
    /// Description is non-nullable and always carries text. Reason is nullable because not every
    /// change records one.
    /// </summary>
    string Description { get; set; }
    string? Reason { get; set; }
}

using Raldalio.Core.Forms;

namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// An event: one thing that happened.
///
/// Two areas, and only these two: the journey, which a Form hangs off, and the administration that
/// builds the form types, which it does not.
/// </summary>
public class FormEvent
{
    /// <summary>
    /// One event on a form's journey, or an administration change to its type.
    /// </summary>
    public int Id { get; set; }
    public FormEventArea Area { get; set; }
    public int FormTypeId { get; set; }
    /// <summary>
    /// Null for the administration area; set for the journey.
    /// </summary>
    public int? FormRecordId { get; set; } // null for the administration
    public int? FormDefinitionId { get; set; } // the definition the record is filled into, what changed carries on it
    /// <summary>
    /// The enum member's name, so renaming a member breaks events already stored.
    /// </summary>
    public string EventKind { get; set; } = ""; // the enum's member name, stable, the binding's problem
    public string? StageKey { get; set; }
    public int? ActorUserId { get; set; }
    public int? ToUserId { get; set; } // a pass only, the others leave it null
    public string? Note { get; set; }
    public string? Detail { get; set; }
    public DateTime At { get; set; }
    /// <summary>
    /// Marks events carried over from the old store.
    /// </summary>
    public bool Migrated { get; set; }
}

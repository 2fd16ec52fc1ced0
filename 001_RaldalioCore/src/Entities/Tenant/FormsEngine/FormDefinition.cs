namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// A form definition: one version of how a kind of form is shaped. An editor draft and any published
/// version are both rows here, never two stores.
///
/// A person filling in a form fills in the definition state they opened. What is published changes and
/// the next form they open is the next one. The version is part of the form, and of its history.
/// </summary>
public class FormDefinition
{
    public int Id { get; set; }
    public int FormTypeId { get; set; }
    /// <summary>
    /// Version and State tell a draft from a published row of the same kind.
    /// </summary>
    public int Version { get; set; }
    public FormDefinitionState State { get; set; }
    /// <summary>
    /// The whole definition as one JSON document, so its shape can change without the store
    /// changing.
    /// </summary>
    public string Body { get; set; } = ""; // the model as JSON: fields, placings, stages, outcomes, workflow, letters
    public DateTime CreatedAt { get; set; }
    public int? CreatedByUserId { get; set; }
    public DateTime ModifiedAt { get; set; }
    public int? ModifiedByUserId { get; set; }
    /// <summary>
    /// Null while a draft.
    /// </summary>
    public DateTime? PublishedAt { get; set; }
    public int? PublishedByUserId { get; set; }
}

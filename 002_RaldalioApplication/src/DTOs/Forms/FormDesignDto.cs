using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// Everything the rewrite's drag-drop designer needs for one form type in
/// one read: the summary row, both bodies, the server-authoritative
/// condition vocabulary (ADR 0007 — the client mirrors, never owns, this
/// list), the policy picklist, and which lifecycle actions the current
/// operator may take. The permission booleans are UX affordances only;
/// the publish path re-checks (ADR 0006).
/// </summary>
public sealed record FormDesignDto
{
    /// <summary>
    /// Defaults to an empty summary, so consumers can read Type without a null check.
    /// </summary>
    public FormTypeSummaryDto Type { get; init; } = new();

    /// <summary>The body the portal currently serves; empty when never published.</summary>
    public FormDefinitionBody Published { get; init; } = new();

    /// <summary>The staged, unpublished body — what the designer edits.</summary>
    public FormDefinitionBody Draft { get; init; } = new();

    /// <summary>Question ids with any live filed answer — pin these, or the audit-redesign warning fires on publish.</summary>
    public List<string> AnsweredFields { get; init; } = [];

    /// <summary>Outcome values filed forms actually carry — empty when none does. A condition on a value outside this list
    /// gates a rule no form can fire. Computed once here rather than in every caller: deciding what counts as used is the
    /// designer's call, not the storage's.</summary>
    public List<string> UsedOutcomes { get; init; } = [];

    /// <summary>
    /// A display hint only; the publish path checks permission again and may still refuse.
    /// </summary>
    public bool CanPublish { get; init; }

    /// <summary>
    /// Like CanPublish, this only drives what the screen offers and is not an authorization
    /// decision.
    /// </summary>
    public bool CanDelete { get; init; }

    /// <summary>
    /// Only controls whether approval controls are shown; it grants nothing server side.
    /// </summary>
    public bool CanApproveMessages { get; init; }

    /// <summary>
    /// Empty, never null, when the type has no positions; callers can iterate without guarding.
    /// </summary>
    public List<FormPositionDto> Positions { get; init; } = [];

    /// <summary>
    /// The same tier data as Type.Tiers, placed at the top level for the designer's grid.
    /// </summary>
    public List<FormTierDto> Tiers { get; init; } = [];

    /// <summary>Same-company types the designer's rule navigation links across.</summary>
    public List<FormTypeRefDto> OtherTypes { get; init; } = [];

    /// <summary>
    /// Every answer-option list a question in this body may be bound to (ADR 0008): the catalog rows
    /// under <c>Forms.ListKinds.Option</c> keyed by that family, each list's own options. Keys are
    /// the family keys the operator names on the publish screen, which is also the only namespace a
    /// body binding reads.
    /// </summary>
    public Dictionary<string, List<FormOptionDef>> Lists { get; init; } = new();

    /// <summary>Policies an <c>{ "allow","aria-approved" }</c> message rule may require.</summary>
    public List<FormPolicyChoiceDto> Policies { get; init; } = [];

    /// <summary>Lead question kinds the canvas's lead may reference (ADR 0009).</summary>
    public List<FormPropertyKindDto> PropertyKinds { get; init; } = [];

    /// <summary>Note categories a property note may be filed under (ADR 0012, concern-routing).</summary>
    public List<FormPropertyKindDto> NoteCategories { get; init; } = [];
}

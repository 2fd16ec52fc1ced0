
namespace EvtaRel.UI.Profile.Assessment;

/// <summary>
/// A request to open the `Needs` assessessment flow.
/// </summary>
public sealed record AssessmentFlowRequest(
    string Flow,
    string ItemKey,
    string? Brief = null,
    bool PathOnly = false,
    int? Routine = null);

/// <summary>
/// Where the worker is in the assessessment. Named gestures at a phase, not page numbers.
/// </summary>
public sealed record AssessmentPlace(
    AssessmentStep Step,
    string? AboutKey = null,
    int? DomainId = null,
    DomainPart Part = DomainPart.Overview,
    DomainPage Page = DomainPage.List,
    string? ItemKey = null,
    string? SubKey = null)
{
    /// <summary>The part a place belongs to, for drawing the rail. A domain's page-in steps fall
    /// inside the domain's list page.</summary>
    public AssessmentPlace RailPlace => Step == AssessmentStep.Domain && Page != DomainPage.List
        ? this with { Page = DomainPage.List, ItemKey = null, SubKey = null }
        : this;
}

namespace Raldalio.Core.Enums;

/// <summary>
/// The action taken on a risk identified at a checkpoint, carried forward through to the next one.
/// </summary>
public enum MyPlanAssessmentRiskAction
{
    /// <summary>
    /// New is zero, so an unset action reads as New.
    /// </summary>
    New = 0,
    Updated = 1,
    Resolved = 2,
    NoChange = 3,
    /// <summary>
    /// A risk that arrives without an action is kept as it stands: the same as NoChange.
    /// </summary>
    Keep = NoChange,
    Unchanged = NoChange,
    /// <summary>A risk dropped at the checkpoint: it is resolved.</summary>
    Drop = Resolved,
    Add = New,
    Added = New,
    AddToThePlan = New,
    Edit = Updated,
    Update = Updated,
    Materially = Updated,
    Resolve = Resolved,
    Maintain = NoChange,
    Uphold = NoChange,
    None = NoChange,
}

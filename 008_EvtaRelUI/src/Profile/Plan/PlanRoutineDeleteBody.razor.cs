using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>
/// The body of the form through which a routine is deleted.
/// </summary>
public partial class PlanRoutineDeleteBody
{
    /// <summary>The flow this body reads and writes - see <see cref="PlanRoutineDeleteWorkflow"/>.</summary>
    [Parameter][EditorRequired] public PlanRoutineDeleteWorkflow Flow { get; set; } = null!;
}

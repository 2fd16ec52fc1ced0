using Raldalio.Application.DTOs.Plan;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Profile.Plan;

/// <summary>
/// The row-level edit and delete for one routine on the plan table.
/// </summary>
/// <remarks>
/// A caller that leaves either callback unwired simply gets no action at all.
/// </remarks>
public partial class PlanRoutineActs
{
    /// <summary>The routine these actions act on.</summary>
    [Parameter][EditorRequired] public PlanRoutineDto Routine { get; set; } = null!;

    /// <summary>Hide both buttons.</summary>
    [Parameter] public bool Shown { get; set; } = true;

    /// <summary>
    /// Each button renders only when its own callback has a delegate; if neither has one, the
    /// wrapper span is omitted entirely.
    /// </summary>
    [Parameter] public EventCallback<PlanRoutineDto> OnEdit { get; set; }
    [Parameter] public EventCallback<PlanRoutineDto> OnDelete { get; set; }

    /// <summary>
    /// A null or empty name falls back to a placeholder so the aria labels never read as just "Edit
    /// routine ".
    /// </summary>
    private string Name => string.IsNullOrEmpty(Routine.Name) ? "(Untitled routine)" : Routine.Name!;
}

using EvtaRel.UI.Components;

namespace EvtaRel.UI.Teams.Workflows;

/// <summary>Shared by the Teams flows; they all carry the Teams eyebrow.</summary>
public abstract class TeamWorkflow : WfWorkflow
{
    /// <summary>
    /// Every Teams flow inherits this eyebrow, so there is no need to set it in each one.
    /// </summary>
    public override string Eyebrow => "Teams";
}

/*
 * Passes a drafted objective's path to PlanPath.Apply together with an assessment objective, then
 * returns that objective.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;

namespace EvtaRel.UI.Profile.Assessment;

public static class DraftedPath
{
    public static PlanAssessmentObjectiveDto With(PlanAssessmentObjectiveDto o, PlanDomainDraftObjectiveDto from)
    {
        PlanPath.Apply(o, from.Path);
        // Returns the same instance passed in, not a copy.
        return o;
    }
}

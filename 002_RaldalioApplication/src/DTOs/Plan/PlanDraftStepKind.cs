/*
 * Three plan draft step kinds, where Rung is the same value as Ladder.
 */
namespace Raldalio.Application.DTOs.Plan;

public enum PlanDraftStepKind
{
    Milestone,
    MilestoneGroup,
    Ladder,
    Rung = Ladder
}
